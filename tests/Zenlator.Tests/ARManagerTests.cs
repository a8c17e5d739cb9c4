using System;
using System.IO;
using System.Linq;
using GeoCoordinatePortable;
using UnityEngine;
using Xunit;
using Zenlator.MobileSDK;
using Zenlator.MobileSDK.ARManager;

namespace Zenlator.Tests
{
    /// <summary>The AR manager's calls that no screen makes, on the Player's scene and device stand-in.</summary>
    public class ARManagerTests : SurfaceVisorTest
    {
        private static ARManager AR => ARManager.Instance;

        /// <summary>
        /// Returns only once the manager has answered Boot, so later calls never race the AR check.
        /// Passing supportsAR false gives a device without AR, which the GPS test uses.
        /// </summary>
        private void Boot(bool supportsAR = true)
        {
            StartPlayer(Server.ProjectToken("proj-museum"), supportsAR: supportsAR);
            var booted = false;
            AR.Boot(features => booted = true);
            Until(() => booted);
        }

        private void StartSurfaces(Action<PlaneInfo> onDetected = null, Action<PlaneInfo> onLost = null, bool record = false)
        {
            AR.StartSurfaceMode(onDetected, onLost, ARMode.ARFoundation, record: record);
            // The raycast test relies on this 45-degree look: its centre ray meets the floor with
            // equal drop and depth, at (0, -1.4, 1.4).
            Device.Look(45, 0);
        }

        [Fact]
        public void GpsModeWaitsForAFixThenPutsTheCameraThatFarFromTheOrigin()
        {
            Boot(supportsAR: false);
            GeoCoordinate located = null;
            AR.StartGPSMode(new GeoCoordinate(40, -3), fix => located = fix);
            // Long enough for the camera to start and the mode to run.
            var end = DateTime.UtcNow.AddSeconds(0.5);
            while (DateTime.UtcNow < end)
            {
                EngineHost.Frame();
            }
            // Half a second of frames without a location must leave the callback unfired and the
            // camera at the origin. This shows the mode waits for a fix instead of placing the
            // camera at once.
            Assert.Null(located);
            Assert.Equal(Vector3.zero, Camera.main.transform.position);

            // About 11 m north of the origin.
            EngineHost.Locate(40.0001f, -3f);
            // North maps to +z here. 0.0001 degree of latitude is about 111 km / 10000 ≈ 11.1 m,
            // hence the 10.5–11.5 range. Longitude is unchanged, so x stays near 0, and y is held
            // at 1.5.
            Until(() => located != null);
            var position = Camera.main.transform.position;
            Assert.Equal(0f, position.x, 1);
            Assert.Equal(1.5f, position.y, 3);
            Assert.InRange(position.z, 10.5f, 11.5f);
        }

        [Fact]
        public void RecordingWritesAFrameAndItsPoseWhenTheDeviceTurnsOrMovesEnough()
        {
            Boot();
            StartSurfaces(record: true);
            // Starting with recording on writes the first record without any movement.
            Until(() => AR.GetRecordCount() == 1);

            // A 15-degree turn (from 45 to 60) is enough for a new record.
            Device.Look(60, 0);
            Until(() => AR.GetRecordCount() == 2);
            Device.Walk(0, 0.1f);
            for (var i = 0; i < 10; i++)
            {
                EngineHost.Frame();
            }
            // Ten frames after a 0.1 step still give no new record. The 0.3 step that follows
            // does, so the movement threshold lies above the first step.
            Assert.Equal(2, AR.GetRecordCount());
            Device.Walk(0, 0.3f);
            Until(() => AR.GetRecordCount() == 3);

            var recordings = Path.Combine(DataDir, "recordings");
            // Files are named by six-digit record number, so the third record is 000003. The image
            // must decode as a picture.
            Assert.True(new Texture2D(2, 2).LoadImage(File.ReadAllBytes(Path.Combine(recordings, "000003.jpg"))));
            var rows = File.ReadAllLines(Path.Combine(recordings, "000003.txt"));
            // The pose file holds 4 rows of 4 tab-separated values, the shape of a 4x4 matrix.
            Assert.Equal(4, rows.Length);
            Assert.All(rows, row => Assert.Equal(4, row.Split('\t').Length));
        }

        [Fact]
        public void IntrinsicsAndWorldRaycastsComeFromTheARSession()
        {
            Boot();
            StartSurfaces();

            // With the principal point at (320, 240), focal = 320 / tan(30°) ≈ 554.26, a 60-degree
            // horizontal field of view. The array is the 3x3 camera matrix, row by row.
            var focal = 320 / (float)Math.Tan(Math.PI / 6);
            Assert.Equal(new[] { focal, 0, 320, 0, focal, 240, 0, 0, 1 }, AR.GetIntrinsics(), new FloatComparer());
            PlaneInfo hit = null;
            Until(() => AR.RaycastWorldSurfaces(new Vector2(540, 960), out hit));
            Assert.Equal(new Vector3(0, -1.4f, 1.4f), hit.Position, new VectorComparer());
            Assert.Equal(Vector3.up, hit.Normal, new VectorComparer());
            // Facing back toward the device.
            Assert.Equal(new Vector3(0, 0, -1), hit.Orientation, new VectorComparer());
            // Looking 10 degrees the other way, one frame later the same screen point no longer
            // hits a surface.
            Device.Look(-10, 0);
            EngineHost.Frame();
            Assert.False(AR.RaycastWorldSurfaces(new Vector2(540, 960), out hit));
        }

        /// <summary>Surfaces with the camera on the red pin and the static point cloud, until it holds points.</summary>
        private void StartStaticPointCloud()
        {
            Boot();
            Device.Camera(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "assets", "asset-pin", "pin.png"));
            StartSurfaces();
            AR.SetPointCloudMode(ARManager.PointCloudMode.Static);
            Until(() => AR.StaticPointCloud.Count > 0);
        }

        [Fact]
        public void TheStaticPointCloudTakesTheFeaturePointsInViewInTheCamerasColoursAndDrawsThem()
        {
            StartStaticPointCloud();
            EngineHost.Frame();

            // Every point takes the colour of the red pin the camera shows.
            Assert.All(AR.StaticPointCloud.Values, point => Assert.Equal(new Color32(230, 60, 40, 255), point.Color));
            // Only the points the camera sees: those in front of it.
            Assert.All(AR.StaticPointCloud.Values, point => Assert.True(point.Position.z > 0));
            var particles = UnityEngine.Object.FindObjectOfType<StaticPointCloudDrawer>().GetComponent<ParticleSystem>();
            // The drawer shows exactly one particle per cloud point.
            Assert.Equal(AR.StaticPointCloud.Count, particles.particleCount);
        }

        [Fact]
        public void PointsDrawnAfterAClearStayDrawnPastTheirFirstLifetime()
        {
            StartStaticPointCloud();

            // The reset empties the cloud; the wait below lasts until it fills again.
            AR.ResetWorldMarkerTracking();
            Until(() => AR.StaticPointCloud.Count > 0);

            // A drawn point lives 10 s unless the drawer's refresh renews it.
            var end = DateTime.UtcNow.AddSeconds(11);
            // Eleven seconds runs past the 10 s lifetime, so a particle count that still matches
            // means the refreshed points were renewed and not dropped.
            while (DateTime.UtcNow < end)
            {
                EngineHost.Frame();
            }
            var particles = UnityEngine.Object.FindObjectOfType<StaticPointCloudDrawer>().GetComponent<ParticleSystem>();
            Assert.Equal(AR.StaticPointCloud.Count, particles.particleCount);
        }

        [Fact]
        public void AResetSessionLosesTheFloorUntilTheSessionFindsItAgain()
        {
            Boot();
            int detected = 0, lost = 0;
            StartSurfaces(plane => detected++, plane => lost++);
            Until(() => detected == 1);

            AR.ResetSession();

            // After a session reset the floor is first reported lost, then found again; counts of
            // exactly 1 and 2 show each callback fired once for the reset.
            Until(() => lost == 1);
            Until(() => detected == 2);
            Assert.True(AR.ResetWorldMarkerTracking());
        }

        [Fact]
        public void ABootWhileTheARCheckIsPendingReplacesItsRigsAndAnswersOnce()
        {
            StartPlayer(Server.ProjectToken("proj-museum"));
            int first = 0, second = 0;
            AR.Boot(features => first++);
            // The cast makes the comparisons below use UnityEngine.Object's equality, under which
            // a destroyed component equals null.
            var crosshair = (Component)AR.Crosshair;

            AR.Boot(features => second++);

            Until(() => second == 1);
            // Extra frames give a late answer to the first Boot the chance to show up; none may.
            for (var i = 0; i < 5; i++)
            {
                EngineHost.Frame();
            }
            Assert.Equal(0, first);
            Assert.Equal(1, second);
            // The first boot's crosshair is destroyed and a new one stands in its place.
            Assert.True(crosshair == null);
            Assert.True((Component)AR.Crosshair != null);
        }

        [Fact]
        public void AMarkerModeWhoseOtfCannotBeLoadedReportsTheFailure()
        {
            Boot();

            AR.StartMarkerMode(new QuanoNix.Model.Project(), (id, point) => { }, id => { }, ARMode.ARFoundation,
                Path.Combine(DataDir, "missing.otf"));

            // A marker file that cannot be loaded surfaces only as this logged error.
            Until(() => Log.Contains("Error: Error starting marker mode"));
        }

        private class FloatComparer : System.Collections.Generic.IEqualityComparer<float>
        {
            public bool Equals(float a, float b) => Math.Abs(a - b) < 1e-3f;

            /// <summary>
            /// A fixed hash forces xUnit to decide through Equals, which allows a 0.001 tolerance.
            /// </summary>
            public int GetHashCode(float f) => 0;
        }

        private class VectorComparer : System.Collections.Generic.IEqualityComparer<Vector3>
        {
            /// <summary>
            /// Vectors count as equal within a distance of 0.001.
            /// </summary>
            public bool Equals(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-3f;

            public int GetHashCode(Vector3 v) => 0;
        }
    }
}
