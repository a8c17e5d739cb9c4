/*
 * Builds the scene list for one project. Init sets both titles, keeps the project id and the
 * filtered, name-sorted targets. On first foreground entry the view applies the configured logo
 * and background, wires the back button, and fills the scroll content with one card per target.
 * Each card passes the current back setting on to the view it opens. Like the projects list, the
 * view pops itself when shown again with back allowed, and Update fades the top panel and header
 * as the list scrolls.
 */
using System.Linq;
using QuanoNix.Model;
using QuanoNix.Service;
using QuanoNix.Util;
using Zenlator.SDK.UI;
using Zenlator.SDK.Util.ToastPlugin;
using Zenlator.WhiteLabel;
using ZenlatorSDK.Rest;
using SceneTrackingPlayer.UI.Components;
using Ixlatia.Model;
using UnityEngine;
using UnityEngine.UI;

namespace SceneTrackingPlayer.UI.ViewControllers
{
    /// <summary>
    /// Lists a project's space targets by name. Picking one opens the visor view for that target.
    /// </summary>
    public class ScenesViewController : UIViewController
    {
        private const int FADE_START_PIXELS = 170;
        private const int FADE_LENGTH_PIXELS = 100;    
        
        private const int HEADER_FADE_START_PIXELS = 170;
        private const int HEADER_FADE_LENGTH_PIXELS = 100;

        [SerializeField] private GameObject _sceneCardPrefab;
        [SerializeField] private GameObject _linePrefab;
        [SerializeField] private Button _backButton;
        [SerializeField] private CanvasGroup _topPanel;
        [SerializeField] private CanvasGroup _header;
        [SerializeField] private Transform _content;
        [SerializeField] private ScrollRect _scrollView;
        [SerializeField] private Text _bigTitleText;
        [SerializeField] private Text _smallTitleText;
        [SerializeField] private Image _logo;
        [SerializeField] private Image _background;

        private string _projectOid;

        /// <summary>
        /// This flag controls whether the back button shows, whether OnBack is honoured, and
        /// whether the view pops itself when shown again.
        /// </summary>
        private bool _allowBack;

        private Target[] _targets;

        public void Init(Project project, Target[] targets, bool allowBack)
        {
            _bigTitleText.text = project.Name;
            _smallTitleText.text = project.Name;

            _projectOid = project.Oid;

            _allowBack = allowBack;

            // Only space targets are treated as scenes. All other target types are dropped.
            _targets = targets.Where(t => t.Type == TargetType.Space).OrderBy(t => t.Name).ToArray();
        }

        public override void OnEntersForeground(bool newView)
        {
            base.OnEntersForeground(newView);
            
            Screen.orientation = ScreenOrientation.Portrait;

            // Without back, returning to this view leaves it in place. The list is not rebuilt,
            // because Refresh runs only when newView is true.
            if (!newView && _allowBack)
            {
                NavigationController.PopViewController();
                return;
            }

            if (newView)
            {
                var logo = GlobalConfig.Instance.CompanyLogo;
                _logo.sprite = Sprite.Create(logo, new Rect(0, 0, logo.width, logo.height), Vector2.zero);
                
                var bg = GlobalConfig.Instance.AboutImage;
                _background.sprite = Sprite.Create(bg, new Rect(0, 0, bg.width, bg.height), Vector2.zero);
                
                _backButton.onClick.AddListener(() => NavigationController.PopViewController());
                _backButton.gameObject.SetActive(_allowBack);
                
                Refresh();
            }
        }

        public override void OnBack()
        {
            // Without back allowed, the back action is ignored entirely and base.OnBack never
            // runs.
            if (_allowBack)
            {
                base.OnBack();
            }
        }

        public void Update()
        {
            // Uses the same thresholds as the projects list: alpha rises from 0 at y = 170 to 1 at
            // y = 270. For example, it is 0.3 at y = 200.
            _topPanel.alpha = Mathf.Clamp(_scrollView.content.localPosition.y - FADE_START_PIXELS, 0, FADE_LENGTH_PIXELS) / FADE_LENGTH_PIXELS;
            _header.alpha = Mathf.Clamp(HEADER_FADE_START_PIXELS - _scrollView.content.localPosition.y, 0, HEADER_FADE_LENGTH_PIXELS) / HEADER_FADE_LENGTH_PIXELS;
        }

        private void Refresh()
        {
            // Child 0 is kept. Every later child, both cards and divider lines, is destroyed
            // before the list is rebuilt.
            for (var i = 1; i < _content.childCount; ++i)
            {
                Destroy(_content.GetChild(i).gameObject);
            }

            for (var i = 0; i < _targets.Length; ++i)
            {
                var t = _targets[i];

                var scene = Instantiate(_sceneCardPrefab, _content, false).GetComponent<ProjectCard>();

                scene.SetTitle(t.Name);
                // The handler reads _allowBack when the card is tapped, not when it is built.
                scene.OnClick = () => {
                    var view = ZenlatorUIManager.Instance.CreateView((int) ViewType.SpacesVisor);
                    view.GetComponent<SpacesVisorViewController>().Init(t.Oid, _allowBack);
                    NavigationController.PushView(view);
                };

                if (i + 1 < _targets.Length)
                {
                    Instantiate(_linePrefab, _content, false);
                }
            }

            // An empty filtered list builds no cards and only shows a toast. The view stays in
            // place.
            if (_targets.Length == 0)
            {
                ToastHelper.ShowToast("No hay escenas disponibles.");
            }
        }
    }
}
