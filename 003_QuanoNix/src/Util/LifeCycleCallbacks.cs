/*
 * Relays the engine's five life cycle messages for its object, as Event values, to
 * LifeCycleSubscriptor's subscribers, so code outside components can react to them.
 */
using UnityEngine;

namespace QuanoNix.Util
{
    /// <summary>
    /// Lets plain code listen to the life cycle messages of the object it is added to.
    /// </summary>
    public class LifeCycleCallbacks : MonoBehaviour
    {
        public enum Event
        {
            Awake,
            Start,
            OnEnable,
            OnDisable,
            OnDestroy
        }

        public EventSubscriptor<Event> LifeCycleSubscriptor { get; set; } = new EventSubscriptor<Event>();

        /// <summary>
        /// On an active object AddComponent runs Awake and OnEnable at once, so subscribers added
        /// afterwards miss both.
        /// </summary>
        private void Awake()
        {
            LifeCycleSubscriptor.Invoke(Event.Awake);
        }

        private void Start()
        {
            LifeCycleSubscriptor.Invoke(Event.Start);
        }

        private void OnEnable()
        {
            LifeCycleSubscriptor.Invoke(Event.OnEnable);
        }

        private void OnDisable()
        {
            LifeCycleSubscriptor.Invoke(Event.OnDisable);
        }

        private void OnDestroy()
        {
            LifeCycleSubscriptor.Invoke(Event.OnDestroy);
        }
    }
}
