// Stand-in for the engine's camera picking (Camera, Physics) and input: rays hit mesh colliders; touches and keys come from the host.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Renders nothing: the main camera lookup and a perspective ray through a screen point.</summary>
    public partial class Camera : Behaviour
    {
        /// <summary>Vertical field of view in degrees; the engine's default.</summary>
        private const float FieldOfView = 60f;

        /// <summary>The enabled camera on an active object named "Main Camera", else the first enabled one.</summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (var go in EngineHost.GameObjects)
                {
                    foreach (var c in go._components)
                    {
                        if (c is Camera camera && camera.isActiveAndEnabled)
                        {
                            if (go.name == "Main Camera")
                            {
                                return camera;
                            }
                            first = first ?? camera;
                        }
                    }
                }
                return first;
            }
        }

        /// <summary>From the camera through a pixel of the screen (origin bottom left), looking along +z.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float tan = (float)Math.Tan(FieldOfView * Mathf.Deg2Rad / 2f);
            float x = (2f * position.x / Screen.width - 1f) * tan * Screen.width / Screen.height;
            float y = (2f * position.y / Screen.height - 1f) * tan;
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1f));
        }
    }

    public struct RaycastHit
    {
        public Transform transform { get; internal set; }

        public float distance { get; internal set; }
    }

    /// <summary>Rays are cast against the triangles of the mesh colliders on active objects.</summary>
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit { distance = float.PositiveInfinity };
            foreach (var go in EngineHost.GameObjects)
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (var c in go._components)
                {
                    var mesh = (c as MeshCollider)?.sharedMesh;
                    if (mesh == null)
                    {
                        continue;
                    }
                    Matrix4x4 toWorld = go.transform.localToWorldMatrix;
                    Vector3[] v = mesh.vertices;
                    int[] t = mesh.triangles;
                    for (int i = 0; i + 2 < t.Length; i += 3)
                    {
                        float d = Intersect(ray, toWorld.MultiplyPoint3x4(v[t[i]]), toWorld.MultiplyPoint3x4(v[t[i + 1]]), toWorld.MultiplyPoint3x4(v[t[i + 2]]));
                        if (d < hitInfo.distance)
                        {
                            hitInfo = new RaycastHit { transform = go.transform, distance = d };
                        }
                    }
                }
            }
            return hitInfo.transform != null;
        }

        /// <summary>Distance along the ray to the triangle (both faces), or infinity (Moller-Trumbore).</summary>
        private static float Intersect(Ray ray, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 e1 = b - a, e2 = c - a;
            Vector3 p = Vector3.Cross(ray.direction, e2);
            float det = Vector3.Dot(e1, p);
            if (Math.Abs(det) < 1e-8f)
            {
                return float.PositiveInfinity;
            }
            Vector3 s = ray.origin - a;
            float u = Vector3.Dot(s, p) / det;
            Vector3 q = Vector3.Cross(s, e1);
            float w = Vector3.Dot(ray.direction, q) / det;
            float d = Vector3.Dot(e2, q) / det;
            return u < 0f || w < 0f || u + w > 1f || d < 0f ? float.PositiveInfinity : d;
        }
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public int fingerId { get; set; }

        public Vector2 position { get; set; }

        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27,
    }

    /// <summary>Touches (EngineHost.Touch) and keys (EngineHost.PressKey) come from the host.</summary>
    public static partial class Input
    {
        internal static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();

        /// <summary>The touches of this frame.</summary>
        public static Touch[] touches { get; internal set; } = new Touch[0];

        /// <summary>True during the frame after the host pressed the key.</summary>
        public static bool GetKeyDown(KeyCode key) => KeysDown.Contains(key);
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>The last enabled one is current. Nothing is hit-tested, so a pointer is never over the UI.</summary>
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return false;
        }

        private void OnEnable()
        {
            current = this;
        }
    }
}
