using System;
using System.Collections;
using System.Collections.Generic;
using QuanoNix.Util;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuanoNix.Service
{
    /// <summary>
    /// Manager of touch events on the AR scene.
    /// It distinguishes between long and short press on the current AR Session, triggering related events.
    /// The manager is in charge of detecting touches, retrieving the touched GameObject and executing 
    /// its action.
    /// There's a set of helper functions as well for managing touches easily.
    /// </summary>
    public class ZenlatorTouchManager : SingletonBehaviour<ZenlatorTouchManager>
    {
	    /// <summary>
	    /// Touches held this long, 0.3 s, count as long presses; shorter releases count as short.
	    /// </summary>
	    private const float LongPressSeconds = .3f;

        public EventSubscriptor<Touch> OnLongPress { get; set; } = new EventSubscriptor<Touch>();
		
		public EventSubscriptor<Touch> OnShortPress { get; set; } = new EventSubscriptor<Touch>();
		
		private Dictionary<int, TouchInfo> _sceneTouches = new Dictionary<int, TouchInfo>();

		private class TouchInfo
		{
			public Touch Touch { get; set; }
			public float StartTime { get; set; }
			public Coroutine LongPressCoroutine { get; set; }
		}

		public void Update()
        {
	        CheckNewTouches();            
        }

        /// <summary>
        /// Method that checks incoming touches, storing new ones as 
        /// potential long press and checking if existing ones should
        /// be cancelled.
        /// </summary>
        private void CheckNewTouches()
        {
            foreach (var touch in Input.touches)
            {
                // Touches starting over UI are never tracked, so their release raises no event.
                if (touch.phase == TouchPhase.Began && 
                    !EventSystem.current.IsPointerOverGameObject(touch.fingerId))
                {
                    var touchInfo = new TouchInfo {Touch = touch, StartTime = Time.time};
                    touchInfo.LongPressCoroutine = StartCoroutine(WaitForLongPress(touchInfo));
                    // Indexing by fingerId replaces any earlier entry for the same finger, though
                    // its coroutine keeps running.
                    _sceneTouches[touch.fingerId] = touchInfo;
                }
                else if (touch.phase == TouchPhase.Ended && _sceneTouches.TryGetValue(touch.fingerId, out var storedTouch)) 
                {
                    StopCoroutine(storedTouch.LongPressCoroutine);
                    _sceneTouches.Remove(storedTouch.Touch.fingerId);
                    // The ending touch is passed, so handlers get the release position, not the
                    // start position.
                    OnShortPress.Invoke(touch);
                }
                // A cancelled touch is dropped without raising an event.
                else if (touch.phase == TouchPhase.Canceled && _sceneTouches.TryGetValue(touch.fingerId, out var canceledTouch))
                {
                    StopCoroutine(canceledTouch.LongPressCoroutine);
                    _sceneTouches.Remove(touch.fingerId);
                }
            }
        }

        /// <summary>
        /// Waits for constant touch to qualify as long press.
        /// If it makes it, issuing the touch before stopping
        /// the coroutine is mandatory as the entry is removed
        /// from the dictionary.
        /// </summary>
        /// <param name="info">Touch information.</param>
        private IEnumerator WaitForLongPress(TouchInfo info)
        {
	        yield return new WaitForSeconds(LongPressSeconds);
	        // The entry is removed so a later release for this finger does not also raise a short
	        // press.
	        _sceneTouches.Remove(info.Touch.fingerId);
	        // The stored touch is the one from touch start, so its position and phase are those of
	        // the Began event.
	        OnLongPress.Invoke(info.Touch);
        }

        /// <summary>
        /// Retrieves Unity Game Object that qualifies as target
        /// that has been touched. If the touch has hit an object then
        /// returns it. Otherwise, returns null.
        /// </summary>
        /// <param name="touch">Touch object with touch info.</param>
        /// <returns>Unity Game Object for target touched or null if no target clicked.</returns>
        public GameObject GetTouchedTargetElement(Touch touch)
        {
            var hit = new RaycastHit();
            var ray = Camera.main.ScreenPointToRay(touch.position);
            if (Physics.Raycast(ray, out hit))
            {
                // Returns the owning element of the hit collider, which may be null even when
                // something was hit.
                return hit.transform.gameObject.FindOwnerElementObject();
            }
            else
            {
                return null;
            }
        }
    }
}
