using QuanoNix.Model;
using QuanoNix.UI.Components;
using UnityEngine;
using UnityEngine.UI;

namespace QuanoNix.UI.Legacy
{
    /// <summary>
    /// Label element: shows Text in ForegroundColor on a background in BackgroundColor whose
    /// corners follow Type. Each property is applied as soon as it is set.
    /// </summary>
    public class ZenlatorLabel : MonoBehaviour
    {
        /// <summary>
        /// Corner radius of a RoundedRect label, as a share of the shorter side.
        /// </summary>
        private const float RoundedRectRadius = 0.2f;

        [SerializeField]
        private Text _text;
        [SerializeField]
        private RoundRectGraphic _background;

        private LabelType _type;
        private Color _backgroundColor = Color.black;

        public LabelType Type
        {
            get => _type;
            set
            {
                _type = value;
                ApplyBackground();
            }
        }

        public string Text
        {
            get => _text != null ? _text.text : null;
            set
            {
                if (_text != null)
                {
                    _text.text = value;
                }
            }
        }

        public Color BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                _backgroundColor = value;
                ApplyBackground();
            }
        }

        public Color ForegroundColor
        {
            get => _text != null ? _text.color : Color.white;
            set
            {
                if (_text != null)
                {
                    _text.color = value;
                }
            }
        }

        private void Awake()
        {
            // Parts left unassigned in the prefab are looked up among the children.
            if (_text == null)
            {
                _text = GetComponentInChildren<Text>();
            }
            if (_background == null)
            {
                _background = GetComponentInChildren<RoundRectGraphic>();
            }
        }

        private void ApplyBackground()
        {
            if (_background == null)
            {
                return;
            }

            Rect rect = _background.rectTransform.rect;
            float shorterSide = Mathf.Min(rect.width, rect.height);
            _background.color = _backgroundColor;
            _background.Radius = _type == LabelType.Circle ? shorterSide / 2f
                : _type == LabelType.RoundedRect ? shorterSide * RoundedRectRadius
                : 0f;
        }
    }
}
