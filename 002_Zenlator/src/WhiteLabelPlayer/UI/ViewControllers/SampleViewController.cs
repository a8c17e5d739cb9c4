/*
 * Sample screen. Its button is wired on first foreground entry and pushes a newly created
 * scene-tracking view onto the navigation stack.
 */
using System.Security.Authentication;
using Zenlator.SDK.UI;
using UnityEngine;
using UnityEngine.UI;

namespace WhiteLabelPlayer.UI.ViewControllers
{
    public class SampleViewController : UIViewController
    {
        [SerializeField] private GameObject _prefab;
        [SerializeField] private Button _button;

        public override void OnEntersForeground(bool newView)
        {
            base.OnEntersForeground(newView);

            if (newView)
            {
                // Registering only for a new view keeps repeat entries from adding duplicate
                // handlers.
                _button.onClick.AddListener(OnClick);
            }
        }

        private void OnClick()
        {
            var newView = ZenlatorUIManager.Instance.CreateView((int) ViewType.SceneTracking);
            NavigationController.PushView(newView);
        }
    }
}
