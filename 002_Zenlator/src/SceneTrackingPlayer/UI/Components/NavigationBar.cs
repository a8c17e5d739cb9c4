/*
 * A bottom bar that follows one route of ZenlatorRouteService. Open starts the route and, only if
 * the service accepts it, slides the bar up, subscribes to the recalculation and finish events and
 * starts a loop that refreshes the remaining distance every second. Close cancels the route, drops
 * both subscriptions and the loop, then slides the bar below its own height and deactivates it.
 * When the service reports the route finished, the bar closes and the caller's callback fires half
 * a second later. Open removes its handlers before adding them, so calling it again leaves one
 * subscription of each.
 */
using System;
using System.Collections;
using DG.Tweening;
using Microsoft.Azure.SpatialAnchors.Unity;
using QuanoNix.Model;
using QuanoNix.Service;
using QuanoNix.Util;
using UnityEngine;
using UnityEngine.UI;

namespace SceneTrackingPlayer.UI.Components
{
    public class NavigationBar : MonoBehaviour
    {
        /// <summary>
        /// Seconds for both the slide-in in Open and the slide-out in Close.
        /// </summary>
        private const float TransitionDuration = 0.3f;

        [SerializeField]
        private Button _cancelButton;
        [SerializeField]
        private Text _destinationText;
        [SerializeField]
        private Text _distanceText;

        private RectTransform _transform;
        private GameObject _targetObject;
        private TargetRouteWay[] _initialWays;
        private TargetRouteWay[] _currentWays;
        private Action<TargetRouteNode> _onDestinationReached;
        /// <summary>
        /// Handle of the running distance loop, kept so Open and Close can stop it; Close sets it
        /// back to null.
        /// </summary>
        private Coroutine _updateDistanceCoroutine;

        private void Awake()
        {
            // Open and Close move the bar by this RectTransform's anchored Y: 0 is shown, minus
            // its height is hidden below.
            _transform = gameObject.GetComponent<RectTransform>();
            
            //Setup buttons
            _cancelButton.onClick.AddListener(() =>
            {
                ZenlatorRouteService.Instance.CancelRoute();
                Close();
            });
        }

        private void OnDestroy()
        {
            //Cancel route if navigation bar gets destroyed
            if (ZenlatorRouteService.Instance.IsOnRoute)
            {
                // Teardown here runs only while the service still reports a route.
                StopAllCoroutines();
                ZenlatorRouteService.Instance.CancelRoute();
                ZenlatorRouteService.Instance.RecalculateRouteSubscriptor -= OnRecalculateRoute;
                ZenlatorRouteService.Instance.RouteFinishSubscriptor -= OnRouteEnd;
            }
        }

        public void Open(GameObject targetObject, Target target, TargetRouteNode destination, Action<TargetRouteNode> onDestinationReached)
        {
            _targetObject = targetObject;
            _currentWays = (TargetRouteWay[]) target.RouteWays.Clone();
            _onDestinationReached = onDestinationReached;

            // When the service refuses the route the bar is left as it was: no text, no animation,
            // no subscriptions.
            var startStatus = ZenlatorRouteService.Instance.StartRoute(_targetObject, target, destination);

            if (startStatus)
            {
                _destinationText.text = destination.DisplayName;
                // Placeholder shown until the distance loop writes a value.
                _distanceText.text = "--- m";
                gameObject.SetActive(true);
                // The cancel button turns interactable only once the slide-in has finished; Close
                // disables it again at once.
                _transform.DOAnchorPosY(0, TransitionDuration).OnComplete(() => { _cancelButton.interactable = true; });

                // A route already running is replaced: its handlers and distance loop go first.
                ZenlatorRouteService.Instance.RecalculateRouteSubscriptor -= OnRecalculateRoute;
                ZenlatorRouteService.Instance.RouteFinishSubscriptor -= OnRouteEnd;
                if (_updateDistanceCoroutine != null)
                {
                    StopCoroutine(_updateDistanceCoroutine);
                }
                _updateDistanceCoroutine = StartCoroutine(UpdateDestinationDistance());
                ZenlatorRouteService.Instance.RecalculateRouteSubscriptor += OnRecalculateRoute;
                ZenlatorRouteService.Instance.RouteFinishSubscriptor += OnRouteEnd;
            }
        }

        public void Close()
        {
            ZenlatorRouteService.Instance.CancelRoute();
            ZenlatorRouteService.Instance.RecalculateRouteSubscriptor -= OnRecalculateRoute;
            ZenlatorRouteService.Instance.RouteFinishSubscriptor -= OnRouteEnd;

            if (_updateDistanceCoroutine != null)
            {
                StopCoroutine(_updateDistanceCoroutine);
                _updateDistanceCoroutine = null;
            }

            _cancelButton.interactable = false;
            // Slides down by the bar's full height and deactivates it when the tween ends, so Open
            // must reactivate it before animating, as it does.
            _transform.DOAnchorPosY(-_transform.rect.height, TransitionDuration).OnComplete(() =>
            {
                _transform.gameObject.SetActive(false);
            });
        }

        private bool OnRecalculateRoute(TargetRouteNode node)
        {
            //Update destination info
            _destinationText.text = node.DisplayName;
            // The distance goes back to the placeholder until the loop's next tick, at most one
            // second later, shows the new route's figure.
            _distanceText.text = "--- m";


            return false;
        }

        private bool OnRouteEnd(TargetRouteNode node)
        {
            //Force destroy
            UnityDispatcher.InvokeOnAppThread(Close);

            //Delay route end action execution
            Scheduler.Instance.PostActionDelay(() =>
            {
                // The 0.5 s delay is longer than the 0.3 s slide-out, so the callback runs after
                // the bar has had time to hide.
                _onDestinationReached?.Invoke(node);
            }, 0.5f);
            return true;
        }

        private IEnumerator UpdateDestinationDistance()
        {
            // Runs until stopped by Close, by a new Open, by OnDestroy, or by Unity when the
            // object is deactivated.
            while (true)
            {
                // While a route runs, the remaining distance with one decimal, e.g. 12.345 becomes
                // "12.3 m"; otherwise the placeholder.
                _distanceText.text = ZenlatorRouteService.Instance.IsOnRoute ? string.Format("{0:F1} m", ZenlatorRouteService.Instance.RouteRemainingDistance) : "--- m";

                yield return new WaitForSeconds(1f);
            }
        }
    }
}
