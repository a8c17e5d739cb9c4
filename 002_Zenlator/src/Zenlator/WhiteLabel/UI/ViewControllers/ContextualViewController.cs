/*
 * Builds a pop-up option menu. Init stores the caller's callback, places the menu, and fills it
 * with one OptionButton per option. Choosing an option pops this view and then runs the callback,
 * and a tap on the root view goes back. The menu grows in on its first showing.
 */
using System;
using Zenlator.SDK.UI;
using Zenlator.WhiteLabel.UI.Components;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Zenlator.WhiteLabel.UI.ViewControllers
{
    public class ContextualViewController : UIViewController
    {
        [SerializeField] private GameObject _buttonPrefab;

        [SerializeField] private GameObject _separatorPrefab;

        [SerializeField] private RectTransform _menuParent;

        [SerializeField] private Transform _optionsParent;

        private Action<OptionButton.Option> _optionCallback;
        
        public void Init(OptionButton.Option[] menuOptions, Action<OptionButton.Option> callback, Vector2 menuPosition)
        {
            _optionCallback = callback;
            _menuParent.anchoredPosition = menuPosition;
            
            // Buttons and separators left over from an earlier Init are destroyed, so options
            // don't pile up.
            foreach (Transform child in _optionsParent.transform)
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }

            for (var i = 0; i < menuOptions.Length; i++)
            {
                // Separators go only between buttons, so three options give three buttons and two
                // separators.
                if (i > 0)
                {
                    var separator = Instantiate(_separatorPrefab);
                    separator.transform.SetParent(_optionsParent.transform);
                    // SetParent keeps world scale by default, so the local scale is reset to one
                    // after parenting.
                    separator.transform.localScale = Vector3.one;
                }
                
                var optionButton = Instantiate(_buttonPrefab);
                optionButton.transform.SetParent(_optionsParent.transform);
                optionButton.transform.localScale = Vector3.one;

                var button = optionButton.GetComponent<OptionButton>();
                button.Callback = OnOptionSelected;
                button.MenuOption = menuOptions[i];
            }

            var rootButton = View.GetComponent<Button>();
            rootButton.onClick.AddListener(OnBack);
        }

        #region Navigation Methods
        
        public override void OnEntersForeground(bool newView)
        {
            base.OnEntersForeground(newView);
            
            if (newView) 
            {
                // From() makes the menu start squashed to 5% height and spring back to its set
                // scale in 0.35 s.
                _menuParent.transform.DOScaleY(0.05f, 0.35f).SetEase(Ease.OutElastic).From();
            }
        }

        #endregion

        #region Private Methods

        private void OnOptionSelected(OptionButton.Option option)
        {
            // The menu is popped before the callback runs, so any view the callback pushes lands
            // above the caller and not above this menu.
            NavigationController.PopViewController();
            _optionCallback?.Invoke(option);
        }

        #endregion
    }
}
