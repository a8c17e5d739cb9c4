// Stand-in for the engine's UI (UnityEngine.UI, UnityEngine.Events): graphics rebuild their mesh into a
// VertexHelper and nothing is drawn; buttons run their listeners when the host taps them.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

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
                // The filled mesh is discarded once OnPopulateMesh returns. Unity's Graphic hands
                // the VertexHelper's contents to its CanvasRenderer to be drawn.
                OnPopulateMesh(new VertexHelper());
            }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField]
        private Sprite m_Sprite;

        public Sprite sprite
        {
            get => m_Sprite;
            set
            {
                m_Sprite = value;
                SetVerticesDirty();
            }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField]
        private Texture m_Texture;

        public Texture texture
        {
            get => m_Texture;
            set
            {
                m_Texture = value;
                SetVerticesDirty();
            }
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField]
        private string m_Text = "";

        // The engine's built-in font unless another is set.
        [SerializeField]
        private Font m_Font = new Font();

        [SerializeField]
        private int m_FontSize = 14;

        [SerializeField]
        private FontStyle m_FontStyle;

        public Font font
        {
            get => m_Font;
            set => m_Font = value;
        }

        public int fontSize
        {
            get => m_FontSize;
            // Setting font, fontSize or fontStyle here does not mark the vertices dirty, whereas
            // Unity's Text setters call SetVerticesDirty.
            set => m_FontSize = value;
        }

        public FontStyle fontStyle
        {
            get => m_FontStyle;
            set => m_FontStyle = value;
        }

        public virtual string text
        {
            get => m_Text;
            set
            {
                // A null value is stored as null here. Unity's Text stores an empty string
                // instead, so text never reads back as null there.
                m_Text = value;
                SetVerticesDirty();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor { get; set; }

        public Color highlightedColor { get; set; }

        public Color pressedColor { get; set; }

        public Color selectedColor { get; set; }

        public Color disabledColor { get; set; }

        public float colorMultiplier { get; set; }

        public float fadeDuration { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        [SerializeField]
        private bool m_Interactable = true;

        /// <summary>
        /// This starts as an all-zero ColorBlock, with colorMultiplier 0 and fadeDuration 0.
        /// Unity's Selectable starts from ColorBlock.defaultColorBlock.
        /// </summary>
        [SerializeField]
        private ColorBlock m_Colors;

        [SerializeField]
        private Graphic m_TargetGraphic;

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        public ColorBlock colors
        {
            get => m_Colors;
            set => m_Colors = value;
        }

        public Graphic targetGraphic
        {
            get => m_TargetGraphic;
            set => m_TargetGraphic = value;
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class CanvasScaler : MonoBehaviour
    {
        [SerializeField]
        private float m_MatchWidthOrHeight;

        public float matchWidthOrHeight
        {
            get => m_MatchWidthOrHeight;
            set => m_MatchWidthOrHeight = value;
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped,
        }

        [SerializeField]
        private RectTransform m_Content;

        [SerializeField]
        private MovementType m_MovementType = MovementType.Elastic;

        public RectTransform content
        {
            get => m_Content;
            set => m_Content = value;
        }

        public MovementType movementType
        {
            get => m_MovementType;
            set => m_MovementType = value;
        }
    }

    public class AspectRatioFitter : MonoBehaviour
    {
        public enum AspectMode
        {
            None,
            WidthControlsHeight,
            HeightControlsWidth,
            FitInParent,
            EnvelopeParent,
        }

        [SerializeField]
        private AspectMode m_AspectMode;

        [SerializeField]
        private float m_AspectRatio = 1f;

        public AspectMode aspectMode
        {
            get => m_AspectMode;
            set => m_AspectMode = value;
        }

        public float aspectRatio
        {
            get => m_AspectRatio;
            set => m_AspectRatio = value;
        }
    }

    public class LayoutElement : MonoBehaviour
    {
        public float minWidth { get; set; } = -1;

        public float minHeight { get; set; } = -1;

        public float preferredWidth { get; set; } = -1;

        public float preferredHeight { get; set; } = -1;

        public float flexibleWidth { get; set; } = -1;

        public float flexibleHeight { get; set; } = -1;
    }
}

namespace UnityEngine
{
    public class Sprite : Object
    {
        private Sprite()
        {
        }

        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (texture == null)
            {
                throw new ArgumentNullException(nameof(texture));
            }
            // The pivot argument is dropped. Unity's sprite keeps it and exposes it through its
            // pivot property.
            return new Sprite { texture = texture, rect = rect };
        }
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField]
        private float m_Alpha = 1f;

        [SerializeField]
        private bool m_Interactable = true;

        [SerializeField]
        private bool m_BlocksRaycasts = true;

        public float alpha
        {
            get => m_Alpha;
            set => m_Alpha = Mathf.Clamp01(value);
        }

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        public bool blocksRaycasts
        {
            get => m_BlocksRaycasts;
            set => m_BlocksRaycasts = value;
        }
    }

    public class Canvas : Behaviour
    {
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic,
    }

    public struct CharacterInfo
    {
        public int advance;
    }

    /// <summary>A font with fixed metrics: every glyph advances by 0.6 of the font size.</summary>
    public class Font : Object
    {
        public void RequestCharactersInTexture(string characters, int size, FontStyle style)
        {
        }

        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
        {
            // This reports success for every character, whether or not it was requested. Unity
            // returns false for a glyph that is not in the font texture at that size and style.
            info = new CharacterInfo { advance = (int)Math.Round(size * 0.6f) };
            return true;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);

        public void RemoveListener(UnityAction call) => _listeners.Remove(call);

        public void RemoveAllListeners() => _listeners.Clear();

        public void Invoke()
        {
            foreach (var listener in _listeners.ToArray())
            {
                listener();
            }
        }
    }
}

namespace AOT
{
    /// <summary>Marks a static method handed to native code as a callback (meaningful only to ahead-of-time builds).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type)
        {
        }
    }
}
