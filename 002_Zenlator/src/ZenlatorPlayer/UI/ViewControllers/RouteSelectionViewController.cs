/*
 * Popup for choosing a route destination from a target's route nodes. Init keeps only the
 * destination nodes, sizes the panel to fit them, and adds one striped button per node. Choosing a
 * button pops the view and reports the node through OnDestinationSelected. That callback must be
 * set beforehand, because it is invoked without a null check. A button on the view itself calls
 * OnBack.
 */
using System;
using System.Linq;
using QuanoNix.Model;
using Zenlator.SDK.UI;
using UnityEngine;
using UnityEngine.UI;

namespace ZenlatorPlayer.UI.ViewControllers
{
    public class RouteSelectionViewController : UIViewController
    {
        /// <summary>
        /// An alpha of 229 out of 255 leaves the buttons slightly see-through. The odd colour is a
        /// light grey.
        /// </summary>
        private readonly Color EvenButtonColor = new Color32(255, 255, 255, 229);
        private readonly Color OddButtonColor = new Color32(242, 242, 242, 229);
        
        private const float WindowRows = 3f;
        
        [SerializeField] private GameObject _panel;
        [SerializeField] private GameObject _list;
        [SerializeField] private GameObject _header;
        [SerializeField] private GameObject _buttonPrefab;

        public Action<TargetRouteNode> OnDestinationSelected { get; set; }

        public void Init(Target target)
        {
            var nodeDestinations = target.RouteNodes.Where(node => node.IsDestination).ToArray();

            View.GetComponent<Button>().onClick.AddListener(OnBack);

            var headerHeight = _header.GetComponent<LayoutElement>().minHeight;
            var buttonHeight = _buttonPrefab.GetComponent<RectTransform>().rect.height;
            
            // With more than three destinations the list scrolls, and the panel is capped at the
            // header plus 3.25 button heights plus 7. Example: a 60 header and 50 buttons give 60
            // + 150 + 12.5 + 7 = 229.5.
            if (nodeDestinations.Length > WindowRows)
            {
                _panel.GetComponentInChildren<ScrollRect>().enabled = true;
                _panel.transform.parent.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, headerHeight + WindowRows * buttonHeight + buttonHeight * .25f + 7);
            }
            else
            {
                _panel.GetComponentInChildren<ScrollRect>().enabled = false;
                // Otherwise the panel fits every row. Example: a 60 header and two 50 buttons give
                // 60 + 100 + 7 = 167.
                _panel.transform.parent.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, headerHeight + buttonHeight * nodeDestinations.Length + 7);
            }

            var index = 0;

            foreach (var node in nodeDestinations)
            {
                var button = Instantiate(_buttonPrefab, _list.transform, true);
                button.GetComponentInChildren<Text>().text = node.DisplayName;
                button.GetComponent<Button>().onClick.AddListener(() =>
                {
                    NavigationController.PopViewController();
                    OnDestinationSelected(node);
                });
                
                // index is incremented before the test, so the first button (1) gets the odd
                // colour and the second gets the even one.
                button.GetComponent<Image>().color = ++index % 2 == 0 ? EvenButtonColor : OddButtonColor;
            }
        }
    }
}
