using UnityEngine;

namespace QuanoNix.Util
{
    /// <summary>
    /// Converts Euler angles between three.js (right-handed, radians, order XYZ) and the engine
    /// (left-handed, degrees, order ZXY). The handedness change mirrors the x axis, as the model
    /// does with positions.
    /// </summary>
    public static class MathUtils
    {
        public static Vector3 ConvertThreejsEulerToUnity(Vector3 euler)
        {
            // Mirroring x keeps rotations about x and turns those about y and z the other way.
            var rotation = Quaternion.AngleAxis(euler.x * Mathf.Rad2Deg, Vector3.right)
                           * Quaternion.AngleAxis(-euler.y * Mathf.Rad2Deg, Vector3.up)
                           * Quaternion.AngleAxis(-euler.z * Mathf.Rad2Deg, Vector3.forward);
            return rotation.eulerAngles;
        }

        public static Vector3 ConvertUnityEulerToThreejs(Vector3 euler)
        {
            var m = Matrix4x4.Rotate(Quaternion.Euler(euler));
            // Mirrored matrix: entries in row 0 or column 0 (not both) change sign.
            float m02 = -m.m02, m12 = m.m12, m22 = m.m22, m01 = -m.m01, m00 = m.m00, m21 = m.m21, m11 = m.m11;
            float y = Mathf.Asin(Mathf.Clamp(m02, -1f, 1f));
            if (Mathf.Abs(m02) < 0.9999999f)
            {
                return new Vector3(Mathf.Atan2(-m12, m22), y, Mathf.Atan2(-m01, m00));
            }
            return new Vector3(Mathf.Atan2(m21, m11), y, 0f);
        }
    }
}
