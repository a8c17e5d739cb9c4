/*
 * Drives the Player's screens from start-up: Home with its images and view button, the project
 * list, mode selection, the menu's About page, card titles and the loading view. Each test starts
 * the player with either a user token fetched from the server or a project token. It then waits
 * until a view is on top and the screen description contains the given text, taps or goes back,
 * and waits again. The view that follows Home depends on the account: several projects open the
 * list, one opens mode selection, and none shows a toast and stays on Home.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zenlator.SDK.UI;
using Zenlator.WhiteLabel.UI.ViewControllers;

namespace Zenlator.Tests
{
    public class ScreenTests : PlayerTest
    {
        [Fact]
        public void HomeShowsTheLogoAndBackgroundAndItsViewButtonListsTwoProjectsNewestFirst()
        {
            StartPlayer(UserToken("demo@example.com", "demo1234"));
            WaitFor("Home", "_bgImage 108x192", "_logo 244x70");

            Tap("_viewButton");

            // Cards are numbered by position, so Campus Guide at #1 ahead of Museum Tour at #2
            // checks the newest-first order.
            WaitFor("Projects", "[ProjectCard#1] \"Campus Guide\"", "[ProjectCard#2] \"Museum Tour\"");
        }

        [Fact]
        public void HomeFetchesTheBackgroundUrl()
        {
            var token = Server.ProjectToken("proj-campus");
            // The token is passed in the URL's query, so the asset route sees the same project
            // token the player uses.
            StartPlayer(token, backgroundUrl: $"{Server.ApiUrl}/assets/asset-sign/sign.png?token={token}");

            WaitFor("Home", "_bgImage 8x4");
        }

        [Fact]
        public void HomeWithOneProjectOpensModeSelectionWithOneButtonPerTargetType()
        {
            StartPlayer(Server.ProjectToken("proj-museum"));
            WaitFor("Home");

            Tap("_viewButton");

            WaitFor("ModeSelection", "[_surfaceButton]", "[_markerButton]", "[_qrButton]", "[_closeButton]");
            // The museum's targets, as RestServiceTests lists them, are a marker, two surfaces and
            // a QR, so there is no space button.
            Assert.DoesNotContain("_spaceButton", Screen);
        }

        [Fact]
        public void HomeWithNoProjectShowsAToastAndStays()
        {
            StartPlayer(UserToken("empty@example.com", "empty1234"));
            WaitFor("Home");

            Tap("_viewButton");

            // The toast appears only in the log, so the test waits for its line and then checks
            // that Home is still on top.
            PumpUntil(() => Log.Contains("Toast: Project is empty"));
            Assert.Equal("Home", Top);
        }

        [Theory]
        [InlineData("demo@example.com", "Projects")]
        [InlineData(null, "ModeSelection")]
        public void WithoutHomeTheAppStartsOnTheProjectsOrOnModeSelection(string user, string view)
        {
            // A null user selects the project-token case; the single campus project goes straight
            // to mode selection, while the demo user's two projects open the list.
            StartPlayer(user == null ? Server.ProjectToken("proj-campus") : UserToken(user, "demo1234"), usesHome: false);

            WaitFor(view);
            // The start view is the only controller on the stack, with nothing beneath it to go
            // back to.
            Assert.Single(Navigation.GetViewControllers());
        }

        [Fact]
        public void WithoutHomeAndWithTheServerDownTheFailureIsLoggedAndFramesGoOn()
        {
            // The server is gone before the player starts, so the first fetch fails with RestError
            // 0 and is logged as an exception; the five extra frames check that the frame loop
            // keeps running with no view pushed.
            Server.Dispose();
            StartPlayer(Server.ProjectToken("proj-museum"), usesHome: false);

            PumpUntil(() => Log.Any(l => l.StartsWith("Error: System.Exception: RestError 0: Network error")));
            for (var i = 0; i < 5; i++)
            {
                EngineHost.Frame();
            }
            Assert.Null(Top);
        }

        [Fact]
        public void TheMenuOpensAboutWithTheCompanyTextsAndItsWebsiteButtonAndClose()
        {
            StartPlayer(Server.ProjectToken("proj-museum"));
            WaitFor("Home");

            // The menu is opened once to see its About option and closed with Back, then opened
            // again to tap that option.
            Tap("_contextualButton");
            WaitFor("Contextual", "[OptionButton] \"About\"");
            Back();
            WaitFor("Home");
            Tap("_contextualButton");
            Tap("OptionButton");

            WaitFor("About", "_headerSubtitle: \"Sample Company\"", "_aboutImage 108x192");
            // About sets the scaler to match height (1); closing About returns it to match width
            // (0).
            Assert.Equal(1f, Navigation.GetComponent<CanvasScaler>().matchWidthOrHeight);
            Tap("_visitWebpageButton");
            // The URL is opened through the engine, which records it in the log instead of
            // starting a browser.
            Assert.Contains("OpenURL: https://example.com/", Log);
            Tap("_closeButton");
            WaitFor("Home");
            Assert.Equal(0f, Navigation.GetComponent<CanvasScaler>().matchWidthOrHeight);
        }

        [Fact]
        public void ACardOpensModeSelectionForItsProjectAndBackReturnsToTheList()
        {
            StartPlayer(UserToken("demo@example.com", "demo1234"), usesHome: false);
            WaitFor("Projects", "[ProjectCard#1] \"Campus Guide\"");

            Tap("ProjectCard#1");

            WaitFor("ModeSelection", "[_surfaceButton]", "[_markerButton]", "[_spaceButton]");
            // The buttons follow the campus project's targets: there is a space button here and no
            // QR button.
            Assert.DoesNotContain("_qrButton", Screen);
            Back();
            WaitFor("Projects");
            Back();
            // Back on the list, the root view, leaves Projects on top.
            Assert.Equal("Projects", Top);
        }

        [Fact]
        public void ACardTitleWiderThanItsRoomEndsAsTheEllipsis()
        {
            StartPlayer(UserToken("demo@example.com", "demo1234"), usesHome: false);
            WaitFor("Projects", "[ProjectCard#1] \"Campus Guide\"");
            var card = Navigation.GetComponentsInChildren<SceneTrackingPlayer.UI.Components.ProjectCard>()[0];
            var title = card.GetComponentInChildren<Text>().rectTransform;

            // No room at all: narrower than the ellipsis itself.
            title.sizeDelta -= new Vector2(title.rect.width, 0);
            // The title is set again at zero width, so nothing but the ellipsis fits.
            card.SetTitle("Campus Guide");

            WaitFor("Projects", "[ProjectCard#1] \"...\"");
        }

        [Fact]
        public void LoadingAnimatesItsDotsOnTopAndFadesOutWhenPopped()
        {
            StartPlayer(Server.ProjectToken("proj-museum"));
            WaitFor("Home");
            var loading = ZenlatorUIManager.Instance.CreateView(ViewControllerType.Loading);
            Navigation.PushView(loading);
            var dots = loading.GetComponentsInChildren<Image>();
            var inactive = dots[0].color;

            // Waits until every dot, the first one included, differs from the first dot's starting
            // colour, which shows the animation has reached all of them.
            PumpUntil(() => dots.All(d => !d.color.Equals(inactive)));

            Navigation.PopViewController();
            Assert.Equal("Home", Top);
            var group = loading.GetComponent<CanvasGroup>();
            // A popped view first fades; it still exists while its alpha is below one and is
            // destroyed afterwards, which turns Unity's bool check on it false.
            PumpUntil(() => group.alpha < 1f);
            Assert.True(loading);
            PumpUntil(() => !loading);
        }
    }
}
