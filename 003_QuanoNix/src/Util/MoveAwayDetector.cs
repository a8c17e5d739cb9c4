using UnityEngine;

namespace QuanoNix.Util
{
    /// <summary>
    /// While detecting, keeps the closest distance from this object to Target and raises
    /// OnMoveAwayEvent once when Target gets more than Tolerance farther than that; StartDetection
    /// arms it again. Nothing is raised while disabled.
    /// </summary>
    public class MoveAwayDetector : MonoBehaviour
    {
        public enum Mode
        {
            Distance3D,
            /// <summary>Horizontal distance only: the difference in height is ignored.</summary>
            Distance2D
        }

        private bool _detecting;
        private double _closestDistance;

        public EventSubscriptor OnMoveAwayEvent { get; set; } = new EventSubscriptor();

        public Transform Target { get; set; }

        public double Tolerance { get; set; }

        public Mode DistanceMode { get; set; }

        public void StartDetection()
        {
            _detecting = true;
            _closestDistance = double.MaxValue;
        }

        public void StopDetection()
        {
            _detecting = false;
        }

        private void Update()
        {
            if (!_detecting || Target == null)
            {
                return;
            }

            Vector3 offset = Target.position - transform.position;
            if (DistanceMode == Mode.Distance2D)
            {
                offset.y = 0f;
            }

            double distance = offset.magnitude;
            if (distance < _closestDistance)
            {
                _closestDistance = distance;
            }
            else if (distance > _closestDistance + Tolerance)
            {
                _detecting = false;
                OnMoveAwayEvent.Invoke();
            }
        }
    }
}
