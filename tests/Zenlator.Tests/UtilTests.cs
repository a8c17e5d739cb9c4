/*
 * Checks two helpers with no Player or scene running. The first is the round trip between three.js
 * Euler angles in radians and the engine's Euler angles in degrees. The second is an event
 * subscriptor whose handlers drop out once they return true.
 */
using QuanoNix.Util;
using UnityEngine;
using Xunit;

namespace Zenlator.Tests
{
    public class UtilTests
    {
        [Fact]
        public void ThreejsEulerAnglesConvertToTheEngineAndBack()
        {
            // A quarter turn about y in three.js turns the other way once x is mirrored.
            var quarter = MathUtils.ConvertThreejsEulerToUnity(new Vector3(0f, Mathf.PI / 2, 0f));
            // π/2 radians is 90 degrees. The test expects 270, which is -90 in the 0 to 360 range,
            // because the mirrored axis flips the turn.
            Assert.Equal(new Vector3(0f, 270f, 0f), quarter);

            var threejs = new Vector3(0.3f, -0.7f, 1.1f);
            var back = MathUtils.ConvertUnityEulerToThreejs(MathUtils.ConvertThreejsEulerToUnity(threejs));
            Assert.True(Vector3.Distance(threejs, back) < 1e-4f, back.ToString());
        }

        [Fact]
        public void AHandlerThatReturnsTrueHearsOnlyOnce()
        {
            var subscriptor = new EventSubscriptor<string>();
            var once = 0;
            var always = 0;
            // After the first call, ++once is 1, so this handler returns true and is heard only
            // once. ++always < 0 is never true, so the second handler hears both invokes.
            subscriptor += value => ++once > 0;
            subscriptor += value => ++always < 0;

            subscriptor.Invoke("a");
            subscriptor.Invoke("b");

            Assert.Equal(1, once);
            Assert.Equal(2, always);
        }
    }
}
