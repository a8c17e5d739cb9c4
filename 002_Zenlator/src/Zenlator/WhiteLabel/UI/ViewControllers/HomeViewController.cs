/*
 * Runs the portrait home screen. On first showing it fills the background either from a configured
 * image or from a texture downloaded by URL, and fits the company logo into a 122 by 70 box. It
 * also wires the contextual menu button and the main view button; listeners are added only then,
 * so returning here doesn't add them again. The view button fetches projects and routes to mode
 * selection, project selection or a toast depending on how many come back. The contextual menu
 * reports its choice through OnOptionSelected, which opens the About view.
 */
using System;
using System.Collections;
using Zenlator.SDK.I18N;
using Zenlator.SDK.UI;
using Zenlator.SDK.Util;
using Zenlator.SDK.Util.ToastPlugin;
using QuanoNix.Model;
using ZenlatorSDK.Rest;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using DG.Tweening;
using Zenlator.SDK;
using SceneTrackingPlayer.UI.ViewControllers;
using Zenlator.WhiteLabel.UI.Components;

namespace Zenlator.WhiteLabel.UI.ViewControllers
{
    public class HomeViewController : UIViewController
    {
        #region Private Constants
        
        /// <summary>
        /// Bounds of the logo box; their ratio, about 1.74, decides whether a logo is limited by
        /// height or by width.
        /// </summary>
        private const float MaxLogoWidth = 122f;
        private const float MaxLogoHeight = 70f;

        #endregion
        
        #region Private Constants
        
        private const int AboutOption = 1;
        private readonly Vector2 ContextualMenuPosition = new Vector2(-37, -84);
        #endregion
        
        #region Serialized Fields
        
        [SerializeField] private Image _bgImage;
        
        [SerializeField] private Image _logo;
        
        [SerializeField] private Button _contextualButton;

        [SerializeField] private GameObject _upperBarPadding;
        
        [SerializeField] private Button _viewButton;


        #endregion

        #region Static Properties

        /// <summary>
        /// Built anew on each read, so the localized label is fetched at the moment the menu opens;
        /// the tag is what OnOptionSelected switches on.
        /// </summary>
        private static OptionButton.Option[] ContextualOptions => new[]
            {
                new OptionButton.Option
                {
                    Text = ZenlatorI18N.Instance.Get("ABOUT_OPTION"),
                    Tag = AboutOption
                }
            };

        #endregion
        
        #region Navigation Methods

        public override void OnEntersForeground(bool newView)
        {
            base.OnEntersForeground(newView);

            // Forced on every return to the foreground, not only the first.
            Screen.orientation = ScreenOrientation.Portrait;
            
            
            if (newView) 
            {
                var companyLogo = GlobalConfig.Instance.CompanyLogo;
                
                // Check if background is static or downloaded
                if (String.IsNullOrWhiteSpace(GlobalConfig.Instance.BackgroundUrl))
                {
                    StaticBackgroundInit();
                }
                else
                {
                    DynamicBackgroundInit();
                }

                if (companyLogo && _logo)
                {
                    
                    // The sprite spans the whole texture with its pivot at the lower left corner.
                    _logo.sprite = Sprite.Create(companyLogo, new Rect(0,0,companyLogo.width,companyLogo.height),
                        Vector2.zero);
                    
                    var logoLayoutElement = _logo.GetComponent<LayoutElement>();
                    var logoRatio = (float)companyLogo.width / companyLogo.height;
                    
                    // A logo narrower than the box keeps the full 70 height: a 100 by 100 logo has
                    // ratio 1 and gets 70 by 70.
                    if (logoRatio < MaxLogoWidth / MaxLogoHeight)
                    {
                        logoLayoutElement.minHeight = MaxLogoHeight;
                        logoLayoutElement.preferredHeight = MaxLogoHeight;
                        logoLayoutElement.flexibleHeight = 0;
                        logoLayoutElement.minWidth = MaxLogoHeight * logoRatio;
                        logoLayoutElement.preferredWidth = MaxLogoHeight * logoRatio;
                        logoLayoutElement.flexibleWidth = 0;
                    }
                    else
                    {
                        // A wider logo keeps the full 122 width: a 300 by 100 logo has ratio 3 and
                        // gets 122 by about 40.7. Flexible sizes are zero in both branches so
                        // layout can't stretch it.
                        logoLayoutElement.minWidth = MaxLogoWidth;
                        logoLayoutElement.preferredWidth = MaxLogoWidth;
                        logoLayoutElement.flexibleWidth = 0;
                        logoLayoutElement.minHeight = MaxLogoWidth / logoRatio;
                        logoLayoutElement.preferredHeight = MaxLogoWidth / logoRatio;
                        logoLayoutElement.flexibleHeight = 0;
                    }
                }
                
                if (GlobalConfig.Instance.UsesAbout)
                {
                    var colors = _contextualButton.colors;
                    colors.pressedColor = GlobalConfig.Instance.CompanyColor;
                    _contextualButton.colors = colors;
                    
                    // The menu view is pushed before Init runs, then handed the options, the
                    // callback for the chosen one, and its position.
                    _contextualButton.onClick.AddListener(() =>
                    {
                        var contextualMenu = ZenlatorUIManager.Instance.CreateView((int)ViewId.Contextual_Menu);
                        NavigationController.PushView(contextualMenu);
                        contextualMenu.GetComponent<ContextualViewController>()
                                    .Init(ContextualOptions, OnOptionSelected, ContextualMenuPosition);
                    });
                }
                else
                {
                    // Without About there is nothing to open, so the button and its padding are
                    // hidden.
                    _contextualButton.gameObject.SetActive(false);
                    _upperBarPadding.SetActive(false);
                }

                _viewButton.onClick.AddListener(LoadProject);

            }
        }

        /// <summary>
        /// Async void, so it runs on from the click handler and nothing awaits it; the contextual
        /// button is turned off across the two service awaits.
        /// </summary>
        private async void LoadProject()
        {
            _contextualButton.interactable = false;
            var projects = await AsyncZenlatorSmartRestService.Instance.GetProjects();
            // One project skips project selection: its targets are fetched and mode selection
            // opens with back allowed. Several projects go to the project list, and none gives a
            // toast.
            if (projects.Length == 1)
            {
                var targets = await AsyncZenlatorSmartRestService.Instance.GetTargets(projects[0].Oid);
                var modeSelector = ZenlatorUIManager.Instance.CreateView((int)ViewId.ModeSelection);
                modeSelector.GetComponent<ModeSelectionController>()
                            .Init(projects[0], targets, true);
                ZenlatorUIManager.Instance.DefaultNavigationController.PushView(modeSelector);
            }
            else if (projects.Length > 1)
            {
                var projectSelector = ZenlatorUIManager.Instance.CreateView((int)ViewId.Project_Selection);
                projectSelector.GetComponent<ProjectsViewController>()
                               .Init(projects, true);
                ZenlatorUIManager.Instance.DefaultNavigationController.PushView(projectSelector);
            }
            else
            {
                ToastHelper.ShowToast("Project is empty", false);
            }
            _contextualButton.interactable = true;
        }

        /// <summary>
        /// Empty override, so a back request on the home screen is dropped instead of reaching the
        /// base handler.
        /// </summary>
        public override void OnBack()
        {
            
        }
        
        #endregion

        #region Private Methods

        private void OnOptionSelected(OptionButton.Option option)
        {
            // Only the About tag is handled; any other tag does nothing.
            switch (option.Tag)
            {
                case AboutOption:
                {
                    NavigationController.PushView(ZenlatorUIManager.Instance.CreateView((int)ViewId.About));
                    break;
                }
            }
        }

        private void StaticBackgroundInit()
        {
            var bgImage = GlobalConfig.Instance.BackgroundImage;
            
            if (bgImage && _bgImage)
            {
                var ratio = (float)bgImage.width / bgImage.height;
                _bgImage.sprite = Sprite.Create(bgImage, new Rect(0,0,bgImage.width,bgImage.height), Vector2.zero);                
                var bgFitter = _bgImage.GetComponent<AspectRatioFitter>();
                // EnvelopeParent with the texture's own ratio makes the image cover the whole
                // parent, cropping the overflow instead of distorting.
                bgFitter.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
                bgFitter.aspectRatio = ratio;
            }
        }
        
        private void DynamicBackgroundInit()
        {
            var config = GlobalConfig.Instance;
            
            // Black until the download ends. On success the sprite is set and the color fades to
            // white over 3 s, revealing the image; on failure the error is only logged and the
            // image stays black.
            _bgImage.color = Color.black;
                    
            StartCoroutine(
                UpdateBackgroundTexture(config.BackgroundUrl, (tex, errorMsg) =>
                {
                    if (tex != null)
                    {
                        var ratio = (float)tex.width / tex.height;
                        _bgImage.sprite = Sprite.Create(tex, new Rect(0,0,tex.width,tex.height), Vector2.zero);                
                        var bgFitter = _bgImage.GetComponent<AspectRatioFitter>();
                        bgFitter.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
                        bgFitter.aspectRatio = ratio;
                        _bgImage.DOColor(Color.white, 3f);
                    }
                    else
                    {
                        Debug.Log(errorMsg);
                    }
                })
            );
        }

        /// <summary>
        /// Coroutine that downloads a texture and calls onDownloaded once, either with the texture
        /// and null or with null and the request's error text; the using block disposes the request
        /// after the callback returns.
        /// </summary>
        IEnumerator UpdateBackgroundTexture(string url, Action<Texture2D, string> onDownloaded)
        {
            using (var www = UnityWebRequestTexture.GetTexture(url))
            {
                yield return www.SendWebRequest();
                if (www.isNetworkError || www.isHttpError)
                {
                    onDownloaded(null, www.error);
                }
                else
                {
                    onDownloaded(((DownloadHandlerTexture)www.downloadHandler).texture, null);
                }
            }
        }
        
        #endregion
    }
}
