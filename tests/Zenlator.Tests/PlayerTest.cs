/*
 * Builds the Player's scene against the test server and drives it as a user would: it signs in
 * over HTTP for a token, starts the scene with its settings, reads the screen as text, taps
 * buttons and presses Back. Engine log lines collect in Log, and WaitFor prints the last of them
 * when it times out. Navigation is set only by StartPlayer, so Screen, Top, WaitFor, Tap and Back
 * need StartPlayer called first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Player;
using UnityEngine;
using Xunit;
using Zenlator.SDK.UI;

namespace Zenlator.Tests
{
    /// <summary>The Player's scene against the test's server: its screen, taps and log.</summary>
    public abstract class PlayerTest : SceneTest
    {
        protected readonly List<string> Log = new List<string>();
        protected NavigationController Navigation;

        protected PlayerTest()
        {
            // This runs after SceneTest's constructor has reset the engine and before any player
            // starts, so lines logged while the scene builds are captured.
            EngineHost.Log += Log.Add;
        }

        protected string UserToken(string email, string password)
        {
            // Takes the token from the reply with a regex instead of a JSON parser; if the reply
            // has no jwt field, Groups[1].Value is an empty string.
            var reply = new WebClient().UploadString(Server.ApiUrl + "/users/auth", $"{{\"email\":\"{email}\",\"password\":\"{password}\"}}");
            return Regex.Match(reply, "\"jwt\":\"([^\"]+)\"").Groups[1].Value;
        }

        protected void StartPlayer(string token, bool usesHome = true, string backgroundUrl = null, bool supportsAR = true)
        {
            Navigation = PlayerScene.Build(new PlayerSettings
            {
                Host = $"http://127.0.0.1:{Server.Port}",
                Token = token,
                DataDir = DataDir,
                UsesHome = usesHome,
                BackgroundUrl = backgroundUrl,
                SupportsAR = supportsAR
            });
        }

        protected string Screen => DeviceScreen.Describe(Navigation);

        /// <summary>
        /// Removing Unity's "(Clone)" suffix lets "Home(Clone)" compare equal to "Home"; the result
        /// is null when there is no top controller.
        /// </summary>
        protected string Top => Navigation.GetTopViewController()?.name.Replace("(Clone)", "");

        /// <summary>Runs frames until the view is on top and its screen shows every given piece.</summary>
        protected void WaitFor(string view, params string[] shown)
        {
            try
            {
                PumpUntil(() => Top == view && shown.All(Screen.Contains));
            }
            catch (Xunit.Sdk.XunitException)
            {
                // With 40 log lines, Skip(25) keeps the last 15; with fewer than 15 the skip count
                // is negative and the whole log is kept.
                throw new Xunit.Sdk.XunitException("waited for " + view + "; the screen:\n" + Screen + "\nlog:\n" + string.Join("\n", Log.Skip(Log.Count - 15)));
            }
        }

        protected void Tap(string button)
        {
            // The message holds the whole screen description, so a missing button shows what was
            // there instead.
            Assert.True(DeviceScreen.Tap(Navigation, button), "no button " + button + " in\n" + Screen);
        }

        protected void Back()
        {
            EngineHost.PressKey(KeyCode.Escape);
            // One frame lets the Escape press be handled before the test's next step.
            EngineHost.Frame();
        }
    }
}
