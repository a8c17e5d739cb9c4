/*
 * Base behaviour for a route marker that follows one player transform and reports when the player
 * reaches it or moves away from it. Awake attaches two 2D distance gauges and a move-away detector
 * to the same GameObject. One gauge raises OnArrive inside DistanceTrigger, the other shows or
 * hides the marker around DistanceVisibleTrigger, and the detector raises OnIgnore. EventsTracked
 * and CurrentVisibility switch these components on and off, and subclasses supply the rendering
 * through Show, Hide and UpdateVisibility.
 */
using System;
using QuanoNix.Util;
using UnityEngine;

namespace QuanoNix.UI
{
    public abstract class RouteElement : MonoBehaviour
    {
        /// <summary>
        /// Bit flags: Arrive enables the arrival gauge and Ignore the move-away detector, so All
        /// (value 3) runs both and None leaves the marker passive.
        /// </summary>
        [Flags]
        public enum EventTracking
        {
            None = 0,
            Arrive = 1,
            Ignore = 2,
            All = Arrive | Ignore
        }

        public enum Location
        {
            NearTarget,
            FarFromTarget
        }

        /// <summary>
        /// VisibleWhenNear hands Show and Hide to the visibility gauge, while the other two values
        /// are left to UpdateVisibility.
        /// </summary>
        public enum Visibility
        {
            KeepHidden,
            VisibleWhenNear,
            AlwaysVisible
        }

        private DistanceGauge _distanceGauge;
        private DistanceGauge _visibleGauge;
        private MoveAwayDetector _ignoreDetector;
        private EventTracking _eventTracking;
        private Visibility _visibility = Visibility.AlwaysVisible;

        public Action OnArrive { get; set; }
        public Action OnIgnore { get; set; }

        public EventTracking EventsTracked
        {
            get => _eventTracking;
            // The detector is enabled before StartDetection and stopped before it is disabled; the
            // arrival gauge is then toggled from the same flag value.
            set
            {
                _eventTracking = value;
                if (_eventTracking.HasFlag(EventTracking.Ignore))
                {
                    _ignoreDetector.enabled = true;
                    _ignoreDetector.StartDetection();
                }
                else
                {
                    _ignoreDetector.StopDetection();
                    _ignoreDetector.enabled = false;
                }

                _distanceGauge.enabled = _eventTracking.HasFlag(EventTracking.Arrive);
            }
        }

        public Transform Player
        {
            // All three components share one target, and the getter reads it back from the arrival
            // gauge.
            get => _distanceGauge.Target;
            set
            {
                _distanceGauge.Target = value;
                _visibleGauge.Target = value;
                _ignoreDetector.Target = value;
            }
        }

        public double DistanceVisibleTrigger
        {
            get => _visibleGauge.DistanceTrigger;
            set => _visibleGauge.DistanceTrigger = value;
        }

        public double DistanceTrigger
        {
            get => _distanceGauge.DistanceTrigger;
            set => _distanceGauge.DistanceTrigger = value;
        }

        public double IgnoreTolerance
        {
            get => _ignoreDetector.Tolerance;
            set => _ignoreDetector.Tolerance = value;
        }

        public Visibility CurrentVisibility
        {
            get => _visibility;
            set
            {
                // Assigning the current value does nothing, so assigning the initial AlwaysVisible
                // does not call UpdateVisibility.
                if (_visibility == value)
                    return;

                // The visibility gauge runs only in VisibleWhenNear and is switched off for any
                // other value before the subclass redraws.
                _visibleGauge.enabled = value == Visibility.VisibleWhenNear;
                _visibility = value;
                UpdateVisibility();
            }
        }

        protected abstract void UpdateVisibility();

        protected abstract void Show();
        
        protected abstract void Hide();

        /// <summary>
        /// The property setters dereference these components, so they work only after Awake has
        /// run, and overrides must call this base.
        /// </summary>
        protected virtual void Awake()
        {
            // Gauge
            _distanceGauge = gameObject.AddComponent<DistanceGauge>();
            _distanceGauge.DistanceMode = DistanceGauge.Mode.Distance2D;
            _distanceGauge.OnDistanceEvent += OnDistanceEvent;
            // The arrival gauge starts enabled, while the visibility gauge and the detector start
            // disabled until CurrentVisibility or EventsTracked turns them on.
            _distanceGauge.enabled = true;

            // Visible Near Gauge
            _visibleGauge = gameObject.AddComponent<DistanceGauge>();
            _visibleGauge.DistanceMode = DistanceGauge.Mode.Distance2D;
            _visibleGauge.OnDistanceEvent += OnVisibleEvent;
            _visibleGauge.enabled = false;

            // Ignore Detector
            _ignoreDetector = gameObject.AddComponent<MoveAwayDetector>();
            _ignoreDetector.DistanceMode = MoveAwayDetector.Mode.Distance2D;
            _ignoreDetector.OnMoveAwayEvent += OnIgnoreEvent;
            _ignoreDetector.enabled = false;
        }

        private bool OnDistanceEvent(DistanceGauge.Event e)
        {
            if (e == DistanceGauge.Event.Enter)
            {
                OnArrive?.Invoke();
            }
            
            return false;
        }

        private bool OnVisibleEvent(DistanceGauge.Event e)
        {
            // Visibility is checked again here, so Show and Hide react only while the marker is in
            // VisibleWhenNear.
            if (e == DistanceGauge.Event.Enter && _visibility ==
                Visibility.VisibleWhenNear)
            {
                Show();
            }
            else if (e == DistanceGauge.Event.Exit &&
                     _visibility == Visibility.VisibleWhenNear)
            {
                Hide();
            }
            return false;
        }
        
        private bool OnIgnoreEvent()
        {
            OnIgnore?.Invoke();
            return false;
        }
    }
}
