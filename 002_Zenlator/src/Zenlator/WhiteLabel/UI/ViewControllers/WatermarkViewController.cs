using UnityEngine;
using UnityEngine.UI;
using Zenlator.SDK.UI;

namespace Zenlator.WhiteLabel.UI.ViewControllers
{
    /// <summary>
    /// The company logo over the camera view, on a background of the configured opacity. Shown
    /// to hide the visor's controls, and over a screenshot while it is taken.
    /// </summary>
    public class WatermarkViewController : UIViewController
    {
        [SerializeField] private Image _logo;
        [SerializeField] private Image _logoBackground;
        [SerializeField] private Button _closeButton;

        private bool _locked;

        /// <param name="hideClose">Hides the close button (nothing to tap on a screenshot).</param>
        /// <param name="locked">Back does nothing: the view closes itself.</param>
        public void Init(bool hideClose, bool locked)
        {
            _locked = locked;
            _closeButton.gameObject.SetActive(!hideClose);
        }

        public override void OnEntersForeground(bool newView)
        {
            base.OnEntersForeground(newView);
            if (newView)
            {
                var config = GlobalConfig.Instance;
                var logo = config.CompanyLogo;
                if (logo)
                {
                    _logo.sprite = Sprite.Create(logo, new Rect(0, 0, logo.width, logo.height), Vector2.zero);
                }
                var background = config.CompanyColor;
                background.a = config.LogoBackgroundOpacity;
                _logoBackground.color = background;
                _closeButton.onClick.AddListener(OnBack);
            }
        }

        public override void OnBack()
        {
            if (!_locked)
            {
                base.OnBack();
            }
        }
    }
}
