// Stand-in for the engine's Transform and RectTransform: local/world TRS and the hierarchy.
using System;
using System.Collections;
using System.Linq;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1,
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform()
        {
        }

        public Vector3 localPosition { get; set; } = Vector3.zero;

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.localToWorldMatrix.MultiplyPoint3x4(localPosition); }
            set { localPosition = parent == null ? value : parent.localToWorldMatrix.inverse.MultiplyPoint3x4(value); }
        }

        public Quaternion rotation
        {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        public Vector3 lossyScale => parent == null ? localScale : Multiply(parent.lossyScale, localScale);

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 up => rotation * Vector3.up;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return parent == null ? local : parent.localToWorldMatrix * local;
            }
        }

        /// <summary>Setting it keeps the world position, rotation and scale.</summary>
        public Transform parent
        {
            get { return _gameObject._parent?.transform; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p) => SetParent(p, true);

        /// <summary>Reparents; the object gets OnEnable/OnDisable when its activeInHierarchy changes.</summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            var go = _gameObject;
            var newParent = p == null ? null : p._gameObject;
            if (go._parent == newParent)
            {
                return;
            }
            Vector3 worldPosition = position, worldScale = lossyScale;
            Quaternion worldRotation = rotation;
            bool wasActive = go.activeInHierarchy;
            var activeBefore = wasActive ? EngineHost.CollectActive(go) : null;

            Attach(newParent);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                localScale = p == null ? worldScale : Divide(worldScale, p.lossyScale);
            }

            bool isActive = go.activeInHierarchy;
            if (wasActive && !isActive)
            {
                EngineHost.Deactivate(activeBefore);
            }
            else if (!wasActive && isActive)
            {
                EngineHost.Activate(go);
            }
        }

        /// <summary>Moves the GameObject under another one, with no message and no change of local values.</summary>
        internal void Attach(GameObject newParent)
        {
            var go = _gameObject;
            go._parent?._children.Remove(go);
            go._parent = newParent;
            newParent?._children.Add(go);
        }

        public int childCount => _gameObject._children.Count;

        public Transform GetChild(int index) => _gameObject._children[index].transform;

        /// <summary>A direct child by name, or a path of names such as "a/b" (inactive children too).</summary>
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (var part in n.Split('/'))
            {
                var next = current._gameObject._children.FirstOrDefault(c => c.name == part);
                if (next == null)
                {
                    return null;
                }
                current = next.transform;
            }
            return current;
        }

        public void SetPositionAndRotation(Vector3 p, Quaternion r)
        {
            position = p;
            rotation = r;
        }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position = position + (relativeTo == Space.World ? translation : TransformDirection(translation));
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target)
        {
            var direction = target.position - position;
            if (Vector3.SqrMagnitude(direction) > 0f)
            {
                rotation = Quaternion.LookRotation(direction, Vector3.up);
            }
        }

        public Vector3 InverseTransformPoint(Vector3 p) => localToWorldMatrix.inverse.MultiplyPoint3x4(p);

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        /// <summary>A snapshot of the children, so destroying them inside foreach is safe.</summary>
        public IEnumerator GetEnumerator() => _gameObject._children.Select(c => c.transform).ToArray().GetEnumerator();

        internal void CopyLocal(Transform source)
        {
            localPosition = source.localPosition;
            localRotation = source.localRotation;
            localScale = source.localScale;
        }

        internal static Vector3 Multiply(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        internal static Vector3 Divide(Vector3 a, Vector3 b)
            => new Vector3(b.x == 0f ? a.x : a.x / b.x, b.y == 0f ? a.y : a.y / b.y, b.z == 0f ? a.z : a.z / b.z);
    }

    /// <summary>Plain stored layout values; rect is (-pivot * size, size) with size = sizeDelta.</summary>
    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1,
        }

        private RectTransform()
        {
        }

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        /// <summary>
        /// Stored only: unlike Unity, where changing anchoredPosition moves the object, setting it
        /// here leaves localPosition and position as they were.
        /// </summary>
        public Vector2 anchoredPosition { get; set; } = Vector2.zero;

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// This rect ignores anchorMin, anchorMax and the parent. In Unity its size is sizeDelta
        /// plus the anchor span times the parent's size, so the two agree only while the anchors
        /// coincide.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var s = sizeDelta;
            if (axis == Axis.Horizontal)
            {
                // The size goes straight into sizeDelta. Unity subtracts the parent's size times
                // the anchor span on that axis first, so the results match only when anchorMin
                // equals anchorMax there.
                s.x = size;
            }
            else
            {
                s.y = size;
            }
            sizeDelta = s;
        }

        internal void CopyRect(RectTransform source)
        {
            sizeDelta = source.sizeDelta;
            anchoredPosition = source.anchoredPosition;
            anchorMin = source.anchorMin;
            anchorMax = source.anchorMax;
            pivot = source.pivot;
        }
    }
}
