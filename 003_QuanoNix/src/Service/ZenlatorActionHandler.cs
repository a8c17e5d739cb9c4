using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using QuanoNix.Model;
using QuanoNix.Util;

namespace QuanoNix.Service
{
    /// <summary>
    ///  Class in charge of evaluating the different actions attached to an element
    /// </summary>
    public class ZenlatorActionHandler : SingletonBase<ZenlatorActionHandler>
    {
        /// <summary>
        ///  Delegate function prototype for an action handler callback
        /// </summary>
        /// <param name="action"> Action object binding event</param>
        /// <param name="target"> Target where event ocurred</param>
        /// <param name="element"> Target where behaviour will be evaluated</param>
        public delegate void ActionCallback(QuanoNix.Model.Action action, GameObject target, GameObject element);

        private Dictionary<ActionType, List<ActionCallback> > _actionHandlers;


        /// <summary>
        ///  Class ZenlatorActionHandler belonging to QuanoNix.Service namespace constructor
        /// </summary>
        public ZenlatorActionHandler()
        {            
            // Every ActionType used with this handler needs an entry here. The indexer in the
            // register and unregister methods and in Do throws for a missing type. ShowDatasheet
            // and Reset start with no callbacks, so Do does nothing for them until one is
            // registered.
            _actionHandlers = new Dictionary<ActionType, List<ActionCallback> >{
                { ActionType.LaunchUrl, new List<ActionCallback>() },
                { ActionType.EnableElement, new List<ActionCallback>() },
                { ActionType.DisableElement, new List<ActionCallback>() },
                { ActionType.EnableAll, new List<ActionCallback>() },
                { ActionType.DisableAll, new List<ActionCallback>() },
				{ ActionType.Toggle, new List<ActionCallback>() },
				{ ActionType.ShowDatasheet, new List<ActionCallback>() },
				{ ActionType.Play, new List<ActionCallback>() },
				{ ActionType.Pause, new List<ActionCallback>() },
				{ ActionType.PlayPause, new List<ActionCallback>() },
				{ ActionType.Translate, new List<ActionCallback>() },
				{ ActionType.Rotate, new List<ActionCallback>() },
				{ ActionType.Scale, new List<ActionCallback>() },
				{ ActionType.Reset, new List<ActionCallback>() },
				{ ActionType.Animate, new List<ActionCallback>() },
                { ActionType.StopAnimation, new List<ActionCallback>() }
            };

			// Basic actions
			RegisterActionCallback(ActionType.LaunchUrl, LaunchUrlCallback);
			RegisterActionCallback(ActionType.EnableElement, EnableCallback);
			RegisterActionCallback(ActionType.DisableElement, DisableCallback);
            RegisterActionCallback(ActionType.EnableAll, EnableAllCallback);
            RegisterActionCallback(ActionType.DisableAll, DisableAllCallback);
			RegisterActionCallback(ActionType.Toggle, ToggleCallback);
			RegisterActionCallback(ActionType.Play, PlayCallback);
			RegisterActionCallback(ActionType.Pause, PauseCallback);
			RegisterActionCallback(ActionType.PlayPause, PlayPauseCallback);
			RegisterActionCallback(ActionType.Translate, TranslateCallback);
			RegisterActionCallback(ActionType.Rotate, RotateCallback);
			RegisterActionCallback(ActionType.Scale, ScaleCallback);
			RegisterActionCallback(ActionType.Animate, AnimateCallback);
            RegisterActionCallback(ActionType.StopAnimation, StopAnimationCallback);
		}



        // ----------------------------------------------------
        // PUBLIC METHODS
        // ----------------------------------------------------

        /// <summary>
        ///  Register a callback to an action type
        /// </summary>
        /// <param name="type"> ActionType enum value</param>
        /// <param name="callback"> Callback to be fired</param>
        public void RegisterActionCallback(ActionType type, ActionCallback callback)
        {            
            _actionHandlers[type].Add(callback);
        }

        /// <summary>
        ///  Unregister a callback for an action type
        /// </summary>
        /// <param name="type"> ActionType enum value</param>
        /// <param name="callback"> Callback to be unregistered</param>
        public bool UnregisterActionCallback(ActionType type, ActionCallback callback)
        {
            return _actionHandlers[type].Remove(callback);
        }

        /// <summary>
        ///  Unregister all actions callback bound to a type
        /// </summary>
        /// <param name="type"> ActionType enum value</param>
        public void UnregisterAllActionCallbacks(ActionType type)
        {           
            _actionHandlers[type].Clear();
        }

        /// <summary>
        ///  Unregister all actions callbacks bound to every type
        /// </summary>
        public void UnregisterAllActionCallbacks()
        {            
            foreach (List<ActionCallback> callbacks in _actionHandlers.Values)
            {
                callbacks.Clear();
            }
        }

        /// <summary>
        /// Perform an action bound to a target element
        /// </summary>
        /// <param name="action"> Action object to be performed</param>
        /// <param name="target"> Target where event ocurred</param>
        /// <param name="element"> Target to evaluate behaviour in</param>
        public void Do(QuanoNix.Model.Action action, GameObject target, GameObject element)
        {            
            // Callbacks run in registration order. With a positive Delay, each callback is posted
            // separately with that delay instead of running now.
            _actionHandlers[action.Type].ForEach((callback) =>
            {
                if(action.Delay > 0)
                {
                    Scheduler.Instance.PostActionDelay(() => { ExecuteActionCallback(callback, action, target, element); }, action.Delay);
                }
                else
                {
                    ExecuteActionCallback(callback, action, target, element);
                }
            });
        }
        
        /// <summary>
        /// Execute a callback attached to an action
        /// </summary>
        /// <param name="cbk"> ActionCallback belonging to <c>ActionHandler</c></param>
        /// <param name="action"> Action object to be performed</param>
        /// <param name="target"> Target where event ocurred</param>
        /// <param name="element"> Target to evaluate behaviour in</param>
        private void ExecuteActionCallback(ActionCallback cbk, QuanoNix.Model.Action action, GameObject target, GameObject element)
        {
            bool bInLoop = true;

            Debug.Log(String.Format("Executing action: {0} on target {1} and element: {2}", action, target?.name, element?.name));
            cbk(action, target, element);
           
            // Post action again if it is set to loop, once for all its type's
            // callbacks (by the first one), except for animate actions. 
            float time;
            bool loop;
            // The action is re-posted only by the callback at index 0, so the whole list repeats
            // once per period instead of once per callback. If that callback was unregistered
            // while running, IndexOf gives -1 and the loop stops. time must exceed Epsilon, or the
            // action would be re-posted with no wait. Animate is left out because AnimateCallback
            // loops through the clip's WrapMode.
            if(bInLoop && _actionHandlers[action.Type].IndexOf(cbk) == 0 && action.GetParam<float>("time", out time) && action.GetParam<bool>("loop", out loop) 
                && action.Type != ActionType.Animate && loop && time > Mathf.Epsilon)
            {
                // Do applies Delay again on each cycle, so the period is Delay + time. For
                // example, Delay 1 and time 2 repeat every 3 seconds.
                Scheduler.Instance.PostActionDelay(() => { Do(action, target, element); }, time);
            }            
        }
        
        // ----------------------------------------------------
        // PRIVATE METHODS
        // ----------------------------------------------------

        /// <summary>
        /// Launch a URL on the Default Web Browser
        /// </summary>
        private void LaunchUrlCallback(QuanoNix.Model.Action action, GameObject target, GameObject element)
        {
            Application.OpenURL(action.Url);
        }

        /// <summary>
        /// Enable action callback
        /// </summary>
        private void EnableCallback(QuanoNix.Model.Action action, GameObject target, GameObject element)
        {            
            // Find for target element 
            GameObject targetElement = target.transform.FindDeep(action.TargetElement.Oid)?.gameObject;
            // An Oid that FindDeep cannot find under the target is ignored silently. The other
            // callbacks below behave the same way.
            if(targetElement != null)
            {
                // Activate
                targetElement.SetActive(true);
            }
        }

        /// <summary>
        /// Disable action callback
        /// </summary>
        private void DisableCallback(QuanoNix.Model.Action action, GameObject target, GameObject element)
        {
            // Find for target element 
            GameObject targetElement = target.transform.FindDeep(action.TargetElement.Oid)?.gameObject;
            if (targetElement != null)
            {
                // Disable
                targetElement.SetActive(false);
            }
        }

        
        /// <summary>
        /// Disable all elements callback
        /// </summary>
        private void DisableAllCallback(QuanoNix.Model.Action action, GameObject target, GameObject element)
        {
            TargetMetaData metaData = target.GetComponent<TargetMetaData>();
            // Without a TargetMetaData component this does nothing. Only elements listed in its
            // data are touched.
            if(metaData != null)
            {
                // Iterate through target elements
                foreach (Element elem in metaData.Data.Elements)
                {                    
                    GameObject targetElement = target.transform.FindDeep(elem.Oid)?.gameObject;                    
                    if(targetElement != null)
                    {
                        targetElement.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Enable all elements callback
        /// </summary>
        private void EnableAllCallback(QuanoNix.Model.Action action, GameObject target, GameObject element)
        {
            TargetMetaData metaData = target.GetComponent<TargetMetaData>();
            if (metaData != null)
            {
                // Iterate through target elements
                foreach (Element elem in metaData.Data.Elements)
                {
                    GameObject targetElement = target.transform.FindDeep(elem.Oid)?.gameObject;
                    if (targetElement != null)
                    {
                        targetElement.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        ///  Toggle action callback
        /// </summary>
        private void ToggleCallback(QuanoNix.Model.Action action, GameObject target, GameObject element)
        {
            // Find for target element 
            GameObject targetElement = target.transform.FindDeep(action.TargetElement.Oid)?.gameObject;
            if (targetElement != null)
            {
                // activeSelf is used rather than activeInHierarchy, so the element's own flag
                // flips even when a parent is inactive.
                targetElement.SetActive(!targetElement.activeSelf);
            }
        }

		/// <summary>
		/// Play action callback for video or audio elements
		/// </summary>
		private void PlayCallback(QuanoNix.Model.Action action, GameObject target, GameObject element)
		{
            // Find for target element 
            GameObject targetElement = target.transform.FindDeep(action.TargetElement.Oid)?.gameObject;
            if (targetElement != null)
            {
                // Autostart feature
                bool autostart = false;
                QuanoNix.Model.EventType eventType;
                if (action.GetParam<QuanoNix.Model.EventType>("eventType", out eventType))
                {
                    // autostart is true only when an "eventType" param exists and equals
                    // OnSceneLoad. A missing param means a normal play.
                    autostart = (eventType == QuanoNix.Model.EventType.OnSceneLoad);
                }     
				
				// Check target element
                if (action.TargetElement.Type == ElementType.Video)
                {
                    // Only Video and Audio element types are handled; any other type does nothing.
                    targetElement.GetComponentInChildren<ZenlatorVideoContainer>().Play(autostart);
                }
                else if (action.TargetElement.Type == ElementType.Audio)
                {
					targetElement.GetComponentInChildren<ZenlatorAudioContainer>().Play(autostart);
                }
            }
        }

        /// <summary>
        /// Pause action callback for video or audio elements
        /// </summary>
        private void PauseCallback(QuanoNix.Model.Action action, GameObject target, GameObject element)
		{
			// Find for target element 
			GameObject targetElement = target.transform.FindDeep(action.TargetElement.Oid)?.gameObject;
			if (targetElement != null)
			{
				// Check target element
				if (action.TargetElement.Type == ElementType.Video)
				{
					targetElement.GetComponentInChildren<ZenlatorVideoContainer>().Pause();
				}
				else if (action.TargetElement.Type == ElementType.Audio)
				{
					targetElement.GetComponentInChildren<ZenlatorAudioContainer>().Pause();
				}
			}
		}

        /// <summary>
        /// PlayPause action callback for video or audio elements
        /// </summary>
        private void PlayPauseCallback(QuanoNix.Model.Action action, GameObject target, GameObject element)
		{
			// Find for target element 
			GameObject targetElement = target.transform.FindDeep(action.TargetElement.Oid)?.gameObject;
			if (targetElement != null)
			{
				// Check target element
				if (action.TargetElement.Type == ElementType.Video)
				{
					targetElement.GetComponentInChildren<ZenlatorVideoContainer>().Toggle();
				}
				else if (action.TargetElement.Type == ElementType.Audio)
				{
					targetElement.GetComponentInChildren<ZenlatorAudioContainer>().Toggle();
				}
			}
		}

        /// <summary>
        /// Translate action callback
        /// </summary>
        private void TranslateCallback(QuanoNix.Model.Action action, GameObject target, GameObject element)
        {
            bool bIsValid = true;

            // Find for target element 
            GameObject targetElement = target.transform.FindDeep(action.TargetElement.Oid)?.gameObject;
            if (targetElement != null)
            {
                float x, y, z, time;
                // Translate
                if(bIsValid && action.GetParam<float>("x", out x) && action.GetParam<float>("y", out y) && action.GetParam<float>("z", out z)
                    && action.GetParam<float>("time", out time) )
                {
                    // All four params must be present. If any is missing, no translation is
                    // posted. Rotate and Scale follow the same rule.
                    Scheduler.Instance.PostCoroutine(TranslateCoroutine(targetElement.transform, x, y, z, time));
                }
            }
        }

        /// <summary>
        /// Rotate action callback
        /// </summary>
        private void RotateCallback(QuanoNix.Model.Action action, GameObject target, GameObject element)
        {
            bool bIsValid = true;

            // Find for target element 
            GameObject targetElement = target.transform.FindDeep(action.TargetElement.Oid)?.gameObject;
            if (targetElement != null)
            {
                float x, y, z, time;
                // Rotate
                if (bIsValid && action.GetParam<float>("x", out x) && action.GetParam<float>("y", out y) && action.GetParam<float>("z", out z)
                    && action.GetParam<float>("time", out time))
                {
                    Scheduler.Instance.PostCoroutine(RotateCoroutine(targetElement.transform, x, y, z, time));
                }
            }
        }

        /// <summary>
        /// Scale action callback
        /// </summary>
        private void ScaleCallback(QuanoNix.Model.Action action, GameObject target, GameObject element)
        {
            bool bIsValid = true;

            // Find for target element 
            GameObject targetElement = target.transform.FindDeep(action.TargetElement.Oid)?.gameObject;
            if (targetElement != null)
            {
                float x, y, z, time;
                // Scale
                if (bIsValid && action.GetParam<float>("x", out x) && action.GetParam<float>("y", out y) && action.GetParam<float>("z", out z)
                    && action.GetParam<float>("time", out time))
                {
                    Scheduler.Instance.PostCoroutine(ScaleCoroutine(targetElement.transform, x, y, z, time));
                }
            }
        }

        /// <summary>
        /// Animate action callback
        /// </summary>
        private void AnimateCallback(QuanoNix.Model.Action action, GameObject target, GameObject element)
        {
            bool bIsValid = true;

            // Find for target element 
            GameObject targetElement = target.transform.FindDeep(action.TargetElement.Oid)?.gameObject;
            if (targetElement != null)
            {
                bool loop;
                string animation;
                // Play animation
                if (bIsValid && action.GetParam<string>("animation", out animation) && action.GetParam<bool>("loop", out loop))
                {
                    // Play animation (legacy type)
                    Animation anim = targetElement.GetComponent<Animation>();
                    if (anim != null)
                    {
                        // A delayed action plays the clip once even when loop is set. Looping is
                        // left to the Loop wrap mode, and ExecuteActionCallback never re-posts
                        // Animate.
                        WrapMode mode = (loop && action.Delay < Mathf.Epsilon) ? WrapMode.Loop : WrapMode.Once;
                        // Triggering again while the same clip plays with the same wrap mode does
                        // not restart it.
                        if(!anim.IsPlaying(animation) || anim[animation].wrapMode != mode)
                        {
                            anim[animation].wrapMode = mode;                        
                            // StopAll stops any other clip on this Animation before this one
                            // starts.
                            anim.Play(animation, PlayMode.StopAll);
                        }                   
                    }
                }
            }
        }

        /// <summary>
        /// Stop animation action callback
        /// </summary>
        private void StopAnimationCallback(QuanoNix.Model.Action action, GameObject target, GameObject element)
        {
            // Find for target element 
            GameObject targetElement = target.transform.FindDeep(action.TargetElement.Oid)?.gameObject;
            if (targetElement != null)
            {
				// Stop animation (legacy type)
				Animation anim = targetElement.GetComponent<Animation>();
				if (anim != null)
				{
					// Stop with no argument stops every clip on the component.
					anim.Stop();
				}
            }
        }

		/// <summary>
		/// Animate game object translation coroutine
		/// </summary>
		IEnumerator TranslateCoroutine(Transform t, float x, float y, float z, float time)
        {            
            Vector3 start = t.localPosition;            
            // The offsets are divided by the parent's world scale, so x, y and z are world-space
            // distances. With a parent scale of 2, x = 1 moves localPosition.x by 0.5. The element
            // needs a parent, and each parent scale component must be non-zero.
            Vector3 to = new Vector3(start.x + (x / t.parent.lossyScale.x), start.y + (y / t.parent.lossyScale.y), start.z + (z / t.parent.lossyScale.z));            
            float delta = 0;

            // Translate
            while (delta < time)
            {
                // Target invalid?
                if(t == null)
                {
                    // Unity's overloaded == reports a destroyed Transform as null, so the
                    // coroutine stops when the object is gone.
                    yield break;
                }

                // Next step
                delta += Time.deltaTime;
                // Clamping keeps the last frame from overshooting past `to`. When time is 0 or
                // less, the loop is skipped and the element jumps straight to `to`.
                float percentCompleted = Mathf.Clamp01(delta / time);

                t.localPosition = Vector3.Lerp(start, to, percentCompleted);                
                yield return null;
            }

            if (t == null) yield break;
            // Assigning `to` at the end lands exactly on the endpoint regardless of frame timing.
            t.localPosition = to;
        }

		/// <summary>
		/// Animate game object rotation coroutine
		/// </summary>
		IEnumerator RotateCoroutine(Transform t, float x, float y, float z, float time)
        {
            // The rotation is relative to the current local rotation. `end` is computed up front
            // so the result can be snapped to it after all steps.
            Quaternion end = t.localRotation * Quaternion.Euler(x, y, z);

            // Slerp params, auxiliar vectors for full-rotation computations
            int slerpStepCount = 1;
            Vector3 slerpAngles = new Vector3(x, y, z);

            // Quaternion.Slerp takes the shortest arc, so an Euler step of 180° or more would turn
            // the short way or not at all. Each pass takes the midpoint toward zero and doubles
            // the step count. For example, y = 360 becomes 180, then 90, giving 4 steps of 90°.
            while ( Mathf.Abs(slerpAngles.x) >= 180 || Mathf.Abs(slerpAngles.y) >= 180 || Mathf.Abs(slerpAngles.z) >= 180)
            {
                slerpAngles = Vector3.Slerp(Vector3.zero, slerpAngles, 0.5f);
                slerpStepCount <<= 1;
            }

            // Estimate time for full rotation steps
            float rotationPerTime = time / slerpStepCount;

            while(slerpStepCount > 0)
            {
                // Each step starts from the current rotation, so the steps add up to the full
                // requested turn.
                Quaternion start = t.localRotation;                
                Quaternion to = start * Quaternion.Euler(slerpAngles);

                float delta = 0;

                // Rotate
                while (delta < rotationPerTime)
                {
                    // Target invalid?
                    if (t == null)
                    {
                        yield break;
                    }

                    // Next step
                    delta += Time.deltaTime;
                    float percentCompleted = Mathf.Clamp01(delta / rotationPerTime);

                    t.localRotation = Quaternion.Slerp(start, to, percentCompleted);                    
                    yield return null;
                }
                
                if (t == null) yield break;
                // Snapping to `to` here keeps timing error from carrying into the next step.
                t.localRotation = to;

                // One less step
                slerpStepCount --;
            }

            // Last but not least..
            t.localRotation = end;
        }

		/// <summary>
		/// Animate game object scaling coroutine
		/// </summary>
		IEnumerator ScaleCoroutine(Transform t, float x, float y, float z, float time)
        {
            Vector3 start = t.localScale;
            // The params are multipliers on the current scale, not absolute values. For example, 2
            // doubles the scale and 1 leaves an axis unchanged.
            Vector3 to = new Vector3(start.x * x, start.y * y, start.z * z);
            float delta = 0;

            // Scale it!
            while (delta < time)
            {
                // Target invalid?
                if (t == null)
                {
                    yield break;
                }

                // Next step
                delta += Time.deltaTime;
                // Clamping keeps the last frame from overshooting past `to`. When time is 0 or
                // less, the element jumps straight to `to`.
                float percentCompleted = Mathf.Clamp01(delta / time);

                t.localScale = Vector3.Lerp(start, to, percentCompleted);
                yield return null;
            }

            if (t == null) yield break;
            t.localScale = to;
        }

    }

}
