/*
 * Holds the app's branding and feature switches as one scene-wide instance set in the inspector,
 * and exposes them as read-only properties. Other code reads it through Instance: MainController
 * checks UsesHome to choose the first view, and AboutViewController takes the about image, logo,
 * fonts, company name, website URL and ButtonColors from it. Only ButtonColors is computed; it is
 * rebuilt on each read from the company color, so button tints follow whatever company color is
 * set.
 */
using QuanoNix.Util;
using Zenlator.WhiteLabel.CustomProperties;
using UnityEngine;
using UnityEngine.UI;

namespace Zenlator.WhiteLabel
{
    public class GlobalConfig : SingletonBehaviour<GlobalConfig>
    {
        #region Company configuration

        [Header("Corporate identity")]
        [SerializeField]
        private string _companyName;
        [SerializeField]
        private Texture2D _companyLogo;
        [SerializeField]
        private Font _titleFont;
        [SerializeField]
        private Font _textFont;
        [SerializeField]
        private Font _buttonFont;
        [SerializeField]
        private Color _companyColor = new Color32(255, 193, 0, 255);
        [SerializeField]
        private Color _secondaryColor = Color.black;
        [SerializeField]
        private Color _crosshairColor = Color.white;

        /// <summary>
        /// These factors are locked in the inspector and only scale the company color per button
        /// state. Pressed is 200/255 ≈ 0.78 per channel, so the default company color (1, 0.76, 0,
        /// 1) becomes about (0.78, 0.59, 0, 1). Disabled also has alpha 128/255 ≈ 0.5, which makes
        /// disabled buttons half transparent.
        /// </summary>
        [Header("Button color multipliers")]
        [SerializeField, ReadOnly]
        private Color _normalColorFactor = new Color32(255, 255, 255, 255);
        [SerializeField, ReadOnly]
        private Color _highlightedColorFactor = new Color32(245, 245, 245, 255);
        [SerializeField, ReadOnly]
        private Color _pressedColorFactor = new Color32(200, 200, 200, 255);
        [SerializeField, ReadOnly]
        private Color _selectedColorFactor = new Color32(245, 245, 245, 255);
        [SerializeField, ReadOnly]
        private Color _disabledColorFactor = new Color32(200, 200, 200, 128);

        public string CompanyName => _companyName;

        public Texture2D CompanyLogo => _companyLogo;

        public Font TitleFont => _titleFont;

        public Font TextFont => _textFont;

        public Font ButtonFont => _buttonFont;

        public Color CompanyColor => _companyColor;

        public Color SecondaryColor => _secondaryColor;

        public Color CrosshairColor => _crosshairColor;

        /// <summary>
        /// Unity multiplies two Colors channel by channel, and each read returns a new struct. A
        /// colorMultiplier of 1 keeps the products as they are, and state changes fade over 0.1
        /// seconds.
        /// </summary>
        public ColorBlock ButtonColors => new ColorBlock()
        {
	        normalColor = _companyColor * _normalColorFactor,
	        highlightedColor = _companyColor * _highlightedColorFactor,
	        pressedColor = _companyColor * _pressedColorFactor,
	        selectedColor = _companyColor * _selectedColorFactor,
	        disabledColor = _companyColor * _disabledColorFactor,
	        colorMultiplier = 1,
	        fadeDuration = 0.1f
	    };
        
        
        #endregion
        
        #region Screens configuration
        
        [Header("Available screens")]
        [SerializeField]
        private bool _usesHome = true;
        [SerializeField]
        private bool _usesAbout = true;
        [SerializeField]
        private bool _usesWatermark = true;
        [SerializeField]
        private bool _usesTakeScreenshot = true;
        [SerializeField]
        private bool _usesTransform = true;
        /// <summary>
        /// Locked in the inspector and true by default, so it stays on unless the serialized value
        /// is changed some other way.
        /// </summary>
        [SerializeField, ReadOnly]
        private bool _usesVisor = true;
        [SerializeField]
        private bool _usesRoutes;

	    public bool UsesHome => _usesHome;

	    public bool UsesAbout => _usesAbout;

	    public bool UsesWatermark => _usesWatermark;

	    public bool UsesTakeScreenshot => _usesTakeScreenshot;

	    public bool UsesTransform => _usesTransform;

	    public bool UsesVisor => _usesVisor;

	    public bool UsesRoutes => _usesRoutes;


	    #endregion
	    
        #region Screen specific configurations
        
        [Header("Home screen config")]
	    [SerializeField]
	    private Texture2D _bgScreen;
	    [SerializeField]
	    private string _bgUrl;
	    
	    [Header("About screen config")]
	    [SerializeField]
	    private Texture2D _aboutImage;
	    [SerializeField]
	    private string _webSiteUrl;
	    
	    /// <summary>
	    /// The Range attribute shows a slider in the inspector that keeps the opacity between 0 and
	    /// 1.
	    /// </summary>
	    [Header("Watermark screen config")]
	    [SerializeField]
	    [Range(0, 1)]
	    private float _logoBackgroundOpacity = 1f;
	    #endregion

	    public Texture2D BackgroundImage => _bgScreen;

	    public string BackgroundUrl => _bgUrl;

	    public Texture2D AboutImage => _aboutImage;

	    public string WebSiteUrl => _webSiteUrl;

	    public float LogoBackgroundOpacity => _logoBackgroundOpacity;
    }
}
