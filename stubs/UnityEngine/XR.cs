// Stand-in for the engine's AR packages and native collections: no device tracks anything; the host adds planes, clouds and camera frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Unity.Collections;
using UnityEngine.XR.ARSubsystems;

namespace Unity.Collections
{
    public enum Allocator
    {
        Temp = 2,
        TempJob = 3,
        Persistent = 4
    }

    public enum NativeArrayOptions
    {
        UninitializedMemory = 0,
        ClearMemory = 1
    }

    /// <summary>Elements in unmanaged memory (always cleared), freed by Dispose.</summary>
    public unsafe struct NativeArray<T> : IDisposable where T : unmanaged
    {
        internal IntPtr _buffer;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            Length = length;
            _buffer = Marshal.AllocHGlobal(Math.Max(1, length * sizeof(T)));
            for (int i = 0; i < length * sizeof(T); i++)
            {
                ((byte*)_buffer)[i] = 0;
            }
        }

        public int Length { get; }

        public T this[int index]
        {
            get { return ((T*)Checked(index))[index]; }
            set { ((T*)Checked(index))[index] = value; }
        }

        public void Dispose()
        {
            Marshal.FreeHGlobal(_buffer);
            _buffer = IntPtr.Zero;
        }

        private IntPtr Checked(int index)
        {
            if (_buffer == IntPtr.Zero)
            {
                throw new ObjectDisposedException(nameof(NativeArray<T>));
            }
            if (index < 0 || index >= Length)
            {
                throw new IndexOutOfRangeException();
            }
            return _buffer;
        }
    }

    /// <summary>A view of a whole NativeArray.</summary>
    public struct NativeSlice<T> where T : unmanaged
    {
        private readonly NativeArray<T> _array;

        public NativeSlice(NativeArray<T> array)
        {
            _array = array;
        }

        public int Length => _array.Length;

        public T this[int index] => _array[index];
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    public static class NativeArrayUnsafeUtility
    {
        public static unsafe void* GetUnsafePtr<T>(this NativeArray<T> array) where T : unmanaged => (void*)array._buffer;
    }
}

namespace UnityEngine.SpatialTracking
{
    /// <summary>Would move its object with the device; the device here does not move.</summary>
    public class TrackedPoseDriver : MonoBehaviour
    {
    }
}

namespace UnityEngine.XR.ARSubsystems
{
    [Flags]
    public enum TrackableType
    {
        None = 0,
        PlaneWithinPolygon = 1
    }

    public struct TrackableId : IEquatable<TrackableId>
    {
        public TrackableId(ulong subId1, ulong subId2)
        {
            this.subId1 = subId1;
            this.subId2 = subId2;
        }

        public ulong subId1 { get; }

        public ulong subId2 { get; }

        public bool Equals(TrackableId other) => subId1 == other.subId1 && subId2 == other.subId2;

        public override bool Equals(object obj) => obj is TrackableId other && Equals(other);

        public override int GetHashCode() => subId1.GetHashCode() ^ (subId2.GetHashCode() << 1);

        public static bool operator ==(TrackableId a, TrackableId b) => a.Equals(b);

        public static bool operator !=(TrackableId a, TrackableId b) => !a.Equals(b);
    }

    public enum PlaneAlignment
    {
        None,
        HorizontalUp,
        HorizontalDown,
        Vertical,
        NotAxisAligned
    }

    public static class PlaneAlignmentExtensions
    {
        public static bool IsVertical(this PlaneAlignment alignment) => alignment == PlaneAlignment.Vertical;
    }

    /// <summary>Focal length and principal point in pixels of an image of the given resolution.</summary>
    public struct XRCameraIntrinsics
    {
        public XRCameraIntrinsics(Vector2 focalLength, Vector2 principalPoint, Vector2Int resolution)
        {
            this.focalLength = focalLength;
            this.principalPoint = principalPoint;
            this.resolution = resolution;
        }

        public Vector2 focalLength { get; }

        public Vector2 principalPoint { get; }

        public Vector2Int resolution { get; }
    }

    [Flags]
    public enum CameraImageTransformation
    {
        None = 0,
        MirrorX = 1,
        MirrorY = 2
    }

    public struct XRCameraImageConversionParams
    {
        public RectInt inputRect;
        public Vector2Int outputDimensions;
        public TextureFormat outputFormat;
        public CameraImageTransformation transformation;
    }

    /// <summary>
    /// One handle on a camera frame held as RGB24 bytes, top row first. Convert crops, scales (nearest
    /// pixel), mirrors and writes RGB24 or R8 (luma); a disposed handle refuses to convert.
    /// </summary>
    public struct XRCameraImage : IDisposable
    {
        private readonly byte[] _rgb;
        private readonly bool[] _disposed;

        public XRCameraImage(int width, int height, byte[] rgb)
        {
            this.width = width;
            this.height = height;
            _rgb = rgb;
            _disposed = new bool[1];
        }

        public int width { get; }

        public int height { get; }

        public Vector2Int dimensions => new Vector2Int(width, height);

        /// <summary>Another handle on the same pixels.</summary>
        internal XRCameraImage Acquire() => new XRCameraImage(width, height, _rgb);

        public int GetConvertedDataSize(XRCameraImageConversionParams conversionParams)
            => conversionParams.outputDimensions.x * conversionParams.outputDimensions.y * BytesPerPixel(conversionParams.outputFormat);

        public void Convert(XRCameraImageConversionParams conversionParams, IntPtr destinationBuffer, int bufferLength)
        {
            if (_disposed == null || _disposed[0])
            {
                throw new InvalidOperationException("The camera image is not valid.");
            }
            int size = GetConvertedDataSize(conversionParams);
            if (bufferLength < size)
            {
                throw new ArgumentException("The buffer is too small.", nameof(bufferLength));
            }
            var rect = conversionParams.inputRect;
            int outW = conversionParams.outputDimensions.x, outH = conversionParams.outputDimensions.y;
            int bpp = BytesPerPixel(conversionParams.outputFormat);
            bool mirrorX = (conversionParams.transformation & CameraImageTransformation.MirrorX) != 0;
            bool mirrorY = (conversionParams.transformation & CameraImageTransformation.MirrorY) != 0;
            var output = new byte[size];
            for (int y = 0; y < outH; y++)
            {
                int sy = rect.y + (mirrorY ? outH - 1 - y : y) * rect.height / outH;
                for (int x = 0; x < outW; x++)
                {
                    int sx = rect.x + (mirrorX ? outW - 1 - x : x) * rect.width / outW;
                    int s = (sy * width + sx) * 3, o = (y * outW + x) * bpp;
                    if (bpp == 1)
                    {
                        output[o] = (byte)(0.299f * _rgb[s] + 0.587f * _rgb[s + 1] + 0.114f * _rgb[s + 2]);
                    }
                    else
                    {
                        Array.Copy(_rgb, s, output, o, 3);
                    }
                }
            }
            Marshal.Copy(output, 0, destinationBuffer, size);
        }

        public void Dispose()
        {
            if (_disposed != null)
            {
                _disposed[0] = true;
            }
        }

        private static int BytesPerPixel(TextureFormat format)
        {
            switch (format)
            {
                case TextureFormat.R8: return 1;
                case TextureFormat.RGB24: return 3;
                default: throw new ArgumentException("Unsupported format " + format);
            }
        }
    }
}

namespace UnityEngine.XR.ARFoundation
{
    public enum ARSessionState
    {
        None,
        Unsupported,
        CheckingAvailability,
        Ready
    }

    /// <summary>The session's availability comes from the host's Supported setting; nothing here tracks.</summary>
    public class ARSession : MonoBehaviour
    {
        /// <summary>Whether the device offers AR; set by the host (false: a desktop has none).</summary>
        public static bool Supported { get; set; }

        public static ARSessionState state { get; private set; }

        /// <summary>Takes a frame, then reports Ready or Unsupported.</summary>
        public static System.Collections.IEnumerator CheckAvailability()
        {
            state = ARSessionState.CheckingAvailability;
            yield return null;
            state = Supported ? ARSessionState.Ready : ARSessionState.Unsupported;
        }

        /// <summary>Forgets every plane, point cloud and anchor found so far.</summary>
        public void Reset()
        {
            // Only managers on the session's own object or beneath it are cleared. Unity's reset
            // acts on the AR subsystems, so it reaches every manager wherever it sits.
            foreach (var manager in GetComponentsInChildren<ARTrackableManager>())
            {
                manager.Clear();
            }
        }
    }

    public class ARSessionOrigin : MonoBehaviour
    {
    }

    public class ARInputManager : MonoBehaviour
    {
    }

    /// <summary>A lighting estimate for a frame; null where nothing was estimated.</summary>
    public struct ARLightEstimationData
    {
        public float? averageBrightness { get; set; }
    }

    public struct ARCameraFrameEventArgs
    {
        public ARLightEstimationData lightEstimation { get; set; }
    }

    /// <summary>Holds the last frame the host fed in; there is no camera of its own.</summary>
    public class ARCameraManager : MonoBehaviour
    {
        private XRCameraImage? _latest;
        private XRCameraIntrinsics? _intrinsics;

        public event Action<ARCameraFrameEventArgs> frameReceived;

        /// <summary>Host side: a camera frame arrives; frameReceived is raised while enabled.</summary>
        public void ReceiveFrame(XRCameraImage image, XRCameraIntrinsics intrinsics, ARCameraFrameEventArgs args = default)
        {
            _latest = image;
            _intrinsics = intrinsics;
            if (isActiveAndEnabled)
            {
                frameReceived?.Invoke(args);
            }
        }

        public bool TryGetIntrinsics(out XRCameraIntrinsics cameraIntrinsics)
        {
            cameraIntrinsics = _intrinsics ?? default(XRCameraIntrinsics);
            return _intrinsics.HasValue;
        }

        /// <summary>A new handle on the last frame; the caller disposes it.</summary>
        public bool TryGetLatestImage(out XRCameraImage cameraImage)
        {
            cameraImage = _latest?.Acquire() ?? default(XRCameraImage);
            return _latest.HasValue;
        }
    }

    public class ARTrackable : MonoBehaviour
    {
        /// <summary>
        /// This is settable here; in Unity trackableId is read-only and assigned by the manager.
        /// </summary>
        public TrackableId trackableId { get; set; }
    }

    /// <summary>Lies in its object's x-z plane, centred on it; hits count within its extents.</summary>
    public class ARPlane : ARTrackable
    {
        public PlaneAlignment alignment { get; set; }

        /// <summary>Half the width (x) and half the length (z).</summary>
        public Vector2 extents { get; set; }

        public Vector3 normal => transform.up;
    }

    public class ARPointCloud : ARTrackable
    {
        public NativeSlice<ulong>? identifiers { get; set; }

        public NativeSlice<Vector3>? positions { get; set; }
    }

    public class ARAnchor : ARTrackable
    {
    }

    /// <summary>The trackables at the time it was made, so they can be removed while enumerating.</summary>
    public struct TrackableCollection<T>
    {
        private readonly T[] _items;

        internal TrackableCollection(T[] items)
        {
            _items = items;
        }

        public int count => _items.Length;

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();
    }

    public abstract class ARTrackableManager : MonoBehaviour
    {
        internal abstract void Clear();
    }

    /// <summary>Keeps the trackables the host adds, by id.</summary>
    public abstract class ARTrackableManager<T> : ARTrackableManager where T : ARTrackable
    {
        private readonly Dictionary<TrackableId, T> _trackables = new Dictionary<TrackableId, T>();

        public TrackableCollection<T> trackables => new TrackableCollection<T>(_trackables.Values.ToArray());

        /// <summary>Host side: the device found a trackable.</summary>
        public void Add(T trackable)
        {
            // Adding an id that is already known replaces the stored trackable and reports it as
            // added once more. Unity would report a known trackable among the updated ones.
            _trackables[trackable.trackableId] = trackable;
            OnAdded(trackable);
        }

        protected abstract void OnAdded(T trackable);

        protected T Get(TrackableId id) => _trackables.TryGetValue(id, out var trackable) ? trackable : null;

        protected bool Remove(T trackable)
        {
            if (!_trackables.Remove(trackable.trackableId))
            {
                return false;
            }
            // Removal only destroys the GameObject and raises no changed event. Unity also lists
            // removed trackables in the changed event's removed list, which these event args lack.
            Destroy(trackable.gameObject);
            return true;
        }

        internal override void Clear()
        {
            foreach (var trackable in _trackables.Values.ToArray())
            {
                Remove(trackable);
            }
        }
    }

    public struct ARPlanesChangedEventArgs
    {
        public List<ARPlane> added { get; set; }
    }

    public class ARPlaneManager : ARTrackableManager<ARPlane>
    {
        /// <summary>
        /// Stored but never used: OnAdded instantiates nothing. Unity creates each new plane's
        /// GameObject from this prefab, while here the host supplies a ready ARPlane through Add.
        /// </summary>
        public GameObject planePrefab { get; set; }

        public event Action<ARPlanesChangedEventArgs> planesChanged;

        public ARPlane GetPlane(TrackableId trackableId) => Get(trackableId);

        protected override void OnAdded(ARPlane plane)
            => planesChanged?.Invoke(new ARPlanesChangedEventArgs { added = new List<ARPlane> { plane } });
    }

    public struct ARPointCloudChangedEventArgs
    {
        public List<ARPointCloud> added { get; set; }
    }

    public class ARPointCloudManager : ARTrackableManager<ARPointCloud>
    {
        public event Action<ARPointCloudChangedEventArgs> pointCloudsChanged;

        protected override void OnAdded(ARPointCloud cloud)
            => pointCloudsChanged?.Invoke(new ARPointCloudChangedEventArgs { added = new List<ARPointCloud> { cloud } });
    }

    public class ARAnchorManager : ARTrackableManager<ARAnchor>
    {
        public bool RemoveAnchor(ARAnchor anchor) => Remove(anchor);

        protected override void OnAdded(ARAnchor anchor)
        {
        }
    }

    public struct ARRaycastHit
    {
        public TrackableId trackableId { get; internal set; }

        public Pose pose { get; internal set; }

        public float distance { get; internal set; }
    }

    /// <summary>Casts against the active planes of the ARPlaneManager on the same object, nearest first.</summary>
    public class ARRaycastManager : MonoBehaviour
    {
        /// <summary>Through a screen pixel of the rig's camera.</summary>
        public bool Raycast(Vector2 screenPoint, List<ARRaycastHit> hitResults, TrackableType trackableTypes)
        {
            var camera = GetComponentInChildren<Camera>();
            if (camera == null)
            {
                hitResults.Clear();
                return false;
            }
            return Raycast(camera.ScreenPointToRay(screenPoint), hitResults, trackableTypes);
        }

        public bool Raycast(Ray ray, List<ARRaycastHit> hitResults, TrackableType trackableTypes)
        {
            hitResults.Clear();
            var planes = GetComponent<ARPlaneManager>();
            if (planes == null || (trackableTypes & TrackableType.PlaneWithinPolygon) == 0)
            {
                return false;
            }
            foreach (var plane in planes.trackables)
            {
                // Plane objects that are inactive are skipped. Unity's raycast runs against the
                // subsystem's tracked planes, whatever the active state of their GameObjects.
                if (!plane.gameObject.activeInHierarchy
                    || !new Plane(plane.normal, plane.transform.position).Raycast(ray, out float distance))
                {
                    continue;
                }
                var point = ray.origin + ray.direction * distance;
                var local = Quaternion.Inverse(plane.transform.rotation) * (point - plane.transform.position);
                // The hit test uses the rectangle spanned by the extents, not the plane's boundary
                // polygon. A point in a corner of that rectangle therefore counts here, where
                // Unity's PlaneWithinPolygon test would reject it if the polygon does not reach
                // that far.
                if (Mathf.Abs(local.x) <= plane.extents.x && Mathf.Abs(local.z) <= plane.extents.y)
                {
                    hitResults.Add(new ARRaycastHit
                    {
                        trackableId = plane.trackableId,
                        pose = new Pose(point, plane.transform.rotation),
                        distance = distance
                    });
                }
            }
            hitResults.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hitResults.Count > 0;
        }
    }
}
