/*
 * Shows a pop-up list of targets to choose from. Init builds one OptionButton per target with
 * separators between them and sums their heights to size the panel. Each button pops this view and
 * passes the chosen target to OnTargetSelected, and a tap on the root view goes back. Scrolling is
 * elastic only when there are more than three targets.
 */
using System;
using DG.Tweening;
using QuanoNix.Model;
using Zenlator.SDK.UI;
using Zenlator.WhiteLabel.UI.Components;
using UnityEngine;
using UnityEngine.UI;

namespace Zenlator.WhiteLabel.UI.ViewControllers
{
    public class SelectionViewController : UIViewController
    {
        [SerializeField] private GameObject _panel;
        
        [SerializeField] private GameObject _targetList;

        [SerializeField] private GameObject _scrollbar;

        [SerializeField] private GameObject _optionButtonPrefab;

        [SerializeField] private GameObject _separatorPrefab;

        public Action<Target> OnTargetSelected { get; set; }

        public void Init(Target[] surfaceTargets)
        {
            var rootButton = View.GetComponent<Button>();
            rootButton.onClick.AddListener(OnBack);

            var panelHeight = 0f;
            for (var i = 0; i < surfaceTargets.Length; i++)
            {
                if (i > 0)
                {
                    var separator = Instantiate(_separatorPrefab);
                    separator.transform.SetParent(_targetList.transform);
                    separator.transform.localScale = Vector3.one;
                    // Separator and button heights come from their prefab size deltas, read right
                    // after instancing.
                    panelHeight += separator.GetComponent<RectTransform>().sizeDelta.y;
                }
                
                var surface = surfaceTargets[i];

                var optionButton = Instantiate(_optionButtonPrefab);
                optionButton.transform.SetParent(_targetList.transform);
                optionButton.transform.localScale = Vector3.one;

                var button = optionButton.GetComponent<OptionButton>();
                // The tag is the target's index, which the callback uses to look the target up
                // again.
                button.MenuOption = new OptionButton.Option {Tag = i, Text = surface.Name};
                button.Callback = opt =>
                {
                    // The view is popped before OnTargetSelected runs.
                    NavigationController.PopViewController();
                    OnTargetSelected.Invoke(surfaceTargets[opt.Tag]);
                };

                panelHeight += optionButton.GetComponent<RectTransform>().sizeDelta.y;
            }

            // Size margin
            panelHeight += 12f;
            
            // Show scrollbar if needed
            _panel.GetComponentInChildren<ScrollRect>().movementType = surfaceTargets.Length > 3 
                ? ScrollRect.MovementType.Elastic 
                : ScrollRect.MovementType.Clamped;

            Debug.Log(panelHeight);
            
            // Adapt panel height
            var panelTransform = _panel.GetComponent<RectTransform>();
            // The panel is capped at 160. With buttons 40 high and separators 1 high, three
            // targets give 120 + 2 + 12 = 134 and fit; five give 200 + 4 + 12 = 216, so the panel
            // stays at 160 and the scrollbar shows.
            var finalHeight = Mathf.Min(160, panelHeight);
            panelTransform.sizeDelta = new Vector2(panelTransform.sizeDelta.x, finalHeight);
            _scrollbar.SetActive(panelHeight > finalHeight);
        }

        public override void OnEntersForeground(bool newView)
        {
            base.OnEntersForeground(newView);

            if (newView)
            {
                // On first showing the panel grows from 5% height to its set scale with an elastic
                // ease over 0.35 s.
                _panel.transform.DOScaleY(0.05f, 0.35f).SetEase(Ease.OutElastic).From();
            }
        }
    }
}
