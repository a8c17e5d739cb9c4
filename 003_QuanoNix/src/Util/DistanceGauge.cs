using UnityEngine;

namespace QuanoNix.Util
{
    /// <summary>
    /// Watches the distance from this object to Target every frame and raises Enter when it comes
    /// within DistanceTrigger, Exit when it goes back beyond it. Nothing is raised while disabled.
    /// </summary>
    public class DistanceGauge : MonoBehaviour
    {
        public enum Mode
        {
            Distance3D,
            /// <summary>Horizontal distance only: the difference in height is ignored.</summary>
            Distance2D
        }

        public enum Event
        {
            Enter,
            Exit
        }

        private bool _inside;

        public EventSubscriptor<Event> OnDistanceEvent { get; set; } = new EventSubscriptor<Event>();

        public double DistanceTrigger { get; set; }

        public Transform Target { get; set; }

        public Mode DistanceMode { get; set; }

        private void Update()
        {
            if (Target == null)
            {
                return;
            }

            Vector3 offset = Target.position - transform.position;
            if (DistanceMode == Mode.Distance2D)
            {
                offset.y = 0f;
            }

            bool inside = offset.magnitude <= DistanceTrigger;
            if (inside != _inside)
            {
                _inside = inside;
                OnDistanceEvent.Invoke(inside ? Event.Enter : Event.Exit);
            }
        }
    }
}
