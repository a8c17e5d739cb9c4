/*
 * Final navigation screen. Init shows the destination name, and the finish button pops this view
 * and then runs the callback. Going back runs the same callback, so both exits notify the caller.
 */
using System;
using Zenlator.SDK.UI;
using UnityEngine;
using UnityEngine.UI;

namespace SceneTrackingPlayer.UI.ViewControllers
{
    public class NavigationEndViewController : UIViewController
    {
        [SerializeField] private Text _destinationNameText;
        [SerializeField] private Button _finishButton;

        private Action _onResponse;
        
        public void Init(string destinationName, Action onResponse)
        {
            _onResponse = onResponse;
            _destinationNameText.text = destinationName;
            _finishButton.onClick.AddListener(() =>
            {
                NavigationController.PopViewController();
                onResponse?.Invoke();
            });
        }

        public override void OnBack()
        {
            base.OnBack();
            
            _onResponse?.Invoke();
        }
    }
}
