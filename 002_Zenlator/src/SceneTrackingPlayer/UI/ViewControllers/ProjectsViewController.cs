/*
 * Lists the user's projects as a scrolling column of cards, newest update first, or goes straight
 * to a project's scenes when there is only one. Init must run before the view enters the
 * foreground, because OnEntersForeground reads the sorted array. On first entry the view applies
 * the configured logo and background. It then either fetches the single project's targets and
 * pushes the scenes view, or builds the list. Tapping a card fetches that project's targets and
 * pushes the mode selection view. Update fades the top panel and the header as the list scrolls.
 */
using System;
using System.Linq;
using QuanoNix.Model;
using QuanoNix.Service;
using QuanoNix.Util;
using Zenlator.SDK.UI;
using Zenlator.SDK.Util.ToastPlugin;
using Zenlator.WhiteLabel;
using Zenlator.WhiteLabel.UI.ViewControllers;
using ZenlatorSDK.Rest;
using SceneTrackingPlayer.UI.Components;
using UnityEngine;
using UnityEngine.UI;

namespace SceneTrackingPlayer.UI.ViewControllers
{
    public class ProjectsViewController : UIViewController
    {
        private const string PublishedTemplateName = "ProjectPublished";
        private const string PublishedTemplateFieldName = "Project is visible";
        
        private const int FADE_START_PIXELS = 170;       
        private const int FADE_LENGTH_PIXELS = 100;    
        
        private const int HEADER_FADE_START_PIXELS = 170;
        private const int HEADER_FADE_LENGTH_PIXELS = 100;
        
        [SerializeField] private GameObject _projectCardPrefab;
        [SerializeField] private GameObject _linePrefab;
        [SerializeField] private Button _backButton;
        [SerializeField] private CanvasGroup _topPanel;
        [SerializeField] private CanvasGroup _header;
        [SerializeField] private Transform _content;
        [SerializeField] private ScrollRect _scrollView;
        [SerializeField] private Image _logo;
        [SerializeField] private Image _background;

        private Project[] _projects;
        private bool _allowsBack;

        public void Init(Project[] projects, bool allowsBack)
        {
            // Sorts by parsing Updated as a date-time offset, latest first. A null or unparseable
            // value throws here.
            _projects = projects.OrderByDescending(p => DateTimeOffset.Parse(p.Updated)).ToArray();
            _allowsBack = allowsBack;
        }

        public override void OnBack()
        {
            if (_allowsBack)
            {
                base.OnBack();
            }
        }

        public override void OnEntersForeground(bool newView)
        {
            base.OnEntersForeground(newView);
            
            Screen.orientation = ScreenOrientation.Portrait;
            
            // When an existing view comes back to the front and back is allowed, it pops itself.
            // Without back it stays where it is and is not rebuilt.
            if (!newView && _allowsBack)
            {
                NavigationController.PopViewController();
                return;
            }

            if (newView)
            {
                // The listener is added only for a new view, so later foreground entries do not
                // stack duplicate handlers.
                _backButton.onClick.AddListener(() => NavigationController.PopViewController());
                _backButton.gameObject.SetActive(_allowsBack);

                var logo = GlobalConfig.Instance.CompanyLogo;
                _logo.sprite = Sprite.Create(logo, new Rect(0, 0, logo.width, logo.height), Vector2.zero);
                
                var bg = GlobalConfig.Instance.AboutImage;
                _background.sprite = Sprite.Create(bg, new Rect(0, 0, bg.width, bg.height), Vector2.zero);
                
                if (_projects.Length == 1)
                {
                    var project = _projects.First();

                    ZenlatorSmartRestService.Instance.GetTargets(project.Oid, (targets, error) =>
                    {
                        // Without its targets the project is listed instead, as with more projects.
                        if (error != null)
                        {
                            ToastHelper.ShowToast(string.Join("\n", error.Messages), true);
                            RefreshList();
                            return;
                        }

                        var view = ZenlatorUIManager.Instance.CreateView((int)ViewType.Spaces);
                        view.GetComponent<ScenesViewController>().Init(project, targets, true);
                        NavigationController.PushView(view);
                    });
                }
                else
                {
                    RefreshList();
                }
            }
        }

        public void Update()
        {
            // Worked example: with the content at y = 220, (220 - 170) clamped to 0..100 is 50, so
            // alpha is 0.5. Alpha is 0 up to y = 170 and 1 from y = 270.
            _topPanel.alpha = Mathf.Clamp(_scrollView.content.localPosition.y - FADE_START_PIXELS, 0, FADE_LENGTH_PIXELS) / FADE_LENGTH_PIXELS;
            // The header fades the opposite way. At y = 120, 170 - 120 = 50 gives 0.5. Alpha is 1
            // at y = 70 or below and 0 from y = 170, which is exactly where the top panel starts
            // to appear.
            _header.alpha = Mathf.Clamp(HEADER_FADE_START_PIXELS - _scrollView.content.localPosition.y, 0, HEADER_FADE_LENGTH_PIXELS) / HEADER_FADE_LENGTH_PIXELS;
        }

        private void RefreshList()
        {
            // Starts at index 1, so the first child of the content is kept. Destroy takes effect
            // at the end of the frame, so childCount does not shrink during this loop.
            for (var i = 1; i < _content.childCount; ++i)
            {
                Destroy(_content.GetChild(i).gameObject);
            }

            for (var i = 0; i < _projects.Length; ++i)
            {
                var p = _projects[i];

                var card = Instantiate(_projectCardPrefab, _content, false).GetComponent<ProjectCard>();

                card.SetTitle(p.Name);
                // Each card captures its own p, because p is declared inside the loop body.
                card.OnClick = async () =>
                {
                    var targets = await AsyncZenlatorSmartRestService.Instance.GetTargets(p.Oid);

                    var view = ZenlatorUIManager.Instance.CreateView((int) ViewType.ModeSelection);
                    view.GetComponent<ModeSelectionController>().Init(p, targets, true);
                    NavigationController.PushView(view);
                };

                // Divider lines go only between cards, so n projects produce n - 1 lines.
                if (i + 1 < _projects.Length)
                {
                    Instantiate(_linePrefab, _content, false);
                }
            }
        }
    }
}
