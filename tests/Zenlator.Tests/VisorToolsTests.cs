/*
 * Exercises the visor's own tools after the shared surface setup. These are the contextual menu's
 * Reset, About and Help, the hide-HUD watermark, screenshots saved into a per-company album, and
 * the transform screen opened by long-pressing a placed element. OpenMenu and EditStatue are the
 * two shared steps. EditStatue returns only once the statue has been lifted and every touch has
 * ended, so the gestures that follow start from a still, raised element.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using cakeslice;
using UnityEngine;
using Xunit;
using Zenlator.WhiteLabel;

namespace Zenlator.Tests
{
    /// <summary>The visor's menu, watermark, screenshots and transform screen.</summary>
    public class VisorToolsTests : SurfaceVisorTest
    {
        /// <summary>
        /// All three options are awaited so that "OptionButton#1" to "#3" map to Reset, About and
        /// Help, in that order.
        /// </summary>
        private void OpenMenu(string option)
        {
            Tap("_contextualButton");
            WaitFor("Contextual", "\"Reset\"", "\"About\"", "\"Help\"");
            Tap(option);
        }

        /// <summary>Long-presses the statue until the transform screen has lifted it.</summary>
        private GameObject EditStatue()
        {
            var statue = Element("el-statue");
            Device.Hold(Pixel("el-statue"));
            WaitFor("Transform", "[_doneButton]");
            // The threshold is just under 0.1 to tolerate float error. Requiring no remaining
            // touches means the hold has ended before the next gesture begins.
            Until(() => statue.transform.localPosition.y > 0.099f && Input.touches.Length == 0);
            return statue;
        }

        [Fact]
        public void ResetClearsThePlacedSceneAndDetectionStartsAgain()
        {
            OpenSurfaceVisor();
            Place("OptionButton#2", "Gallery corner");

            OpenMenu("OptionButton#1");

            Until(() => !Scene.Contains("target"));
            Tap("_detectionButton");
            WaitFor("Selection", "\"Gallery corner\"");
        }

        [Fact]
        public void HelpHidesTheControlsUntilItsButtonAndAboutOpensOverTheVisor()
        {
            OpenSurfaceVisor();

            OpenMenu("OptionButton#3");
            WaitFor("Visor", "[_gotItOverlayButton]");
            Assert.DoesNotContain("[_detectionButton]", Screen);
            Tap("_gotItOverlayButton");
            WaitFor("Visor", "[_detectionButton]");
            Assert.DoesNotContain("[_gotItOverlayButton]", Screen);

            OpenMenu("OptionButton#2");
            WaitFor("About");
            Back();
            WaitFor("Visor");
        }

        [Fact]
        public void HideHudShowsTheLogoOnItsBackgroundUntilBack()
        {
            OpenSurfaceVisor();

            Tap("_hideHudButton");
            WaitFor("Watermark", "_logo 244x70", "[_closeButton]");
            Back();
            WaitFor("Visor", "[_hideHudButton]");
        }

        [Fact]
        public void TwoScreenshotsInARowAreTwoFilesInTheCompanysAlbumNamedByTheTime()
        {
            OpenSurfaceVisor();
            // Braces in the name are text, not a format.
            typeof(GlobalConfig).GetField("_companyName", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(GlobalConfig.Instance, "Zen {Lab}");
            var album = Path.Combine(DataDir, "Gallery", "Zen {Lab}");

            Tap("_screenshotButton");
            WaitFor("Watermark", "_logo 244x70");
            // In screenshot mode the watermark shows without its close button, unlike hide-HUD.
            Assert.DoesNotContain("[_closeButton]", Screen);
            WaitFor("Visor", "Screenshot saved: Zen {Lab}_");
            Tap("_screenshotButton");
            // The names carry milliseconds, so two quick shots do not overwrite each other. The
            // wait needs both files.
            Until(() => Directory.Exists(album) && Directory.GetFiles(album, "*.png").Length == 2);

            // Hours (0-23), minutes, seconds and milliseconds.
            var now = DateTime.Now;
            // The current or the previous minute is accepted in case the clock crossed a minute
            // boundary between the shots and this check.
            Assert.All(Directory.GetFiles(album).Select(Path.GetFileName), name => Assert.True(
                name.StartsWith("Zen {Lab}_" + now.ToString("HHmm")) || name.StartsWith("Zen {Lab}_" + now.AddMinutes(-1).ToString("HHmm")), name));
        }

        [Fact]
        public void TransformGesturesMoveTurnAndScaleTheElementAndCloseRestoresIt()
        {
            OpenSurfaceVisor();
            Place("OptionButton#2", "Gallery corner");
            // This text shows the statue's load-time turn has finished before the long-press. It
            // also gives the pixel the statue is held at.
            Until(() => Scene.Contains("rotation (0 225 0) scale (1 1 1) pixel (540 1017): mesh"));

            var statue = EditStatue();
            Assert.NotNull(Camera.main.GetComponent<OutlineEffect>());
            Assert.True(statue.GetComponentsInChildren<Renderer>().All(r => r.GetComponent<Outline>() != null));

            var start = statue.transform.position;
            // The vertical swipe must move the element further away in z while its height stays
            // the same to three decimals. The horizontal swipe then turns it.
            Device.Swipe(new Vector2(100, 300), new Vector2(100, 500), 1);
            Until(() => statue.transform.position.z > start.z + 0.1f);
            Assert.Equal(start.y, statue.transform.position.y, 3);
            var forward = statue.transform.forward;
            Device.Swipe(new Vector2(100, 300), new Vector2(300, 300), 2);
            Until(() => Vector3.Angle(statue.transform.forward, forward) > 10f);
            Device.Pinch(2);
            Until(() => statue.transform.localScale.x > 1.9f);

            // Close discards the gestures: position, turn and scale return to their values before
            // editing.
            Tap("_closeButton");
            WaitFor("Visor");
            Assert.Contains("Statue (el-statue) active at (0 -1.4 1.5) rotation (0 225 0) scale (1 1 1)", Scene);
        }

        [Fact]
        public void PinchesKeepTheScaleBetweenItsLimits()
        {
            OpenSurfaceVisor();
            Place("OptionButton#2", "Gallery corner");
            var statue = EditStatue();

            // The pinches compound. A pinch of 2 from scale 1 gives 2. A second pinch of 2 is held
            // at 2, the upper limit. A pinch of 0.01 stops at 0.05, the lower limit.
            foreach (var (factor, scale) in new[] { (2f, 2f), (2f, 2f), (0.01f, 0.05f) })
            {
                Device.Pinch(factor);
                // The test waits for the pinch to start and then to end, so the scale is read
                // after the whole gesture.
                Until(() => Input.touches.Length > 0);
                Until(() => Input.touches.Length == 0);
                Assert.Equal(scale, statue.transform.localScale.x, 3);
            }
        }

        [Fact]
        public void DoneKeepsTheChangeAndLandsTheElementWhileTrashRemovesIt()
        {
            OpenSurfaceVisor();
            Place("OptionButton#2", "Gallery corner");

            var statue = EditStatue();
            Device.Pinch(2);
            Until(() => statue.transform.localScale.x > 1.9f);
            Tap("_doneButton");
            WaitFor("Visor");
            // Done lowers the lifted element back to y 0 and keeps the doubled scale.
            Assert.Equal(0f, statue.transform.localPosition.y, 3);
            Assert.True(statue.transform.localScale.x > 1.9f);

            EditStatue();
            Tap("_trashButton");
            WaitFor("Visor");
            Until(() => !Scene.Contains("el-statue"));
        }

        [Fact]
        public void TheAnimationToggleTurnsTheModelsAnimationOnOnlyForAModelWithOne()
        {
            OpenSurfaceVisor();
            Place("OptionButton#2", "Gallery corner");

            var statue = EditStatue();
            Tap("_toggleAnimButton");
            WaitFor("Visor");
            Assert.True(statue.GetComponent<Animation>().isPlaying);

            Device.Hold(Pixel("el-painting"));
            // The painting has no animation, so its toggle is shown disabled, while the statue's
            // toggle started its Animation.
            WaitFor("Transform", "[_toggleAnimButton] (disabled)");
            Tap("_helpButton");
            WaitFor("Transform", "[_gotItOverlayButton]");
            Tap("_gotItOverlayButton");
            Back();
            WaitFor("Visor");
        }

        [Fact]
        public void WithoutHomeBackLeavesTheVisor()
        {
            // With usesHome false, a signed-in user starts at the Projects list, so the visor's
            // back button returns there rather than to Home.
            StartPlayer(UserToken("demo@example.com", "demo1234"), usesHome: false);
            WaitFor("Projects", "\"Museum Tour\"");
            Tap("ProjectCard#2");
            WaitFor("ModeSelection");
            Tap("_surfaceButton");
            WaitFor("Visor", "[_backButton]");

            Tap("_backButton");

            Until(() => Top != "Visor");
            Assert.Equal("Projects", Top);
        }
    }
}
