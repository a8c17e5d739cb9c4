using UnityEngine;
using UnityEngine.XR.ARFoundation;

namespace Zenlator.MobileSDK
{
    /// <summary>
    /// A surface hit: where it was hit, the surface normal and an in-plane direction to face.
    /// </summary>
    public class PlaneInfo
    {
        public Vector3 Position { get; set; }
        public Vector3 Normal { get; set; }
        public Vector3 Orientation { get; set; }

        /// <summary>
        /// The tracked plane that was hit; null for the gyroscope's virtual floor.
        /// </summary>
        public ARPlane Plane { get; set; }

        /// <summary>
        /// Looks along Orientation with Normal as up.
        /// </summary>
        public Quaternion Rotation => Quaternion.LookRotation(Orientation, Normal);
    }
}
