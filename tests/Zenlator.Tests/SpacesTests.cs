using System.Collections;
using System.Linq;
using System.Reflection;
using Microsoft.Azure.SpatialAnchors;
using QuanoNix.Service;
using QuanoNix.UI;
using QuanoNix.Util;
using SceneTrackingPlayer.UI.ViewControllers;
using UnityEngine;
using Xunit;
using Zenlator.SDK.UI;
using Zenlator.WhiteLabel.UI;
using Zenlator.WhiteLabel.UI.ViewControllers;

namespace Zenlator.Tests
{
    /// <summary>The scenes list, the spaces visor relocalized by the cloud anchor stand-in, and route guidance.</summary>
    public class SpacesTests : SurfaceVisorTest
    {
        /// <summary>Campus, Home, Mode selection, the Scenes list with the hall's card, then its visor until the scene is loaded.</summary>
        private void OpenHall()
        {
            TapHallCard();
            WaitFor("SpacesVisor", "[_backButton]");
            Until(() => Scene.Contains("target Main hall"));
        }

        /// <summary>Campus, Home, Mode selection, then the hall's card on the Scenes list.</summary>
        private void TapHallCard()
        {
            StartPlayer(Server.ProjectToken("proj-campus"));
            WaitFor("Home");
            Tap("_viewButton");
            WaitFor("ModeSelection");
            Tap("_spaceButton");
            WaitFor("Scenes", "[SceneCard] \"Main hall\"");
            Tap("SceneCard");
        }

        /// <summary>The device sees the hall's anchor at (1, 0, 2), turned 90 degrees.</summary>
        private void Locate()
        {
            CloudSpatialAnchorSession.AddKnownAnchor("anchor-1", new Pose(new Vector3(1, 0, 2), Quaternion.Euler(0, 90, 0)));
            WaitFor("SpacesVisor", "Scene located", "[_resetButton]", "[_routeButton]");
        }

        /// <summary>The route button, then Exit in the route selection, until the navigation bar shows.</summary>
        private void ChooseExit()
        {
            Tap("_routeButton");
            WaitFor("RouteSelection", "\"Exit\"");
            Tap("OptionButton");
            WaitFor("SpacesVisor", "[_cancelButton]");
        }

        [Fact]
        public void TheLocatedAnchorPlacesTheHiddenSceneByItsStoredPose()
        {
            OpenHall();
            Assert.Contains("Exit (el-exit) inactive", Scene);
            Assert.DoesNotContain("[_routeButton]", Screen);

            Locate();

            // The stored anchor is at the scene's origin, so the scene takes the anchor's pose.
            Assert.Contains("target Main hall (tgt-hall) at (1 0 2) rotation (0 90 0)", Scene);
            Assert.Contains("Exit (el-exit) active at (5 2 5)", Scene);
            // Its OnSceneLoad events run once each: the decor is toggled on, the welcome page opens once.
            Until(() => Scene.Contains("Decor (el-group) active"));
            Assert.Single(Log, line => line == "OpenURL: https://example.com/campus/hall");
        }

        [Fact]
        public void ResetLoadsTheSceneAgainAndLocatesItAnew()
        {
            OpenHall();
            Locate();
            var placed = GameObject.Find("tgt-hall");

            Tap("_resetButton");

            Until(() => placed == null);
            WaitFor("SpacesVisor", "Scene located", "[_resetButton]");
            Assert.Contains("target Main hall (tgt-hall) at (1 0 2) rotation (0 90 0)", Scene);
        }

        [Fact]
        public void ARefusedSpaceShowsItIsUnavailableAndLeaves()
        {
            StartPlayer(Server.ProjectToken("proj-museum"));
            WaitFor("Home");
            var visor = ZenlatorUIManager.Instance.CreateView(Views.SpacesVisor);
            visor.GetComponent<SpacesVisorViewController>().Init("tgt-hall", true);
            Navigation.PushView(visor);

            Until(() => Log.Contains("Toast: This space is not available"));
            WaitFor("Home");
        }

        [Fact]
        public void ASceneThatFailsToLoadBehindTheLoadingViewShowsTheErrorAndLeaves()
        {
            TapHallCard();
            // The visor has the full target; the server goes before the scene is loaded.
            Until(() => Log.Any(l => l.StartsWith("Server response") && l.Contains("\"data\":{\"oid\":\"tgt-hall\"")));
            Server.Dispose();

            Until(() => Log.Contains("Toast: Network error"));
            // The loading view and the visor are both gone.
            Until(() => !Navigation.GetViewControllers().Any(vc => vc is SpacesVisorViewController || vc is LoadingViewController));
        }

        [Fact]
        public void ARouteCountsTheDistanceDownRecalculatesOffTheWayAndArrivesAtItsDestination()
        {
            OpenHall();
            Locate();
            ChooseExit();
            WaitFor("SpacesVisor", "_destinationText: \"Exit\"", "_distanceText: \"8.4 m\"");

            // At the door: the ways to the middle and on to the exit are left.
            Device.Walk(1, 2);
            WaitFor("SpacesVisor", "_distanceText: \"6.2 m\"");
            Device.Walk(-4, 5);
            Until(() => Log.Contains("DRG -> Recalculating route!"));
            Device.Walk(5, 5);

            WaitFor("NavigationEnd", "_destinationNameText: \"Exit\"");
            Tap("_finishButton");
            WaitFor("SpacesVisor", "You have reached Exit");
            Assert.DoesNotContain("[_cancelButton]", Screen);
        }

        [Fact]
        public void CancelEndsTheRouteAndBackLeavesTheVisorWithItsScene()
        {
            OpenHall();
            Locate();
            ChooseExit();

            Tap("_cancelButton");
            Until(() => !Screen.Contains("[_cancelButton]"));
            Assert.False(QuanoNix.Service.ZenlatorRouteService.Instance.IsOnRoute);

            Back();
            Until(() => Top != "SpacesVisor");
            Assert.DoesNotContain("target", Scene);
        }

        [Fact]
        public void ASecondDestinationReplacesTheRunningRouteSoItsArrivalEndsOnce()
        {
            OpenHall();
            Locate();
            ChooseExit();
            ChooseExit();

            Device.Walk(1, 2);
            WaitFor("SpacesVisor", "_distanceText: \"6.2 m\"");
            Device.Walk(5, 5);

            WaitFor("NavigationEnd");
            Tap("_finishButton");
            WaitFor("SpacesVisor", "You have reached Exit");
            Assert.DoesNotContain(Navigation.GetViewControllers(), vc => vc is NavigationEndViewController);
        }

        [Fact]
        public void TheDestinationShownOnlyWhenNearIsHiddenWhileFar()
        {
            OpenHall();
            Locate();
            ChooseExit();
            var route = typeof(ZenlatorRouteService).GetField("_currentRoute", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ZenlatorRouteService.Instance);
            var elements = (IList)route.GetType().GetField("_elements", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(route);
            var destination = (DestinationNode)elements[elements.Count - 1];

            // The device is still at the start, metres from the exit.
            destination.CurrentVisibility = RouteElement.Visibility.VisibleWhenNear;
            EngineHost.Frame();

            Assert.Equal(Vector2.zero, destination.transform.FindDeep("_insideCircle").GetComponent<RectTransform>().sizeDelta);
            Assert.Equal(Vector2.zero, destination.transform.FindDeep("_flag").GetComponent<RectTransform>().sizeDelta);
        }

        [Fact]
        public void AResetDuringARouteEndsTheRouteAndClosesTheBar()
        {
            OpenHall();
            Locate();
            ChooseExit();

            Tap("_resetButton");

            Assert.False(QuanoNix.Service.ZenlatorRouteService.Instance.IsOnRoute);
            WaitFor("SpacesVisor", "Scene located");
            Until(() => !Screen.Contains("[_cancelButton]"));
        }
    }
}