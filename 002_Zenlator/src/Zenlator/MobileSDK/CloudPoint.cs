using UnityEngine;

namespace Zenlator.MobileSDK
{
    /// <summary>
    /// A point of the static cloud: the tracker's point id, its world position and its colour in the
    /// camera image.
    /// </summary>
    public struct CloudPoint
    {
        public ulong Identifier { get; set; }
        public Vector3 Position { get; set; }
        public Color32 Color { get; set; }
    }
}
