// Stand-in for the engine's UI graphics (UnityEngine.UI): graphics rebuild their mesh into a VertexHelper; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct UIVertex
    {
        public static readonly UIVertex simpleVert = new UIVertex { position = Vector3.zero, color = new Color32(255, 255, 255, 255) };

        public Vector3 position;

        public Color32 color;
    }
}

namespace UnityEngine.UI
{
    /// <summary>The mesh a graphic builds: vertices and triangle indices.</summary>
    public class VertexHelper
    {
        private readonly List<UIVertex> _vertices = new List<UIVertex>();
        private readonly List<int> _indices = new List<int>();

        public int currentVertCount => _vertices.Count;

        public int currentIndexCount => _indices.Count;

        public void Clear()
        {
            _vertices.Clear();
            _indices.Clear();
        }

        public void AddVert(UIVertex v)
        {
            _vertices.Add(v);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            _indices.Add(idx0);
            _indices.Add(idx1);
            _indices.Add(idx2);
        }
    }

    /// <summary>
    /// Base of the UI graphics. A graphic marked dirty rebuilds its mesh through OnPopulateMesh in its
    /// own LateUpdate, so only while it is active and enabled; enabling marks it dirty.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField]
        private Color m_Color = Color.white;

        private bool _verticesDirty;

        public virtual Color color
        {
            get => m_Color;
            set
            {
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public RectTransform rectTransform => GetComponent<RectTransform>();

        public virtual void SetVerticesDirty()
        {
            _verticesDirty = true;
        }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }

        protected virtual void OnEnable()
        {
            SetVerticesDirty();
        }

        protected void LateUpdate()
        {
            if (_verticesDirty)
            {
                _verticesDirty = false;
                OnPopulateMesh(new VertexHelper());
            }
        }
    }

    public class Text : Graphic
    {
        [SerializeField]
        private string m_Text = "";

        public virtual string text
        {
            get => m_Text;
            set
            {
                m_Text = value;
                SetVerticesDirty();
            }
        }
    }
}
