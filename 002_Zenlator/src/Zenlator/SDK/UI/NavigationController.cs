using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenlator.SDK.UI
{
    /// <summary>
    /// A stack of views under this canvas. A push sends the old top to the background and brings the
    /// new view to the foreground; a pop removes the top, calls its OnPopped and brings the next one
    /// back. Views may push or pop from inside these calls. The device's back goes to the top view.
    /// </summary>
    public class NavigationController : MonoBehaviour
    {
        private readonly List<UIViewController> _viewControllers = new List<UIViewController>();

        public void PushView(GameObject view)
        {
            var viewController = view.GetComponent<UIViewController>();
            var previous = GetTopViewController();
            view.transform.SetParent(transform, false);
            view.SetActive(true);
            viewController.NavigationController = this;
            _viewControllers.Add(viewController);
            if (previous != null)
            {
                previous.OnEntersBackground();
            }
            viewController.OnEntersForeground(true);
        }

        public void PopViewController()
        {
            var top = GetTopViewController();
            if (top == null)
            {
                return;
            }
            _viewControllers.RemoveAt(_viewControllers.Count - 1);
            top.OnPopped();
            var next = GetTopViewController();
            if (next != null)
            {
                next.OnEntersForeground(false);
            }
        }

        /// <summary>Pops views from the top as long as the condition holds for the top one.</summary>
        public void PopViewControllersWhile(Func<UIViewController, bool> condition)
        {
            var top = GetTopViewController();
            while (top != null && condition(top))
            {
                PopViewController();
                top = GetTopViewController();
            }
        }

        /// <summary>The views on the stack, bottom first.</summary>
        public IEnumerable<UIViewController> GetViewControllers() => _viewControllers.ToArray();

        public UIViewController GetTopViewController() => _viewControllers.LastOrDefault();

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                GetTopViewController()?.OnBack();
            }
        }

        private void OnDestroy()
        {
            foreach (var listener in _viewControllers.OfType<INavigationControllerEvents>())
            {
                listener.OnNavigationControllerDestroy();
            }
        }
    }
}
