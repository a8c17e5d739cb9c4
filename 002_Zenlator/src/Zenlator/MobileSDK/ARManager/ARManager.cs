/*
 * Runs the device camera for an AR session on Android. It chooses between an ARFoundation rig and
 * a legacy rig built on the webcam and gyroscope, and feeds camera frames to whichever tracking
 * mode is active. Boot instantiates the rigs and checks ARFoundation support in a coroutine. It
 * then records the available feature flags and a horizontal focal length scaled to a
 * 640-pixel-wide image, and builds one Mode object per mode type. Each Start*Mode method starts
 * the matching camera, takes its Mode from Modes and hands it the camera transform and rotation,
 * and Stop undoes this. Frames reach the mode through the ARFoundation frameReceived event or
 * through Update on the legacy rig, and can also feed a static point cloud or a recording of JPEG
 * frames with pose matrices.
 */
using QuanoNix.Model;
using QuanoNix.Service;
using QuanoNix.Util;
using Zenlator.MobileSDK.Extensions;
using Zenlator.MobileSDK.Tools;
using Zenlator.SDK.Android;
using Zenlator.SDK.Util;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.SpatialTracking;
using UnityEngine.XR.ARFoundation;
using UnityEngine.XR.ARSubsystems;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Unity.Collections;

namespace Zenlator.MobileSDK.ARManager
{
	public class ARManager : SingletonBehaviour<ARManager>
	{
		#region CONSTANTS

		/// <summary>
		/// Width of the image that focal lengths are scaled to, and of the recorded JPEG frames.
		/// </summary>
		private const int MarkerTargetWidth = 640;
		private const int MarkerTargetHeight = 480;
		/// <summary>
		/// Android SDK level below which no ARFoundation rig is created and boot reports legacy
		/// only.
		/// </summary>
		private const int MinARFoundationSDKVersion = 24;
		/// <summary>
		/// In RaycastWorldSurfaces, a camera direction within this many degrees of the plane normal
		/// is replaced by the camera's down vector.
		/// </summary>
		private const float DegreesEpsilon = 15;
		/// <summary>
		/// Recording saves a new frame only after the camera moves more than 0.15 units or turns
		/// more than 10 degrees from the last saved pose.
		/// </summary>
		private const float RecordDistanceTh = .15f;
		private const float RecordAngleTh = 10;

		#endregion CONSTANTS

		#region INSPECTOR

		[SerializeField] private GameObject _arFoundationPrefab;
		[SerializeField] private GameObject _arLegacyPrefab;
		[SerializeField] private GameObject _crosshairPrefab;
		[SerializeField] private GameObject _staticPointCloudParticles;
		/// <summary>
		/// Checked only when ARPlaneManager adds a plane, so changing it later leaves planes
		/// already shown untouched.
		/// </summary>
		[FormerlySerializedAs("_hideVerticalPlanes")] [SerializeField] public bool HideVerticalPlanes = true;

		#endregion INSPECTOR

		#region PRIVATE ATTRIBUTES

		private ARCameraManager _arCameraManager;
		private ARCrosshair _arCrosshair;
		private Camera _arFoundationCamera;
		private GameObject _arFoundationInstance;
		private ARInputManager _arInputManager;
		private Camera _arLegacyCamera;
		private GameObject _arLegacyInstance;
		private ARPlaneManager _arPlaneManager;
		private ARPointCloudManager _arPointCloudManager;
		private ARRaycastManager _arRaycastManager;
		private ARAnchorManager _arAnchorManager;
		private ARSession _arSession;
		private ARSessionOrigin _arSessionOrigin;
		private Coroutine _bootARFoundationCoroutine;
		private Coroutine _bootCoroutine;
		/// <summary>
		/// Any value other than ARFoundation, including None before a mode starts, makes IsLegacy
		/// true.
		/// </summary>
		private ARMode _currentARMode;
		private LightEstimation _lightEstimation;
		private ImagePtr _lastCameraFrame;
		private string _lastDetectedTargetId;
		/// <summary>
		/// Pose at the last saved recording frame; the default value means no frame has been saved
		/// yet.
		/// </summary>
		private Pose _lastCameraPose;
		/// <summary>
		/// Sensor width and height as reported by the Android plugin;
		/// UpdateLegacyPhysicalProperties swaps them in portrait.
		/// </summary>
		private Vector2 _legacySensorSize;
		/// <summary>
		/// Kept so SetPointCloudMode can unsubscribe the previous handler before it subscribes a
		/// new one.
		/// </summary>
		private Action<ARPointCloudChangedEventArgs> _onAddedCloudCallback;
		private Action<string, Pose> _onMarkerDetected;
		private Action<string> _onMarkerLost;
		private Action<PlaneInfo> _onPlaneDetected;
		private Action<PlaneInfo> _onPlaneLost;
		private PointCloudMode _pointCloudMode;
		private GameObject _staticPointCloudParticlesObject;
		private TrackedPoseDriver _trackedPoseDriver;
		private PlaneInfo _trackingPlane;
		private string _vocabularyPath;
		private WebCamFeeder _webCamFeeder;
		/// <summary>
		/// Horizontal focal length in pixels for a MarkerTargetWidth-wide image; set during boot
		/// and passed to MarkerMode and QRMode.
		/// </summary>
		private float _xFocalLength;
		/// <summary>
		/// Active mode; null means no frames are dispatched from Update or the ARFoundation frame
		/// event.
		/// </summary>
		private Mode _mode;
		private bool _record;
		/// <summary>
		/// Number of the next recording file; it starts at 1, which is why GetRecordCount subtracts
		/// one.
		/// </summary>
		private int _recordFrameIdx;
		private Vector3 _recordLastFramePosition;
		private readonly StaticPointCloud _staticPointCloud = new StaticPointCloud();

		#endregion PRIVATE ATTRIBUTES

		#region PUBLIC ATTRIBUTES

		public EventSubscriptor<string> OnAndroidPermissionError { get; set; } =
			new EventSubscriptor<string>();
		/// <summary>
		/// Filled in by the boot callback; a value other than None makes later boots report it and
		/// return.
		/// </summary>
		public ARMode Features { get; private set; } = ARMode.None;

		public Dictionary<ulong, CloudPoint> StaticPointCloud => this._staticPointCloud.PointCloud;

		public ICrosshair Crosshair => _arCrosshair;
		
		public bool Booted { get; private set; }
		
		/// <summary>
		/// Returns null, and ignores assignment, when no ARFoundation rig exists.
		/// </summary>
		public GameObject PlanePrefab {
			get => _arPlaneManager?.planePrefab;
			set {
				if (_arPlaneManager != null) _arPlaneManager.planePrefab = value;
			}
		}
		
		public bool IsLegacy => _currentARMode != ARMode.ARFoundation;

		/// <summary>
		/// Filled only by Init at the end of boot; the Start methods index it directly, so they
		/// require Booted.
		/// </summary>
		public readonly Dictionary<Type, Mode> Modes = new Dictionary<Type, Mode>();
		
		public enum PointCloudMode { None, ARFoundation, Static }

		#endregion PUBLIC ATTRIBUTES

		#region PUBLIC METHODS

		/// <summary>
		/// Restarts boot: an earlier boot coroutine is stopped, and a boot still waiting on the
		/// support check has its rigs destroyed so they are not created twice.
		/// </summary>
		public void Boot(Action<ARMode> onBoot = null)
		{
			if (_bootCoroutine != null) StopCoroutine(_bootCoroutine);
			// A boot still waiting for the AR support check is dropped with the rigs it made.
			if (_bootARFoundationCoroutine != null && !Booted)
			{
				StopCoroutine(_bootARFoundationCoroutine);
				Destroy(_arCrosshair.gameObject);
				Destroy(_arLegacyInstance);
				if (_arFoundationInstance != null) Destroy(_arFoundationInstance);
			}
			
			_bootCoroutine = StartCoroutine(BootCoroutine(onBoot));
		}

		/// <summary>
		/// Returns after starting WaitForARFoundation without waiting for it, so onBoot runs later
		/// from that callback unless boot already finished.
		/// </summary>
		public IEnumerator BootCoroutine(Action<ARMode> onBoot = null)
		{
			if (Features != ARMode.None || Booted)
			{
				onBoot?.Invoke(Features);
				yield break;
			}

			var crosshairInstance = Instantiate(_crosshairPrefab);
			_arCrosshair = crosshairInstance.GetComponent<ARCrosshair>();
			// The crosshair stays hidden until a mode shows it.
			crosshairInstance.SetActive(false);

			// Load legacy ar
			_arLegacyInstance = Instantiate(_arLegacyPrefab);
			_arLegacyCamera = _arLegacyInstance.transform.Find("ARCamera").GetComponent<Camera>();
			_webCamFeeder = _arLegacyInstance.GetComponent<WebCamFeeder>();
			_arLegacyInstance.SetActive(false);
			// Forwards webcam permission errors to subscribers of OnAndroidPermissionError.
			_webCamFeeder.OnAndroidPermissionError += (permission) => OnAndroidPermissionError.Invoke(permission);
			
			// On older devices the ARFoundation fields stay null, and WaitForARFoundation reports
			// failure without touching them.
			if (AndroidInfo.Instance.SDKInt >= MinARFoundationSDKVersion)
			{
				_arFoundationInstance = Instantiate(_arFoundationPrefab);
				_arFoundationCamera = _arFoundationInstance.GetComponentInChildren<Camera>();
				_arCameraManager = _arFoundationInstance.GetComponentInChildren<ARCameraManager>();
				_trackedPoseDriver = _arFoundationInstance.GetComponentInChildren<TrackedPoseDriver>();
				_arSession = _arFoundationInstance.GetComponent<ARSession>();
				_arSessionOrigin = _arFoundationInstance.GetComponent<ARSessionOrigin>();
				_arInputManager = _arFoundationInstance.GetComponent<ARInputManager>();
				_arRaycastManager = _arFoundationInstance.GetComponent<ARRaycastManager>();
				_arPlaneManager = _arFoundationInstance.GetComponent<ARPlaneManager>();
				_arAnchorManager = _arFoundationInstance.GetComponent<ARAnchorManager>();
				_arPointCloudManager = _arFoundationInstance.GetComponent<ARPointCloudManager>();
				// Hides each newly added vertical plane when HideVerticalPlanes is set.
				_arPlaneManager.planesChanged += (planes) =>
				{
					foreach (ARPlane plane in planes.added)
					{
						Debug.Log("Adding plane!");
						if (plane.alignment.IsVertical() && HideVerticalPlanes) plane.gameObject.SetActive(false);
					}
				};
				// Light estimation is optional; when the scene has one, it is bound to this rig's
				// camera manager.
				_lightEstimation = FindObjectOfType<LightEstimation>();
				if (_lightEstimation != null) _lightEstimation.CameraManager = _arCameraManager;
			}

			// Get physical focal length and sensor for legacy mode
			InitializeLegacyCameraParameters();

			// The callback runs once with the support result; it adds the feature flags, picks the
			// rig, then builds the modes.
			_bootARFoundationCoroutine = StartCoroutine(WaitForARFoundation((success) =>
			{
				Debug.Log($"ARFoundation support query result: {success}");

				// Image marker tracking is added on every device, so GetDefaultTrackingMode
				// prefers it after boot.
				Features |= ARMode.ImageMarkerTracking;
				if (SystemInfo.supportsGyroscope) Features |= ARMode.GyroscopeSurfaceDetection;
				
				if (success)
				{
					Debug.Log($"ARFoundation focal length x: {_xFocalLength}");
					Features |= ARMode.ARFoundation;
					SetPointCloudMode(PointCloudMode.None);
					// The supported rig is kept but inactive until StartCamera switches it on.
					_arFoundationInstance.SetActive(false);
				}
				else
				{
					Debug.Log($"Legacy focal length: {_xFocalLength}");
					// The rig is destroyed and references that other methods null-check are
					// cleared, so later code takes the legacy paths.
					Destroy(_arFoundationInstance);
					_arFoundationInstance = null;
					_arFoundationCamera = null;
					_arPointCloudManager = null;
					_arSession = null;
					_arSessionOrigin = null;
					_arInputManager = null;
					_arRaycastManager = null;
					_arPlaneManager = null;
				}

				// The vocabulary file is copied once from streaming assets to persistent storage;
				// on Android streaming assets sit inside the APK and must be read through WWW, and
				// the loop blocks until that read completes.
				_vocabularyPath = Path.Combine(Application.persistentDataPath, "orb.fbow");
				if (!File.Exists(_vocabularyPath))
				{
					WWW vocabulary = new WWW(
						Path.Combine(Application.streamingAssetsPath, "orb.fbow")); // load the data from the disk
					while (!vocabulary.isDone)
					{
					}

					File.WriteAllBytes(_vocabularyPath, vocabulary.bytes); // save the data
				}

				// Init must come after Features and _xFocalLength are final, because each mode
				// receives them in its constructor.
				Init();
				Booted = true;
				onBoot?.Invoke(Features);
			}));
		}

		/// <summary>
		/// Reads the plugin's float array, using index 0 as the focal length and indices 1 and 2 as
		/// the sensor size, and switches the legacy camera to physical properties.
		/// </summary>
		private void InitializeLegacyCameraParameters()
		{
			var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			var physicalProps = new AndroidJavaClass("zenlator.com.playermobileandroidlib.Camera")
				.CallStatic<float[]>("GetPhysicalProperties", activity);
			this._legacySensorSize = new Vector2(physicalProps[1], physicalProps[2]);
			this._arLegacyCamera.usePhysicalProperties = true;
			this._arLegacyCamera.focalLength = physicalProps[0];
			this.UpdateLegacyPhysicalProperties();
		}

		/// <summary>
		/// Ignores a request equal to the current mode. Otherwise it removes the static drawer,
		/// then sets ARFoundation cloud visibility for existing and future clouds, then creates a
		/// fresh static cloud and drawer for Static.
		/// </summary>
		public void SetPointCloudMode(PointCloudMode mode)
		{
			Debug.Log($"SetPointCloudMode: {mode}");

			if (_pointCloudMode != mode)
			{
				if (this._staticPointCloudParticlesObject != null)
				{
					Destroy(this._staticPointCloudParticlesObject);
					this._staticPointCloudParticlesObject = null;
				}

				if (this._arPointCloudManager != null)
				{
					// The manager stays enabled in Static mode, where its clouds are hidden but
					// still read by AddPointsToCloud.
					this._arPointCloudManager.enabled = mode != PointCloudMode.None;
					if (this._onAddedCloudCallback != null) this._arPointCloudManager.pointCloudsChanged -= this._onAddedCloudCallback;
					// The handler captures the new mode, so clouds added later match the
					// visibility set below for existing ones.
					this._onAddedCloudCallback = (args) => {
						args.added.ForEach(
							(pc) => pc.gameObject.SetActive(mode == PointCloudMode.ARFoundation));
					};
					this._arPointCloudManager.pointCloudsChanged += this._onAddedCloudCallback;
					foreach (var trackable in this._arPointCloudManager.trackables)
					{
						trackable.gameObject.SetActive(mode == PointCloudMode.ARFoundation);
					}
				}
				
				if (mode == PointCloudMode.Static)
				{
					this._staticPointCloud.Clear();
					this._staticPointCloudParticlesObject = Instantiate(this._staticPointCloudParticles);
					this._staticPointCloudParticlesObject.GetComponent<StaticPointCloudDrawer>().Init(this._staticPointCloud);
				}
				
				_pointCloudMode = mode;
			}
		}

		/// <summary>
		/// StopCamera runs while _currentARMode still names the running rig, because it picks the
		/// rig with IsLegacy; the mode and point cloud are reset afterwards.
		/// </summary>
		public void Stop()
		{
			ZenlatorEventManager.Instance.Stop();
			
			if (this._arAnchorManager != null)
			{
				foreach (ARAnchor anchor in this._arAnchorManager.trackables)
				{
					_arAnchorManager.RemoveAnchor(anchor);
				}
			}
			StopCamera();
			_mode?.Stop();
			_mode = null;
			_currentARMode = ARMode.None;
			SetPointCloudMode(PointCloudMode.None);
		}

		#endregion PUBLIC METHODS

		#region PRIVATE METHODS

		/// <summary>
		/// Computes _xFocalLength and calls onBoot with false on old SDKs or unsupported devices,
		/// and with true once ARFoundation intrinsics have been read.
		/// </summary>
		private IEnumerator WaitForARFoundation(Action<bool> onBoot)
		{
			if (AndroidInfo.Instance.SDKInt < MinARFoundationSDKVersion)
			{
				// Legacy focal length is physical focal length over sensor width times 640; a 4 mm
				// lens on a 6.4 mm sensor gives 4 / 6.4 * 640 = 400 pixels.
				this._xFocalLength = GetLegacyCameraHorizontalFocalLength(MarkerTargetWidth, MarkerTargetHeight);
				onBoot.Invoke(false);
				yield break;
			}
			
			// Check if the device supprorts ARFoundation
			yield return ARSession.CheckAvailability();

			if (ARSession.state == ARSessionState.Unsupported)
			{
				this._xFocalLength = GetLegacyCameraHorizontalFocalLength(MarkerTargetWidth, MarkerTargetHeight);
				onBoot.Invoke(false);
				yield break;
			}
			else
			{
				// The session runs only long enough to read the intrinsics; StartCamera enables it
				// again when an ARFoundation mode starts.
				this._arSession.enabled = true;
				yield return new WaitUntil(() => ARSession.state == ARSessionState.Ready);
				
				XRCameraIntrinsics intrinsics = new XRCameraIntrinsics();
				yield return new WaitUntil(() => _arCameraManager.TryGetIntrinsics(out intrinsics));
				
				this._arSession.enabled = false;
				
				yield return null;
				
				// Rescales the pixel focal length to a 640-wide image; fx 1500 on a 1920-wide
				// image gives 1500 / 1920 * 640 = 500.
				this._xFocalLength = intrinsics.focalLength.x / intrinsics.resolution.x * MarkerTargetWidth;
			}
			
			onBoot.Invoke(true);
		}

		private float GetLegacyCameraHorizontalFocalLength(int targetWidth, int targetHeight)
		{
			var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			var physicalProps = new AndroidJavaClass("zenlator.com.playermobileandroidlib.Camera")
				.CallStatic<float[]>("GetPhysicalProperties", activity);
			// Depends on _legacySensorSize, which InitializeLegacyCameraParameters sets during
			// boot before this coroutine starts.
			return physicalProps[0] / this._legacySensorSize.x * targetWidth;
		}

		private Transform GetCameraTransform()
		{
			return IsLegacy ? _arLegacyCamera.transform : _arFoundationCamera.transform;
		}

		/// <summary>
		/// On the legacy rig it inverts the webcam's videoRotationAngle, for example 90 maps to
		/// Rotate270. On ARFoundation it follows the screen orientation, and unlisted orientations
		/// get the portrait value.
		/// </summary>
		private RotateFlags GetCameraRotation()
		{
			if (IsLegacy)
			{
				switch (_webCamFeeder.CameraTexture.videoRotationAngle)
				{
					case 90: return RotateFlags.Rotate270;
					case 180: return RotateFlags.Rotate180;
					case 270: return RotateFlags.Rotate90;
					default: return RotateFlags.None;
				}
			}
			else
			{
				switch (Screen.orientation)
				{
					case ScreenOrientation.Portrait: return RotateFlags.Rotate90;
					case ScreenOrientation.PortraitUpsideDown: return RotateFlags.Rotate270;
					case ScreenOrientation.LandscapeLeft: return RotateFlags.Rotate180;
					case ScreenOrientation.LandscapeRight: return RotateFlags.None;
					default: return RotateFlags.Rotate90;
				}
			}
		}
		
		/// <summary>
		/// In portrait the sensor's width and height are swapped and the gate fits vertically, so
		/// the field of view follows the rotated image; legacy Update calls this every frame.
		/// </summary>
		private void UpdateLegacyPhysicalProperties()
		{
			if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
			{
				this._arLegacyCamera.gateFit = Camera.GateFitMode.Vertical;
				this._arLegacyCamera.sensorSize = new Vector2(_legacySensorSize.y, _legacySensorSize.x);
			}
			else
			{
				this._arLegacyCamera.gateFit = Camera.GateFitMode.Horizontal;
				this._arLegacyCamera.sensorSize = _legacySensorSize;
			}
		}

		/// <summary>
		/// Returns ImageMarkerTracking after every completed boot, since boot always sets that
		/// flag; the other branches only apply before boot.
		/// </summary>
		private ARMode GetDefaultTrackingMode()
		{
			if (Features.HasFlag(ARMode.ImageMarkerTracking))
			{
				return ARMode.ImageMarkerTracking;
			}
			else if (Features.HasFlag(ARMode.ARFoundation))
			{
				return ARMode.ARFoundation;
			}
			else
			{
				return ARMode.None;
			}
		} 
		
		/// <summary>
		/// Prefers ARFoundation, then the gyroscope, and returns None when neither flag is set.
		/// </summary>
		private ARMode GetDefaultSurfacesMode()
		{
			if (Features.HasFlag(ARMode.ARFoundation))
			{
				return ARMode.ARFoundation;
			}
			else if (Features.HasFlag(ARMode.GyroscopeSurfaceDetection))
			{
				return ARMode.GyroscopeSurfaceDetection;
			}
			else
			{
				return ARMode.None;
			}
		}
		
		/// <summary>
		/// Rebuilds every mode; on legacy devices _arFoundationInstance is null when passed to
		/// them.
		/// </summary>
		private void Init()
		{
			Modes.Clear();
			Modes[typeof(SurfacesMode)] =
				new SurfacesMode(_arCrosshair, Features, _arFoundationInstance);
			Modes[typeof(MarkerMode)] =
				new MarkerMode(Features, _xFocalLength, _vocabularyPath, _arFoundationInstance);
			Modes[typeof(QRMode)] =
				new QRMode(Features, _xFocalLength, _arFoundationInstance);
			Modes[typeof(GPSMode)] = new GPSMode(Features, _arFoundationInstance);
		}

		/// <summary>
		/// async void, so callers cannot await it; the mode starts only after the camera is
		/// running.
		/// </summary>
		public async void StartSurfaceMode(Action<PlaneInfo> onPlaneDetected, Action<PlaneInfo> onPlaneLost,
			ARMode arMode, bool forceGyroscope = false, bool record = false)
		{
			Debug.Log($"StartSurfaceMode: {arMode}");

			ZenlatorEventManager.Instance.Run();

			if (arMode == ARMode.AnySurfaceDetection)
			{
				arMode = GetDefaultSurfacesMode();
			}

			this._record = record;
			if (this._record)
			{
				// Recording restarts numbering at 000001 and makes sure the recordings folder
				// exists under persistent data.
				this._recordFrameIdx = 1;
				this._recordLastFramePosition = Vector3.negativeInfinity;

				if (!Directory.Exists(Path.Combine(Application.persistentDataPath, "recordings")))
				{
					Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "recordings"));
				}
			}

			await StartCamera(arMode);
			// Set after the await so GetCameraTransform and GetCameraRotation below use the rig
			// that was just started.
			_currentARMode = arMode;
			_mode = Modes[typeof(SurfacesMode)];
			(_mode as SurfacesMode)?.Start(GetCameraTransform(), GetCameraRotation(), onPlaneDetected, onPlaneLost, arMode);
			// Gyroscope is switched on after start, so it stays on even when an ARFoundation
			// camera is running.
			if (forceGyroscope) Input.gyro.enabled = true;
		}

		/// <summary>
		/// Wraps the callbacks so the ARFoundation point cloud turns on after a successful
		/// ARFoundation start and off at the first detection.
		/// </summary>
		public async void StartMarkerMode(Project project, Action<string, SpawnPoint> onDetected,
			Action<string> onLost, ARMode arMode, string otfFile = null)
		{
			Debug.Log($"StartMarkerMode: {project.Name}, {arMode}");
			
			ZenlatorEventManager.Instance.Run();

			if (arMode == ARMode.AnyMarkerTracking)
			{
				arMode = GetDefaultTrackingMode();
			}
			
			await StartCamera(arMode);
			_currentARMode = arMode;
			_mode = Modes[typeof(MarkerMode)];
			(_mode as MarkerMode)?.Start(project, GetCameraTransform(),
				(oid, spawnPoint) =>
				{
					if (_pointCloudMode == PointCloudMode.ARFoundation) SetPointCloudMode(PointCloudMode.None);
					onDetected(oid, spawnPoint);
				},
				onLost, arMode, (success) =>
				{
					if (!success) Debug.LogError("Error starting marker mode");
					if (success && _pointCloudMode == PointCloudMode.None && _currentARMode == ARMode.ARFoundation)
					{
						SetPointCloudMode(PointCloudMode.ARFoundation);
					}
				}, otfFile);
		}

		public async void StartQRMode(Action<string, SpawnPoint> onDetected, Action<string> onLost, ARMode arMode = ARMode.AnyMarkerTracking)
		{
			Debug.Log($"StartQRMode: {arMode}");
			
			ZenlatorEventManager.Instance.Run();

			if (arMode == ARMode.AnyMarkerTracking)
			{
				arMode = GetDefaultTrackingMode();
			}
			
			await StartCamera(arMode);
			_currentARMode = arMode;
			_mode = Modes[typeof(QRMode)];
			// A null result from the conditional call counts as a failed start, the same as false.
			var success = (_mode as QRMode)?.Start(GetCameraTransform(),
				(oid, spawnPoint) =>
				{
					if (_pointCloudMode == PointCloudMode.ARFoundation) SetPointCloudMode(PointCloudMode.None);
					onDetected(oid, spawnPoint);
				}, onLost, arMode);

			if (success ?? false)
			{
				if (_pointCloudMode == PointCloudMode.None && _currentARMode == ARMode.ARFoundation)
				{
					SetPointCloudMode(PointCloudMode.ARFoundation);
				}
			}
			else
			{
				Debug.LogError("Error starting QR mode");
			}
		}
		
		/// <summary>
		/// GPS mode always runs on the legacy rig with the gyroscope, whatever features the device
		/// has.
		/// </summary>
		public async void StartGPSMode(
			GeoCoordinatePortable.GeoCoordinate origin, Action<GeoCoordinatePortable.GeoCoordinate> onLocation)
		{
			Debug.Log($"StartGPSMode");
			
			ZenlatorEventManager.Instance.Run();
			
			// Only one tracking mode available
			await StartCamera(ARMode.GyroscopeSurfaceDetection);
			_currentARMode = ARMode.GyroscopeSurfaceDetection;
			_mode = Modes[typeof(GPSMode)];
			(_mode as GPSMode)?.Start(origin, onLocation);
		}

		public void ResetSession()
		{
			// Only the ARFoundation session has state to reset; on the legacy rig this does
			// nothing.
			if (this._currentARMode == ARMode.ARFoundation) _arSession.Reset();
		}

		/// <summary>
		/// Resets any tracking mode. Only on ARFoundation does it also clear the static cloud, show
		/// the ARFoundation cloud again for QR or marker modes, and return true.
		/// </summary>
		public bool ResetWorldMarkerTracking()
		{
			if (_mode is TrackingMode trackingMode)
			{
				trackingMode.Reset();
			}
			
			if (this._currentARMode == ARMode.ARFoundation)
			{
				this._staticPointCloud.Clear();
				if (this._pointCloudMode == PointCloudMode.None && this._currentARMode == ARMode.ARFoundation)
				{
					if (this._mode is QRMode || this._mode is MarkerMode)
					{
						SetPointCloudMode(PointCloudMode.ARFoundation);
					}
				}
				return true;
			}

			return false;
		}

		/// <summary>
		/// Every mode other than ARFoundation, including None, starts the legacy rig and waits
		/// until the webcam runs. The ARFoundation path activates the rig, session and light
		/// estimation and subscribes the frame handler.
		/// </summary>
		private async Task StartCamera(ARMode mode)
		{
			if (mode != ARMode.ARFoundation)
			{
				Debug.Log("Start Legacy");

				_arLegacyInstance.SetActive(true);
				Input.gyro.enabled = true;
				await _webCamFeeder.WaitUntilRunningAsync();
			}
			else
			{
				Debug.Log("Start AR Foundation");
				_arFoundationInstance.SetActive(true);
				this._arSession.enabled = true;
				if (_lightEstimation != null) _lightEstimation.enabled = true;
				_arCameraManager.frameReceived += OnARFoundationFrameReceived;
			}
		}

		private void StopCamera()
		{
			// Nothing to stop before boot has created the rigs.
			if (!Booted) return;
			
			Input.gyro.enabled = false;
			if (IsLegacy)
			{
				_arLegacyInstance.SetActive(false);
				// The legacy camera returns to the origin so the next start begins from an
				// identity pose.
				_arLegacyCamera.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
			}
			else
			{
				// The session teardown is passed to PostActionAsCoroutine, while the frame handler
				// is unsubscribed right away.
				this.PostActionAsCoroutine(() =>
				{
					this._arSession.enabled = false;
					this._arSession.Reset();
					if (this._lightEstimation != null) this._lightEstimation.enabled = false;	
					this._arFoundationInstance.SetActive(false);
				});
				_arCameraManager.frameReceived -= OnARFoundationFrameReceived;
			}
		}

		/// <summary>
		/// Fetches the CPU image only when the mode reads frames, the static cloud needs it, or
		/// recording is on; otherwise the mode gets a null image with type 0.
		/// </summary>
		private void OnARFoundationFrameReceived(ARCameraFrameEventArgs eventArgs)
		{
			if (_mode is null) return;

			// Dont bother getting the image if we dont need it
			if (_mode.ReadFrame || _pointCloudMode == PointCloudMode.Static || _record)
			{
				if (_arCameraManager.TryGetLatestImage(out XRCameraImage xrCameraImage))
				{
					try
					{
						// The frame wrapper is disposed in finally, even when processing or
						// recording throws.
						_lastCameraFrame = new ImagePtr(xrCameraImage);
						_mode.Rotation = GetCameraRotation();
						if (_mode.ReadFrame) _mode.OnFrame(GetCameraTransform(), _lastCameraFrame,
							(int) ImagePtr.Type.Grayscale);
						// Static points are taken from the last ARFoundation point cloud returned
						// by GetARPointCloud.
						if (_arPointCloudManager.isActiveAndEnabled && _pointCloudMode == PointCloudMode.Static)
							_staticPointCloud.AddPointsToCloud(xrCameraImage, GetARPointCloud(), _arFoundationCamera);
						
						Vector3 currentForward = Camera.main.transform.forward;
						Vector3 currentPosition = Camera.main.transform.position;
						// Saves a frame when none was saved yet or the camera turned or moved past
						// the thresholds; a 0.2-unit move with no turn is saved.
						if (_record &&
						    (_lastCameraPose == default || Vector3.Angle(currentForward, _lastCameraPose.forward) > RecordAngleTh ||
						     (currentPosition - this._lastCameraPose.position).magnitude > RecordDistanceTh))
						{
							// The image is converted to 640x480 RGB and written as a zero-padded
							// JPEG such as 000001.jpg.
							var data = xrCameraImage.ToRGB(new Vector2Int(MarkerTargetWidth, MarkerTargetHeight));
							var texture = new Texture2D(MarkerTargetWidth, MarkerTargetHeight, TextureFormat.RGB24, false);
							texture.LoadRawTextureData(data);
							var bw = new BinaryWriter(new FileStream(
								Path.Combine(Application.persistentDataPath, "recordings",
									$"{this._recordFrameIdx:D6}.jpg"),
								FileMode.Create));
							bw.Write(texture.EncodeToJPG());
							bw.Close();
							Destroy(texture);

							// The pose is the camera's transposed local-to-world matrix with a
							// -90° z rotation, a negated z axis and a negated x axis. It is
							// written as four tab-separated rows in a .txt file with the same
							// number.
							Matrix4x4 rotate = Matrix4x4.Rotate( Quaternion.Euler( 0, 0, -90 ) ); 
							Matrix4x4 transformRhLh = Matrix4x4.identity;
							transformRhLh.m22 = -1;
							Matrix4x4 transformXFlip = Matrix4x4.identity;
							transformXFlip.m00 = -1;
							Matrix4x4 mirrorViewMatrix = rotate * transformRhLh * Camera.main.transform.localToWorldMatrix.transpose * transformXFlip;
							var file = new StreamWriter(Path.Combine(Application.persistentDataPath, "recordings",
								$"{this._recordFrameIdx:D6}.txt"));
							for (int i = 0; i < 4; ++i)
							{
								var row = mirrorViewMatrix.GetRow(i);
								file.WriteLine($"{row[0]}\t{row[1]}\t{row[2]}\t{row[3]}");
							}
							file.Close();
							this._recordFrameIdx++;
							this._lastCameraPose = Camera.main.transform.ToPose();
						}
					}
					finally
					{
						_lastCameraFrame.Dispose();
					}
				}
			}
			else _mode?.OnFrame(GetCameraTransform(), null, 0);
		}

		/// <summary>
		/// Drives legacy modes every frame, reading the webcam image if needed; image-reading
		/// ARFoundation modes are fed from OnARFoundationFrameReceived instead.
		/// </summary>
		public void Update()
		{
			if (_mode != null)
			{
				if (IsLegacy)
				{
					_mode.Rotation = GetCameraRotation();
					if (_mode.ReadFrame)
					{
						// The webcam texture is wrapped as a color image and disposed after each
						// OnFrame call.
						using (var imagePtr = new ImagePtr(_webCamFeeder.CameraTexture))
						{
							_mode.OnFrame(_webCamFeeder.transform, imagePtr,
								(int) ImagePtr.Type.Color);
						}
					}
					else _mode.OnFrame(_arLegacyCamera.transform, null, 0);

					// Tweak legacy resolution depending on the device rotation
					if (_arLegacyCamera.gameObject.activeInHierarchy)
						UpdateLegacyPhysicalProperties();
				}
				else
				{
					// Process frame in ARFoundation tracking modes not based on image
					// Image based ARFoundation modes event process happen in OnARFoundationFrameReceived
					if (!_mode.ReadFrame) _mode.OnFrame(_arFoundationCamera.transform, null, 0);
				}
			}
		}

		/// <summary>
		/// Returns the last cloud in enumeration order, or null when none exist; with three clouds
		/// the counter reaches zero on the third.
		/// </summary>
		private ARPointCloud GetARPointCloud()
		{
			int cloudsLeft = _arPointCloudManager.trackables.count;
			foreach (var pointCloud in _arPointCloudManager.trackables)
			{
				if (--cloudsLeft == 0) return pointCloud;
			}

			return null;
		}

		/// <summary>
		/// Frames saved since recording last started, because numbering begins at 1.
		/// </summary>
		public int GetRecordCount()
		{
			return _recordFrameIdx - 1;
		}

		/// <summary>
		/// Returns a row-major 3x3 camera matrix (fx, 0, cx / 0, fy, cy / 0, 0, 1) in camera-image
		/// pixels, or null when intrinsics are unavailable.
		/// </summary>
		public float[] GetIntrinsics()
		{
			if (_arCameraManager.TryGetIntrinsics(out XRCameraIntrinsics intrinsics))
			{
				return new[]
				{
					intrinsics.focalLength.x, 0f, intrinsics.principalPoint.x,
					0f, intrinsics.focalLength.y, intrinsics.principalPoint.y,
					0f, 0f, 1f
				};
			}
			else
			{
				return null;
			}
		}
		
		/// <summary>
		/// Hits only ARFoundation planes, inside their polygons. Vertical planes are oriented along
		/// gravity; other planes take the direction from hit to camera projected onto the plane,
		/// using the camera's down vector when that direction is within 15° of the normal.
		/// </summary>
		public bool RaycastWorldSurfaces(Vector2 screenPoint, out PlaneInfo planeInfo)
		{
			var raycastHits = new List<ARRaycastHit>();
			if (_currentARMode == ARMode.ARFoundation && _arRaycastManager.Raycast(screenPoint, raycastHits, TrackableType.PlaneWithinPolygon))
			{
				planeInfo = new PlaneInfo();
				// Raycast hits are sorted by distance, so the first one will be the closest hit.
				var hit = raycastHits[0];
				// The hit's trackable id leads back to the ARPlane, which provides the normal and
				// alignment.
				var plane = _arPlaneManager.GetPlane(hit.trackableId);
				planeInfo.Position = hit.pose.position;
				planeInfo.Normal = plane.normal;
				planeInfo.Plane = plane;
				if (plane.alignment == PlaneAlignment.Vertical)
				{
					// Orient vertical surfaces with gravity
					planeInfo.Orientation = Vector3.ProjectOnPlane(Vector3.down, plane.normal);
				}
				else
				{
					var direction = _arFoundationCamera.transform.position - hit.pose.position;
					if (Vector3.Angle(direction, plane.normal) < DegreesEpsilon)
					{
						// Looking almost straight down the normal would leave a near-zero
						// projection, so the camera's down vector gives a usable heading.
						direction = - _arFoundationCamera.transform.up;
					}
					direction.Normalize();
					planeInfo.Orientation = Vector3.ProjectOnPlane (direction, plane.normal).normalized;
				}
				return true;
			}
			else
			{
				planeInfo = null;
				return false;
			}
		}

		#endregion PRIVATE METHODS

	}
}
