// Stand-in for the engine's device access (camera settings, webcam, gyroscope, location, Java calls, file reads, particles): sensors report what the host sets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity.Collections;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    /// <summary>Physical and layering settings are kept only: projection uses the fixed field of view.</summary>
    public partial class Camera
    {
        public enum GateFitMode
        {
            None = 0,
            Vertical = 1,
            Horizontal = 2,
            Fill = 3,
            Overscan = 4
        }

        public bool usePhysicalProperties { get; set; }

        public float focalLength { get; set; } = 50f;

        public Vector2 sensorSize { get; set; } = new Vector2(36f, 24f);

        public GateFitMode gateFit { get; set; } = GateFitMode.Horizontal;

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public float depth { get; set; }

        public int cullingMask { get; set; } = -1;

        /// <summary>Takes the other camera's settings and its world position and rotation.</summary>
        public void CopyFrom(Camera other)
        {
            usePhysicalProperties = other.usePhysicalProperties;
            focalLength = other.focalLength;
            sensorSize = other.sensorSize;
            gateFit = other.gateFit;
            clearFlags = other.clearFlags;
            depth = other.depth;
            cullingMask = other.cullingMask;
            transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
        }

        public int pixelWidth => Screen.width;

        public int pixelHeight => Screen.height;

        /// <summary>The point z in front of the camera that the pixel (origin bottom left) shows.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var ray = ScreenPointToRay(position);
            return ray.origin + ray.direction * (position.z / Vector3.Dot(ray.direction, transform.forward));
        }

        /// <summary>The pixel (origin bottom left) ScreenPointToRay goes through; z is the depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float tan = (float)Math.Tan(FieldOfView * Mathf.Deg2Rad / 2f);
            var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float x = p.x / p.z / (tan * Screen.width / Screen.height);
            float y = p.y / p.z / tan;
            return new Vector3((x + 1f) * Screen.width / 2f, (y + 1f) * Screen.height / 2f, p.z);
        }
    }

    /// <summary>Gives off no light here: only its intensity is kept.</summary>
    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public static partial class Input
    {
        public static Gyroscope gyro { get; } = new Gyroscope();
    }

    /// <summary>The device lies still: the attitude stays as the host sets it (identity at first).</summary>
    public class Gyroscope
    {
        public bool enabled { get; set; }

        public Quaternion attitude { get; set; } = Quaternion.identity;
    }

    public struct LocationInfo
    {
        public float latitude { get; internal set; }

        public float longitude { get; internal set; }
    }

    public enum LocationServiceStatus
    {
        Stopped,
        Initializing,
        Running,
        Failed
    }

    /// <summary>The receiver has the fix the host gives (EngineHost.Locate); until then a started service is initializing.</summary>
    public class LocationService
    {
        internal static LocationInfo? Fix;

        private bool _started;

        public LocationInfo lastData => Fix ?? default(LocationInfo);

        public LocationServiceStatus status => !_started ? LocationServiceStatus.Stopped
            : Fix.HasValue ? LocationServiceStatus.Running : LocationServiceStatus.Initializing;

        public void Start(float desiredAccuracyInMeters, float updateDistanceInMeters)
        {
            _started = true;
        }

        public void Stop()
        {
            _started = false;
        }
    }

    public struct WebCamDevice
    {
        public string name { get; internal set; }

        public bool isFrontFacing { get; internal set; }
    }

    /// <summary>No device is listed; the default camera sees the host's EngineHost.CameraView (blank when none) at the requested size.</summary>
    public class WebCamTexture : Texture
    {
        public WebCamTexture(int requestedWidth, int requestedHeight) : this("", requestedWidth, requestedHeight)
        {
        }

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight)
        {
            this.deviceName = deviceName;
            width = requestedWidth;
            height = requestedHeight;
        }

        public static WebCamDevice[] devices => new WebCamDevice[0];

        public string deviceName { get; }

        public FilterMode filterMode { get; set; }

        public bool isPlaying { get; private set; }

        public int videoRotationAngle => 0;

        public bool videoVerticallyMirrored => false;

        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;

        /// <summary>What the camera sees, scaled to the texture's size, bottom row first; black when it sees nothing.</summary>
        public Color32[] GetPixels32() => EngineHost.CameraView?.Scaled(width, height) ?? new Color32[width * height];
    }

    public partial class Texture2D
    {
        /// <summary>The pixels scaled (nearest) to the size, bottom row first.</summary>
        internal Color32[] Scaled(int toWidth, int toHeight)
        {
            var pixels = new Color32[toWidth * toHeight];
            for (int y = 0; y < toHeight; y++)
            {
                for (int x = 0; x < toWidth; x++)
                {
                    int i = (y * height / toHeight * width + x * width / toWidth) * 4;
                    pixels[y * toWidth + x] = new Color32(_pixels[i], _pixels[i + 1], _pixels[i + 2], _pixels[i + 3]);
                }
            }
            return pixels;
        }

        /// <summary>Copies the screen's pixels; nothing is rendered here, so the screen is black.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height && destY + y < height; y++)
            {
                for (int x = 0; x < (int)source.width && destX + x < width; x++)
                {
                    int i = ((destY + y) * width + destX + x) * 4;
                    _pixels[i] = _pixels[i + 1] = _pixels[i + 2] = 0;
                    _pixels[i + 3] = 255;
                }
            }
        }

        /// <summary>Raw pixels bottom row first, 3 (RGB) or 4 (RGBA) bytes each as the data's length tells.</summary>
        public void LoadRawTextureData(NativeArray<byte> data)
        {
            int count = width * height;
            int bytesPerPixel = count == 0 ? 0 : data.Length / count;
            if (bytesPerPixel != 3 && bytesPerPixel != 4 || data.Length != count * bytesPerPixel)
            {
                throw new ArgumentException("LoadRawTextureData: the data does not fit the texture.");
            }
            for (int i = 0; i < count; i++)
            {
                for (int c = 0; c < 4; c++)
                {
                    _pixels[i * 4 + c] = c < bytesPerPixel ? data[i * bytesPerPixel + c] : (byte)255;
                }
            }
        }
    }

    /// <summary>Reads a local file (a path or a file:// URL) at once: there is no network.</summary>
    public class WWW
    {
        public WWW(string url)
        {
            var path = url.StartsWith("file://") ? new Uri(url).LocalPath : url;
            if (File.Exists(path))
            {
                bytes = File.ReadAllBytes(path);
            }
            else
            {
                bytes = new byte[0];
                error = "Cannot read " + url;
            }
        }

        public bool isDone => true;

        public byte[] bytes { get; }

        public string error { get; }
    }

    /// <summary>Draws nothing and emits nothing: keeps the particles it is given, which age each frame and die at zero lifetime.</summary>
    public class ParticleSystem : Component
    {
        private Particle[] _particles = new Particle[0];

        public int particleCount => _particles.Length;

        public MainModule main => new MainModule { startSize = new MinMaxCurve { constant = 1f } };

        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, _particles.Length);
            Array.Copy(_particles, particles, n);
            return n;
        }

        public void SetParticles(Particle[] particles) => _particles = (Particle[])particles.Clone();

        public void Clear() => _particles = new Particle[0];

        private void Update()
        {
            for (int i = 0; i < _particles.Length; i++)
            {
                _particles[i].remainingLifetime -= Time.deltaTime;
            }
            _particles = _particles.Where(p => p.remainingLifetime > 0f).ToArray();
        }

        public struct Particle
        {
            public Color32 startColor { get; set; }

            public float startSize { get; set; }

            public Vector3 position { get; set; }

            public float remainingLifetime { get; set; }
        }

        public struct MainModule
        {
            public MinMaxCurve startSize { get; set; }
        }

        public struct MinMaxCurve
        {
            public float constant { get; set; }
        }
    }

    public class AndroidJavaObject
    {
    }

    /// <summary>
    /// There is no Java: a static field or method answers what Answers holds under "class.member", else the
    /// type's default value. The host may add answers.
    /// </summary>
    public class AndroidJavaClass : AndroidJavaObject
    {
        public static readonly Dictionary<string, object> Answers = new Dictionary<string, object>
        {
            // The app's camera plugin: focal length, sensor width and sensor height in millimetres.
            ["zenlator.com.playermobileandroidlib.Camera.GetPhysicalProperties"] = new[] { 4f, 6.4f, 4.8f },
        };

        private readonly string _className;

        public AndroidJavaClass(string className)
        {
            _className = className;
        }

        public T GetStatic<T>(string fieldName) => Answer<T>(fieldName);

        public T CallStatic<T>(string methodName, params object[] args) => Answer<T>(methodName);

        private T Answer<T>(string member)
            => Answers.TryGetValue(_className + "." + member, out var value) && value is T answer ? answer : default(T);
    }
}
