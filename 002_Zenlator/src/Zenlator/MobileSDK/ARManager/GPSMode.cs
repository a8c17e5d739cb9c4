/*
 * Places the camera from GPS fixes relative to the origin coordinate given to Start. Each OnFrame,
 * once the location service is running, turns the latest fix into a distance and bearing from that
 * origin and then into an X/Z offset at a fixed height. It eases the camera toward that offset,
 * sets the camera's rotation from the gyroscope, and passes the fix to the Start callback.
 */
using System;
using GeoCoordinatePortable;
using UnityEngine;

namespace Zenlator.MobileSDK.ARManager {
    public class GPSMode : Mode {
        /// <summary>
        /// Fraction of the remaining gap closed each frame: with the camera 10 units from the
        /// target, the next frame moves it 0.1 closer.
        /// </summary>
        private const float SmoothingAlpha = 0.01f;
        private const float DefaultY = 1.5f;
        private readonly LocationService _locationService;
        private GeoCoordinate _origin;
        private Action<GeoCoordinate> _onLocation;
        public override bool ReadFrame { get; } = true;

        public GPSMode(ARMode supportedModes, GameObject arFoundationInstance = null) : base(supportedModes,
            arFoundationInstance) {
            _locationService = new LocationService();
        }

        public void Start(GeoCoordinate origin, Action<GeoCoordinate> onLocation) {
            _onLocation = onLocation;
            _origin = origin;
            _locationService.Start(0.2f, 0.2f);
        }

        public override void Stop() {
            _locationService.Stop();
        }

        public override void OnFrame(Transform camera, ImagePtr image = null, int channels = 0) {
            // Before the first fix there is no position to go to.
            if (_locationService.status != LocationServiceStatus.Running) return;
            var data = _locationService.lastData;

            var lastCoords = new GeoCoordinate(data.latitude, data.longitude);

            var distanceAndBearing = _origin.DistanceAndBearingTo(lastCoords);
            // The bearing is in degrees from north, so north maps to +Z and east to +X. A bearing
            // of 90 at distance 10 gives x = 10 and z ≈ 0.
            var x = (float) (Math.Sin(distanceAndBearing[1] * (Math.PI / 180.0)) * distanceAndBearing[0]);
            var z = (float) (Math.Cos(distanceAndBearing[1] * (Math.PI / 180.0)) * distanceAndBearing[0]);
            var position = new Vector3(x, DefaultY, z);

            var rotation = GyroscopeToUnity(Input.gyro.attitude);

            var localTransform = camera.transform;
            // A zero local position counts as never placed, so the first fix jumps straight to the
            // target instead of easing in.
            if (localTransform.localPosition == Vector3.zero)
                localTransform.localPosition += position;
            else
                localTransform.localPosition += (position - localTransform.localPosition) * SmoothingAlpha;

            localTransform.localRotation = rotation;

            _onLocation(lastCoords);
        }
    }
}
