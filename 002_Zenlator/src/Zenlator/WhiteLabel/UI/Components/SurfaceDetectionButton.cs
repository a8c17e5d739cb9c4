using System;
using QuanoNix.Util;
using UnityEngine;
using UnityEngine.UI;
using Zenlator.MobileSDK;

namespace Zenlator.WhiteLabel.UI.Components
{
    /// <summary>
    /// The visor's place button. In Elements mode a tap places content, while placing is enabled
    /// (a surface is found). In Crosshair mode the content is placed and a tap, when cancellable,
    /// removes it and goes back to Elements mode.
    /// </summary>
    public class SurfaceDetectionButton : MonoBehaviour
    {
        public enum ButtonMode
        {
            Elements,
            Crosshair
        }

        [SerializeField] private GameObject _placeIcon;
        [SerializeField] private GameObject _cancelIcon;

        private Action _onPlace;
        private ButtonMode _mode;
        private bool _placingEnabled;
        private bool _cancellable;

        /// <summary>Told of every mode change.</summary>
        public EventSubscriptor<ButtonMode> ModeSubscriptor { get; set; } = new EventSubscriptor<ButtonMode>();

        public ButtonMode Mode
        {
            get => _mode;
            set
            {
                _mode = value;
                Refresh();
                ModeSubscriptor.Invoke(value);
            }
        }

        public bool PlacingEnabled
        {
            get => _placingEnabled;
            set
            {
                _placingEnabled = value;
                Refresh();
            }
        }

        public bool Cancellable
        {
            set
            {
                _cancellable = value;
                Refresh();
            }
        }

        public void Init(Action onPlace)
        {
            _onPlace = onPlace;
            GetComponent<Button>().onClick.AddListener(OnClick);
            Refresh();
        }

        private void OnClick()
        {
            if (_mode == ButtonMode.Elements)
            {
                if (_placingEnabled)
                {
                    _onPlace?.Invoke();
                }
            }
            else if (_cancellable)
            {
                ZenlatorDynamicLoader.Instance.Clear();
                Mode = ButtonMode.Elements;
            }
        }

        private void Refresh()
        {
            GetComponent<Button>().interactable = _mode == ButtonMode.Elements ? _placingEnabled : _cancellable;
            _placeIcon.SetActive(_mode == ButtonMode.Elements);
            _cancelIcon.SetActive(_mode == ButtonMode.Crosshair);
        }
    }
}
