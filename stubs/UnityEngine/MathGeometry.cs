// Stand-in for the engine's Plane, Ray, Bounds, Rect, RectInt and Mathf: plain float geometry.
using System;

namespace UnityEngine
{
    public struct Ray
    {
        private Vector3 _direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            _direction = direction.normalized;
        }

        public Vector3 origin { get; set; }

        public Vector3 direction
        {
            get => _direction;
            set => _direction = value.normalized;
        }
    }

    public struct Plane
    {
        // The plane holds the points p with Dot(normal, p) + distance == 0.
        private Vector3 _normal;
        private float _distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            _normal = inNormal.normalized;
            _distance = -Vector3.Dot(_normal, inPoint);
        }

        public Vector3 normal => _normal;

        // Distance along the ray to the plane; true only when the hit lies in front of the origin.
        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, _normal);
            float toPlane = -Vector3.Dot(ray.origin, _normal) - _distance;
            if (Math.Abs(along) < 1e-6f)
            {
                enter = 0f;
                return false;
            }
            enter = toPlane / along;
            return enter > 0f;
        }
    }

    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size * 0.5f;
        }

        public Vector3 center { get; set; }
        public Vector3 extents { get; set; }

        // Grows to hold the other box too.
        public void Encapsulate(Bounds bounds)
        {
            Vector3 min = center - extents;
            Vector3 max = center + extents;
            Vector3 otherMin = bounds.center - bounds.extents;
            Vector3 otherMax = bounds.center + bounds.extents;
            min = new Vector3(Math.Min(min.x, otherMin.x), Math.Min(min.y, otherMin.y), Math.Min(min.z, otherMin.z));
            max = new Vector3(Math.Max(max.x, otherMax.x), Math.Max(max.y, otherMax.y), Math.Max(max.z, otherMax.z));
            center = (min + max) * 0.5f;
            extents = (max - min) * 0.5f;
        }
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float x { get; set; }
        public float y { get; set; }
        public float width { get; set; }
        public float height { get; set; }
        public Vector2 size => new Vector2(width, height);
    }

    public struct RectInt
    {
        public RectInt(int x, int y, int width, int height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public int x { get; set; }
        public int y { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;
        public const float Epsilon = float.Epsilon;
        public const float Infinity = float.PositiveInfinity;

        public static float Abs(float f) => Math.Abs(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Asin(float f) => (float)Math.Asin(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;

        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static int Clamp(int value, int min, int max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static float Clamp01(float value) => Clamp(value, 0f, 1f);

        // Linear from a to b, t clamped to [0, 1].
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

        // Eases in and out between from and to, t clamped to [0, 1].
        public static float SmoothStep(float from, float to, float t)
        {
            t = Clamp01(t);
            t = t * t * (3f - 2f * t);
            return from + (to - from) * t;
        }

        // Equal within a small tolerance relative to the larger magnitude.
        public static bool Approximately(float a, float b)
        {
            return Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), Epsilon * 8f);
        }
    }
}

namespace UnityEngine
{
    public struct Keyframe
    {
        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }

        public float time { get; set; }

        public float value { get; set; }
    }

    /// <summary>A curve through its keys, straight between them and flat beyond the ends; empty, it is 0.</summary>
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField]
        private Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            m_Keys = keys;
        }

        public float Evaluate(float time)
        {
            if (m_Keys.Length == 0)
            {
                return 0f;
            }
            int next = Array.FindIndex(m_Keys, k => k.time > time);
            if (next <= 0)
            {
                return next == 0 ? m_Keys[0].value : m_Keys[m_Keys.Length - 1].value;
            }
            Keyframe a = m_Keys[next - 1], b = m_Keys[next];
            // Keys are joined by straight lines here, while Unity evaluates a cubic Hermite curve
            // from each key's tangents. The Keyframe(time, value) constructor sets those tangents
            // to zero, so Unity's values ease in and out between keys. For keys (0, 0) and (1, 1),
            // both give 0.5 at time 0.5, but at 0.25 this gives 0.25 where Unity gives 0.15625.
            return Mathf.Lerp(a.value, b.value, (time - a.time) / (b.time - a.time));
        }
    }
}
