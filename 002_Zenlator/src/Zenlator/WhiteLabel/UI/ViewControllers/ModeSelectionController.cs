/*
 * Lets the user pick how to open a project by target type. Init must run before the view shows: it
 * keeps the project, its targets and the distinct types among them. On first showing, no types
 * gives a toast and a pop, one type opens the matching view at once, and several types show a
 * button for each type present. Space opens the scene list and every other type opens the visor,
 * both with the same project and targets.
 */
using System;
using QuanoNix.Model;
using QuanoNix.Util;
using Zenlator.SDK.UI;
using Zenlator.SDK.Util.ToastPlugin;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using SceneTrackingPlayer.UI.ViewControllers;

namespace Zenlator.WhiteLabel.UI.ViewControllers
{
    public class ModeSelectionController : UIViewController
    {
        #region Serialized Fields
        
        [SerializeField] private Button _closeButton;

        [SerializeField] private Button _surfaceButton;

        [SerializeField] private Button _markerButton;

        [SerializeField] private Button _spaceButton;

        [SerializeField] private Button _qrButton;

        #endregion

        #region Private Attributes

        /// <summary>
        /// Distinct target types, in the order they first appear among the targets.
        /// </summary>
        private TargetType[] _modes;
        private Project _project;
        private Target[] _targets;
        private bool _allowsBack;

        #endregion
        
        #region Public Methods

        public void Init(Project project, Target[] targets, bool allowsBack)
        {
            _project = project;
            _targets = targets;
            _modes = targets.Select(t => t.Type).Distinct().ToArray();
            _allowsBack = allowsBack;
        }
        
        public override void OnBack()
        {
            // When back is not allowed, back requests are ignored and the view stays.
            if (_allowsBack)
            {
                base.OnBack();
            }
        }
        
        #endregion

        #region Navigation Methods
        
        public override void OnEntersForeground(bool newView)
        {
            base.OnEntersForeground(newView);
            
            // Coming back to this view after a pushed view closes pops it too when back is
            // allowed, so the user returns past this screen instead of stopping here.
            if (!newView && _allowsBack)
            {
                NavigationController.PopViewController();
            }
            
            if (newView) 
            {
                switch (_modes.Length)
                {
                    case 0:
                        ToastHelper.ShowToast("The project is empty", false);
                        NavigationController.PopViewController();
                        break;
                    case 1:
                        // A single type passes the view's own back setting, while button choices
                        // use the default of true.
                        SelectMode(_modes[0], _allowsBack);
                        break;
                    default:
                        _closeButton.onClick.AddListener(OnBack);
                        // Close shows only when back is allowed; each mode button shows only when
                        // its type is among the targets.
                        _closeButton.gameObject.SetActive(_allowsBack);
                        _surfaceButton.onClick.AddListener(() => SelectMode(TargetType.Surface));
                        _surfaceButton.gameObject.SetActive(_modes.Contains(TargetType.Surface));
                        _markerButton.onClick.AddListener(() => SelectMode(TargetType.Marker));
                        _markerButton.gameObject.SetActive(_modes.Contains(TargetType.Marker));
                        _spaceButton.onClick.AddListener(() => SelectMode(TargetType.Space));
                        _spaceButton.gameObject.SetActive(_modes.Contains(TargetType.Space));
                        _qrButton.onClick.AddListener(() => SelectMode(TargetType.QR));
                        _qrButton.gameObject.SetActive(_modes.Contains(TargetType.QR));
                        break;
                }
                
            }
        }
        
        #endregion

        #region Private Methods

        /// <summary>
        /// Pushes on the default navigation controller rather than on this view's own controller.
        /// </summary>
        private void SelectMode(TargetType mode, bool allowsBack = true)
        {
            if (mode == TargetType.Space)
            {
                var scenesView = ZenlatorUIManager.Instance.CreateView((int)ViewId.Scene_Selection);
                scenesView.GetComponent<ScenesViewController>().Init(_project, _targets, allowsBack);
                ZenlatorUIManager.Instance.DefaultNavigationController.PushView(scenesView);
            }
            else
            {
                var visor = ZenlatorUIManager.Instance.CreateView((int)ViewId.Visor);
                visor.GetComponent<VisorViewController>().Init(_project, _targets, mode, allowsBack);                
                ZenlatorUIManager.Instance.DefaultNavigationController.PushView(visor);
            }
        }

        #endregion
    }
}
