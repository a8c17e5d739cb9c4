/*
 * UI-driven tests for the marker and QR visors. OpenVisor starts the Player with a project token
 * and taps from Home through ModeSelection into the Visor, then waits for its searching prompt.
 * The device camera image is then swapped to a marker, a QR code or nothing. Each test waits on
 * visor text, the scene description or the log.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Zenlator.Tests
{
    /// <summary>The marker and QR visors through the native tracker's stand-in and the camera the Player feeds.</summary>
    public class MarkerQRTests : SurfaceVisorTest
    {
        /// <summary>
        /// Pictures live under the data folder beside the test binaries.
        /// </summary>
        private static string Picture(params string[] path) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", Path.Combine(path));

        private void OpenVisor(string project, string button, string searching)
        {
            StartPlayer(Server.ProjectToken(project));
            WaitFor("Home");
            Tap("_viewButton");
            WaitFor("ModeSelection");
            Tap(button);
            WaitFor("Visor", searching);
        }

        [Fact]
        public void ThroughTheWebcamTheMarkerPlacesItsTargetScaledByItsSizeUntilItIsLost()
        {
            OpenVisor("proj-museum", "_markerButton", "Point the camera at the marker");

            Device.Camera(Picture("assets", "asset-poster", "poster.png"));

            WaitFor("Visor", "Marker detected");
            // The target is found by the scene description's text, with pose and scale printed to
            // two decimals.
            Until(() => Scene.Contains("target Entrance poster (tgt-poster) at (0 0 0) rotation (0 0 0) scale (1.56 1.56 1.56)"));
            // The camera stands half a metre out along the marker's normal, looking down at it.
            Assert.Equal(0.5f, Camera.main.transform.position.y, 3);
            Assert.True((Camera.main.transform.forward - Vector3.down).magnitude < 1e-3f);

            // An image without the marker makes tracking lose it, and the target leaves the scene.
            Device.Camera(Picture("camera", "qr-unknown.png"));
            Until(() => !Scene.Contains("target"));
        }

        [Fact]
        public void ThroughTheWebcamTheTrackingResetDropsTheMarkersSpawnPointBeforeTheMarkerIsFoundAgain()
        {
            OpenVisor("proj-museum", "_markerButton", "Point the camera at the marker");
            Device.Camera(Picture("assets", "asset-poster", "poster.png"));
            Until(() => Scene.Contains("target Entrance poster"));
            // Holding the old object lets the wait below tell it apart from a new one, since a
            // destroyed object compares equal to null.
            var spawnPoint = GameObject.Find("SpawnPoint");

            // The AR manager's reset alone, without the visor's, which clears its own targets first.
            Zenlator.MobileSDK.ARManager.ARManager.Instance.ResetWorldMarkerTracking();

            Until(() => spawnPoint == null && Scene.Contains("target Entrance poster"));
            // Exactly one SpawnPoint at root shows the old one was removed and not left beside the
            // new one.
            Assert.Single(EngineHost.RootObjects, o => o.name == "SpawnPoint");
        }

        [Fact]
        public void ThroughARFoundationTheMarkerPlacesItsTargetOnTheFloorAndResetFindsItAgain()
        {
            OpenVisor("proj-campus", "_markerButton", "Point the camera at the marker");
            Device.Look(90, 0);
            // The device turns and moves by (1, 2) before the marker is shown. The expected target
            // (1 -1.4 2) carries that offset at the floor's -1.4 height.
            Device.Walk(1, 2);
            Device.Camera(Picture("assets", "asset-campus-map", "campus-map.png"));

            WaitFor("Visor", "Marker detected");
            Until(() => Scene.Contains("target Campus map (tgt-campus-map) at (1 -1.4 2)"));

            var placed = GameObject.Find("tgt-campus-map");
            Tap("_contextualButton");
            WaitFor("Contextual", "\"Reset\"");
            // OptionButton#1 is the button the test expects to be Reset, once the menu lists it.
            Tap("OptionButton#1");
            // The scene goes, and the tracker, started again, places it anew.
            Until(() => placed == null && Scene.Contains("target Campus map (tgt-campus-map) at (1 -1.4 2)"));
        }

        [Fact]
        public void AMarkerProjectWhoseOtfCannotBeHadShowsTheError()
        {
            StartPlayer(Server.ProjectToken("proj-museum"));
            WaitFor("Home");
            Tap("_viewButton");
            WaitFor("ModeSelection");
            // With the server gone, choosing marker mode cannot download the marker data, which
            // shows as a toast.
            Server.Dispose();

            Tap("_markerButton");

            Until(() => Log.Contains("Toast: The marker data could not be loaded"));
        }

        [Fact]
        public void TheVerticalScanningBarIsSemiTransparentWhite()
        {
            var scanner = new GameObject("Scanner");
            scanner.AddComponent<RectTransform>();
            var ui = scanner.AddComponent<Zenlator.MobileSDK.UI.VerticalScanningUI>();
            // One frame passes before Scanning is set, so the component has built its bar child.
            EngineHost.Frame();
            ui.Scanning = true;

            var bar = scanner.GetComponentInChildren<UnityEngine.UI.Image>().color;
            // The bar is white with alpha 94/255 ≈ 0.37.
            Assert.Equal(new Color(1, 1, 1, 94 / 255f), bar);
        }

        [Fact]
        public void AKnownQRCodePlacesItsTargetScaledByItsSizeAndAnUnknownOneHasNoContent()
        {
            OpenVisor("proj-museum", "_qrButton", "Point the camera at the QR code");

            Device.Camera(Picture("camera", "qr-unknown.png"));
            WaitFor("Visor", "This QR code has no content");
            // An empty frame comes between the unknown code and the known one.
            Device.Camera(null);
            EngineHost.Frame();
            Device.Camera(Picture("camera", "qr-ticket.png"));

            Until(() => Scene.Contains("target Ticket QR (tgt-qr) at (0 0 0) rotation (0 0 0) scale (0.65 0.65 0.65)"));
        }
    }
}
