/*
 * Keeps, for each loaded target object, copies of the target's and its elements' event lists, and
 * runs the matching actions through the action handler when an event fires. Short presses from the
 * touch manager fire Click on the touched element. Each proximity event gets its own distance
 * gauge on its element object. LoadTargetEvents must run after the target's elements exist and are
 * named by oid, and events fire only between Run and Stop.
 */
using System;
using System.Collections.Generic;
using QuanoNix.Model;
using QuanoNix.Util;
using UnityEngine;

namespace QuanoNix.Service
{

    /// <summary>
    /// Plain singleton holding two maps keyed by target GameObject: the target-level events and,
    /// per element oid, the element events.
    /// </summary>
    public class ZenlatorEventManager : SingletonBase<ZenlatorEventManager>
    {

        public ZenlatorEventManager()
        {
            _targetEvents = new Dictionary<GameObject, Event[]>();
            _targetElementsEvents = new Dictionary<GameObject, Dictionary<string, Event[]>>();

        }

        public bool IsRunning { get; set; }

        /// <summary>
        /// The IsRunning check keeps the click handler from being subscribed twice. If no touch
        /// manager exists, only the flag is set, and TriggerEvent still works when called directly.
        /// </summary>
        public void Run()
        {
            if (!IsRunning)
            {
                if (ZenlatorTouchManager.Instance)
                    ZenlatorTouchManager.Instance.OnShortPress += CheckTargetClicks;

                IsRunning = true;
            }
        }

        public void Stop()
        {
            if (IsRunning)
            {
                if (ZenlatorTouchManager.Instance)
                    ZenlatorTouchManager.Instance.OnShortPress -= CheckTargetClicks;

                IsRunning = false;
            }
        }

        /// <summary>
        /// Does nothing unless the object carries TargetMetaData; calling it again for the same
        /// object replaces both map entries.
        /// </summary>
        public void LoadTargetEvents(GameObject targetObject)
        {
            TargetMetaData trackableMetadata = targetObject.GetComponent<TargetMetaData>();

            if (trackableMetadata != null)
            {
                Dictionary<string, Event[]> elementsEventsMapping = new Dictionary<string, Event[]>();

                Target target = trackableMetadata.Data;
                Camera cam = Camera.main;

                foreach (Element element in target.Elements)
                {
                    if (element.Events == null) continue;
                    // The array clone is shallow, so the stored arrays hold the same Event objects
                    // as the model, and a gauge's captured evt is the very object TriggerEvent
                    // compares with onlyEvent. Add throws if two elements share an oid.
                    elementsEventsMapping.Add(element.Oid, (Event[])element.Events.Clone());

                    // Check for special event types that need an ad-hoc method
                    Transform targetTransform = targetObject.transform;
                    foreach (Event evt in element.Events)
                    {
                        if (evt.Type == EventType.ProximityEnter ||
                            evt.Type == EventType.ProximityExit)
                        {
                            // Found by name, so this relies on each element object having been
                            // renamed to its oid when it was placed.
                            Transform elementTransform = targetTransform.FindDeep(element.Oid);
                            if(elementTransform != null)
                            {
                                double distance;
                                if(evt.GetParam("distance", out distance))
                                {
                                    GameObject elementObject = elementTransform.gameObject;
                                    DistanceGauge gauge = elementObject.AddComponent<DistanceGauge>();
                                    // Capturing evt gives each gauge its own event, so one element
                                    // can hold separate gauges, each firing only its own action.
                                    gauge.OnDistanceEvent += (DistanceGauge.Event detectedEvent) =>
                                        CheckDistanceEvents(targetObject, elementObject, evt, detectedEvent);
                                    // The parameter is divided by 100; for example, 150 gives a
                                    // trigger distance of 1.5.
                                    gauge.DistanceTrigger = distance / 100f;
                                    // Camera.main is read once per call, so gauges track whichever
                                    // camera was main at load time.
                                    gauge.Target = cam.transform;
                                }
                                else
                                    Debug.Log("LoadTargetEvents: can't get distance parameter for the given event");
                            }
                            else
                                Debug.Log("LoadTargetEvents: can't find element for event with the given oid");
                        }
                    }
                }

                _targetElementsEvents[targetObject] = elementsEventsMapping;
                // Targets without events store an empty array, so TriggerEvent finds none to run.
                _targetEvents[targetObject] = (Event[])target.Events?.Clone() ?? new Event[0];
            }
        }

        /// <summary>
        /// Gauges already added stay on the element objects, but when they fire they find no entry
        /// and run nothing.
        /// </summary>
        public void RemoveTargetEvents(GameObject targetObject)
        {
            _targetEvents.Remove(targetObject);
            _targetElementsEvents.Remove(targetObject);
        }

        public void RemoveAllTargetEvents()
        {
            _targetEvents.Clear();
            _targetElementsEvents.Clear();
        }

        /// <summary>
        /// A null elementObject fires target events; otherwise the element's oid from
        /// ElementMetaData selects its events. Before the handler runs, each matching action gets
        /// the event type written into its Params dictionary, which is shared with the model.
        /// </summary>
        public void TriggerEvent(GameObject targetObject, GameObject elementObject, EventType eventType, Event onlyEvent = null)
        {
            if (IsRunning)
            {

                // Target event triggering
                if (elementObject == null)
                {
                    Event[] events;
                    if (_targetEvents.TryGetValue(targetObject, out events))
                    {
                        foreach (Event evt in events)
                        {
                            if (evt.Type != eventType) continue;
                            evt.Action.Params["eventType"] = eventType;
                            ZenlatorActionHandler.Instance.Do(evt.Action, targetObject, elementObject);
                        }
                    }

                }

                // Element event triggering
                else
                {
                    Dictionary<string, Event[]> elementsEvents;
                    if (_targetElementsEvents.TryGetValue(targetObject, out elementsEvents))
                    {
                        ElementMetaData elementMetaData = elementObject.GetComponent<ElementMetaData>();
                        if (elementMetaData != null)
                        {
                            Event[] events;
                            if (elementsEvents.TryGetValue(elementMetaData.Data.Oid, out events))
                            {
                                foreach (Event evt in events)
                                {
                                    // onlyEvent narrows a proximity firing to the one event whose
                                    // gauge fired, while clicks pass null and run every matching
                                    // event.
                                    if (evt.Type != eventType || (onlyEvent != null && evt != onlyEvent)) continue;
                                    evt.Action.Params["eventType"] = eventType;
                                    ZenlatorActionHandler.Instance.Do(evt.Action, targetObject, elementObject);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fires Click only when the touch hits an element that has an owning target object.
        /// </summary>
        private bool CheckTargetClicks(Touch touch)
        {
            GameObject elementObject = ZenlatorTouchManager.Instance.GetTouchedTargetElement(touch);
            GameObject targetObject = elementObject?.FindOwnerTargetObject();

            if (elementObject != null && targetObject != null)
            {
                TriggerEvent(targetObject, elementObject, EventType.Click);
            }

            return false;
        }

        /// <summary>
        /// Forwards only when the gauge's direction matches the event's type, so an Enter from a
        /// gauge set up for ProximityExit is ignored.
        /// </summary>
        private bool CheckDistanceEvents(GameObject targetObject, GameObject elementObject, Event wantedEvent,
            DistanceGauge.Event detectedEvent)
        {

            if (detectedEvent == DistanceGauge.Event.Enter && wantedEvent.Type == EventType.ProximityEnter)
                TriggerEvent(targetObject, elementObject, EventType.ProximityEnter, wantedEvent);

            else if (detectedEvent == DistanceGauge.Event.Exit && wantedEvent.Type == EventType.ProximityExit)
                TriggerEvent(targetObject, elementObject, EventType.ProximityExit, wantedEvent);

            return false;
        }

        private Dictionary<GameObject, Event[]> _targetEvents;
        private Dictionary<GameObject, Dictionary<string, Event[]>> _targetElementsEvents;
    }
}
