/*
 * Sets up the about screen the first time it comes to the foreground. It forces portrait, makes
 * the canvas scale by height, and fills images, fonts, company name and the website button from
 * GlobalConfig, leaving any unset value at the prefab's default. OnPopped puts the scaler setting
 * back.
 */
using Zenlator.SDK.UI;
using QuanoNix.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Zenlator.WhiteLabel.UI.ViewControllers
{
	public class AboutViewController : UIViewController 
	{
		private const float MaxLogoWidth = 100;
		private const float MaxLogoHeight = 60;

		[SerializeField]
		private Image _aboutImage;
		[SerializeField]
		private Image _gradientImage;
		[SerializeField]
		private Image _companyLogo;
		[SerializeField]
		private Button _closeButton;
		[SerializeField]
		private Button _visitWebpageButton;
		[SerializeField]
		private Text _headerTitle;
		[SerializeField]
		private Text _headerSubtitle;
		[SerializeField]
		private Text _bodyTitle;
		[SerializeField]
		private Text _bodyText;

		/// <summary>
		/// Holds the scaler's match value from before this view changed it, so OnPopped can restore
		/// it for the views underneath.
		/// </summary>
		private float _oldMatchWidthOrHeight;
		
		public override void OnEntersForeground(bool newView)
		{
			base.OnEntersForeground(newView);
			// Setup runs only on first entry. Running it again when the view comes back to the
			// front would add a second copy of each click listener.
			if (newView)
			{
				Screen.orientation = ScreenOrientation.Portrait;
				var canvasScaler = NavigationController.gameObject.GetComponent<CanvasScaler>();
				_oldMatchWidthOrHeight = canvasScaler.matchWidthOrHeight;
				// A value of 1 makes the canvas scale by screen height only.
				canvasScaler.matchWidthOrHeight = 1;

				var config = GlobalConfig.Instance;
				
				var img = config.AboutImage;
				var logo = config.CompanyLogo;

				if (img)
				{
					// A 1920x1080 image gives a ratio of about 1.78. EnvelopeParent then sizes the
					// image to cover its parent at that ratio, so any overflow is cropped.
					var ratioImg = (float)img.width / img.height;
					_aboutImage.sprite = Sprite.Create(img, new Rect(0, 0, img.width, img.height), Vector2.zero);		
					var aspectRatioFitter = _aboutImage.GetComponent<AspectRatioFitter>();
					aspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
					aspectRatioFitter.aspectRatio = ratioImg;
					
					// White header text and the gradient are used only when there is a background
					// image behind them.
					_headerTitle.color = Color.white;
					_headerSubtitle.color = Color.white;

					_gradientImage.gameObject.SetActive(true);
				}
				
				if (logo)
				{
					_companyLogo.sprite = Sprite.Create(logo, new Rect(0, 0, logo.width, logo.height), Vector2.zero);
					var layout = _companyLogo.GetComponent<LayoutElement>();
					var ratioLogo = (float) logo.width / logo.height;
					// MaxLogoWidth / MaxLogoHeight (100/60) is the shape of the logo box. Narrower logos are fitted to
					// the height: 200x200 becomes 60x60. Wider ones are fitted to the width:
					// 400x100 becomes 100x25.
					if (ratioLogo < MaxLogoWidth / MaxLogoHeight)
					{
						layout.minHeight = MaxLogoHeight;
						layout.preferredHeight = MaxLogoHeight;
						// Flexible sizes of 0 stop the layout from stretching the logo beyond the
						// computed box.
						layout.flexibleHeight = 0;
						// The width follows the ratio: a 120x90 logo has a ratio of about 1.33 and
						// gets a 80x60 box.
						layout.minWidth = MaxLogoHeight * ratioLogo;
						layout.preferredWidth = MaxLogoHeight * ratioLogo;
						layout.flexibleWidth = 0;
					}
					else
					{
						layout.minWidth = MaxLogoWidth;
						layout.preferredWidth = MaxLogoWidth;
						layout.flexibleWidth = 0;
						layout.minHeight = MaxLogoWidth / ratioLogo;
						layout.preferredHeight = MaxLogoWidth / ratioLogo;
						layout.flexibleHeight = 0;
					}
				}

				_closeButton.onClick.AddListener(OnBack);
				
				if (!string.IsNullOrEmpty(config.WebSiteUrl))
				{
					// The lambda reads WebSiteUrl at click time, not when the listener is added.
					_visitWebpageButton.onClick.AddListener(() =>
					{
						Application.OpenURL(config.WebSiteUrl);
					});
					_visitWebpageButton.colors = config.ButtonColors;
				}
				else
				{
					// The button is hidden when the URL is null or empty, so it never opens an
					// empty link.
					_visitWebpageButton.gameObject.SetActive(false);
				}
				
				// A null company name becomes an empty subtitle.
				_headerSubtitle.text = !string.IsNullOrEmpty(config.CompanyName) ? config.CompanyName : "";
			
				if (config.TitleFont)
				{
					_headerTitle.font = config.TitleFont;
					_bodyTitle.font = config.TitleFont;
				}

				if (config.TextFont)
				{
					_headerSubtitle.font = config.TextFont;
					_bodyText.font = config.TextFont;
				}

				if (config.ButtonFont)
				{
					// Only the first Text found under the button gets the font. If there is none,
					// nothing changes.
					var buttonText = _visitWebpageButton.gameObject.GetComponentInChildren<Text>();
					if (buttonText)
					{
						buttonText.font = config.ButtonFont;
					}
				}
			}
		}

		public override void OnPopped()
		{
			base.OnPopped();
			// Restores the value saved in OnEntersForeground.
			NavigationController.gameObject.GetComponent<CanvasScaler>().matchWidthOrHeight = _oldMatchWidthOrHeight;
		}

	}

}
