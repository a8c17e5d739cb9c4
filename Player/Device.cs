using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using QuanoNix.Model;
using QuanoNix.Service;
using QuanoNix.UI.Legacy;
using Unity.Collections;
using UnityEngine;
using UnityEngine.SpatialTracking;
using UnityEngine.Video;
using UnityEngine.XR.ARFoundation;
using UnityEngine.XR.ARSubsystems;

namespace Player
{
    /// <summary>
    /// Stands in for the phone's sensors and AR session. The pose that `look` and `walk` give turns
    /// the gyroscope and moves the AR camera's pose driver (the device is held 1.4 m above the
    /// floor). An enabled AR session receives a 640x480 camera frame with a 60 degree field
    /// of view each frame, showing what `camera` gives, and, about a second after it starts or is reset,
    /// finds the floor: one horizontal plane of 10 m x 10 m, 1.4 m below the start pose, with feature points
    /// on it. Nothing here decides for the program.
    /// </summary>
    public class Device : MonoBehaviour
    {
        private const float FloorDepth = 1.4f;
        private const float FloorSize = 10f;
        private const float FloorFindSeconds = 1f;
        private const int CameraWidth = 640;
        private const int CameraHeight = 480;
        private const float HoldSeconds = 1f;
        private const float DragSeconds = 0.3f;
        private const float FingerGap = 100f;
        private const float PinchStartDistance = 400f;

        private static readonly float FocalLength = (float)(CameraWidth / 2 / System.Math.Tan(30 * Mathf.Deg2Rad));
        private static readonly XRCameraIntrinsics Intrinsics = new XRCameraIntrinsics(
            new Vector2(FocalLength, FocalLength), new Vector2(CameraWidth / 2f, CameraHeight / 2f), new Vector2Int(CameraWidth, CameraHeight));
        private byte[] _frame = new byte[CameraWidth * CameraHeight * 3];

        private float _pitch;
        private float _yaw;
        private Vector3 _position;
        private float _sessionStart = -1f;
        private bool _floorFound;
        private Func<float, Vector2[]> _gesture;
        private float _gestureStart;
        private float _gestureSeconds;
        private bool _gestureMoves;

        /// <summary>The device's orientation in degrees; a positive pitch looks down.</summary>
        public void Look(float pitch, float yaw)
        {
            _pitch = pitch;
            _yaw = yaw;
        }

        /// <summary>Moves the device to a floor position of the AR session's space.</summary>
        public void Walk(float x, float z)
        {
            _position = new Vector3(x, 0f, z);
        }

        /// <summary>The camera sees this picture (PNG or JPEG) from now on; null is a blank view.</summary>
        public void Camera(string file)
        {
            Texture2D view = null;
            if (file != null)
            {
                view = new Texture2D(2, 2);
                view.LoadImage(File.ReadAllBytes(file));
            }
            EngineHost.CameraView = view;
            // The AR camera's frame: the same view as RGB rows, top row first.
            var pixels = new WebCamTexture(CameraWidth, CameraHeight).GetPixels32();
            for (var i = 0; i < pixels.Length; i++)
            {
                var pixel = pixels[(CameraHeight - 1 - i / CameraWidth) * CameraWidth + i % CameraWidth];
                _frame[i * 3] = pixel.r;
                _frame[i * 3 + 1] = pixel.g;
                _frame[i * 3 + 2] = pixel.b;
            }
        }

        /// <summary>A tap at a screen pixel (origin bottom left): the finger lands, and lifts on the next frame.</summary>
        public static void Touch(Vector2 pixel)
        {
            EngineHost.Touch(new Touch { position = pixel, phase = TouchPhase.Began });
            EngineHost.Touch(new Touch { position = pixel, phase = TouchPhase.Ended });
        }

        /// <summary>A long press at a pixel: the finger stays about a second.</summary>
        public void Hold(Vector2 pixel)
        {
            Gesture(HoldSeconds, false, t => new[] { pixel });
        }

        /// <summary>A drag from one pixel to another over about 0.3 s, with one finger or two side by side.</summary>
        public void Swipe(Vector2 from, Vector2 to, int fingers)
        {
            Gesture(DragSeconds, true, t => Enumerable.Range(0, fingers)
                .Select(finger => from + (to - from) * t + new Vector2(finger * FingerGap, 0f)).ToArray());
        }

        /// <summary>Two fingers around the screen's centre whose distance is multiplied by the factor over about 0.3 s.</summary>
        public void Pinch(float factor)
        {
            var centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
            Gesture(DragSeconds, true, t =>
            {
                var half = new Vector2(PinchStartDistance * Mathf.Lerp(1f, factor, t) / 2f, 0f);
                return new[] { centre - half, centre + half };
            });
        }

        /// <summary>From the next frame on, the fingers are where the gesture puts them at its share of time t.</summary>
        private void Gesture(float seconds, bool moves, Func<float, Vector2[]> fingers)
        {
            _gesture = fingers;
            _gestureStart = -1f;
            _gestureSeconds = seconds;
            _gestureMoves = moves;
        }

        private void Update()
        {
            if (_gesture != null)
            {
                var phase = TouchPhase.Began;
                if (_gestureStart < 0f)
                {
                    _gestureStart = Time.time;
                }
                else
                {
                    phase = Time.time - _gestureStart >= _gestureSeconds ? TouchPhase.Ended : _gestureMoves ? TouchPhase.Moved : TouchPhase.Stationary;
                }
                var fingers = _gesture(Mathf.Clamp01((Time.time - _gestureStart) / _gestureSeconds));
                EngineHost.Touch(fingers.Select((position, finger) => new Touch { fingerId = finger, position = position, phase = phase }).ToArray());
                if (phase == TouchPhase.Ended)
                {
                    _gesture = null;
                }
            }

            // The program reads the attitude as Euler(90, 0, 0) * (x, y, -z, -w): this is its inverse.
            var rotation = Quaternion.Euler(_pitch, _yaw, 0f);
            var attitude = Quaternion.Euler(-90f, 0f, 0f) * rotation;
            Input.gyro.attitude = new Quaternion(attitude.x, attitude.y, -attitude.z, -attitude.w);

            var driver = FindObjectOfType<TrackedPoseDriver>();
            if (driver != null)
            {
                driver.transform.localPosition = _position;
                driver.transform.localRotation = rotation;
            }

            var session = FindObjectOfType<ARSession>();
            if (session == null || !session.enabled)
            {
                _sessionStart = -1f;
                return;
            }
            var planes = session.GetComponent<ARPlaneManager>();
            // A session that forgot its floor (a reset) starts looking again.
            if (_sessionStart < 0f || _floorFound && planes.trackables.count == 0)
            {
                _sessionStart = Time.time;
                _floorFound = false;
            }
            if (!_floorFound && Time.time - _sessionStart >= FloorFindSeconds)
            {
                FindFloor(session);
            }
            session.GetComponentInChildren<ARCameraManager>()?.ReceiveFrame(new XRCameraImage(CameraWidth, CameraHeight, _frame), Intrinsics);
        }

        /// <summary>The floor plane, and on it a grid of feature points every half metre around the start.</summary>
        private void FindFloor(ARSession session)
        {
            var floor = new GameObject("Floor");
            floor.transform.SetParent(session.transform, false);
            floor.transform.localPosition = new Vector3(0f, -FloorDepth, 0f);
            var plane = floor.AddComponent<ARPlane>();
            plane.trackableId = new TrackableId(1, 1);
            plane.alignment = PlaneAlignment.HorizontalUp;
            plane.extents = new Vector2(FloorSize / 2f, FloorSize / 2f);
            session.GetComponent<ARPlaneManager>().Add(plane);

            const int side = 9;
            var ids = new NativeArray<ulong>(side * side, Allocator.Persistent);
            var points = new NativeArray<Vector3>(side * side, Allocator.Persistent);
            for (var i = 0; i < side * side; i++)
            {
                ids[i] = (ulong)i + 1;
                points[i] = new Vector3((i % side - side / 2) * 0.5f, -FloorDepth, (i / side - side / 2) * 0.5f);
            }
            var cloud = new GameObject("FeaturePoints").AddComponent<ARPointCloud>();
            cloud.transform.SetParent(session.transform, false);
            cloud.trackableId = new TrackableId(2, 1);
            cloud.identifiers = new NativeSlice<ulong>(ids);
            cloud.positions = new NativeSlice<Vector3>(points);
            session.GetComponent<ARPointCloudManager>().Add(cloud);
            _floorFound = true;
        }

        /// <summary>
        /// Each loaded target and element, active or not: its world pose, the screen pixel its centre
        /// is seen at, and what it shows.
        /// </summary>
        public static string DescribeScene()
        {
            var text = new StringBuilder("== scene ==");
            var camera = UnityEngine.Camera.main;
            foreach (var target in EngineHost.RootObjects.SelectMany(root => root.GetComponentsInChildren<TargetMetaData>(true)))
            {
                text.Append($"\n  target {target.Data.Name} ({target.Data.Oid}){Pose(target.transform, camera)}");
                foreach (var element in target.GetComponentsInChildren<ElementMetaData>(true))
                {
                    text.Append($"\n    {element.Data.Name} ({element.Data.Oid}) {(element.gameObject.activeInHierarchy ? "active" : "inactive")}")
                        .Append(Pose(element.transform, camera)).Append(": ").Append(Shows(element.gameObject, element.Data.Type));
                }
            }
            return text.ToString();
        }

        private static string Pose(Transform transform, UnityEngine.Camera camera)
        {
            var text = $" at {Format(transform.position)} rotation {Format(transform.rotation.eulerAngles)} scale {Format(transform.lossyScale)}";
            if (camera == null)
            {
                return text;
            }
            var pixel = camera.WorldToScreenPoint(transform.position);
            return text + (pixel.z > 0f ? $" pixel ({pixel.x:0} {pixel.y:0})" : " behind the camera");
        }

        private static string Shows(GameObject element, ElementType type)
        {
            switch (type)
            {
                case ElementType.Object2D:
                    var picture = element.GetComponent<Renderer>()?.sharedMaterial?.mainTexture;
                    return picture == null ? "picture none" : $"picture {picture.width}x{picture.height}";
                case ElementType.Object3D:
                    var meshes = element.GetComponentsInChildren<MeshFilter>(true).Where(f => f.sharedMesh != null).ToArray();
                    return $"mesh {meshes.Sum(f => f.sharedMesh.vertices.Length)} vertices in {meshes.Length} nodes";
                case ElementType.Label:
                    return $"label \"{element.GetComponent<ZenlatorLabel>().Text}\"";
                case ElementType.Audio:
                    var audio = element.GetComponentInChildren<AudioSource>(true);
                    return audio?.clip == null ? "audio loading" : $"audio {audio.clip.length:0.00} s{(audio.isPlaying ? " playing" : "")}";
                case ElementType.Video:
                    var video = element.GetComponentInChildren<VideoPlayer>(true);
                    return $"video {video?.url ?? "none"}{(video != null && video.isPlaying ? " playing" : "")}";
                default:
                    return "group";
            }
        }

        private static string Format(Vector3 v)
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.##} {1:0.##} {2:0.##})", v.x, v.y, v.z);
        }
    }
}
