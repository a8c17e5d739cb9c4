// Stand-in for the cakeslice outline effect: the camera effect and the outlined renderers keep their settings; nothing is drawn.
using UnityEngine;

namespace cakeslice
{
    /// <summary>On a camera: draws the outlines of the objects that carry an Outline.</summary>
    public class OutlineEffect : MonoBehaviour
    {
        public Color lineColor0 = new Color(1f, 0f, 0f, 1f);
        public float fillAmount = 0.2f;
        public float lineThickness = 1.25f;
        public bool cornerOutlines;
    }

    /// <summary>On an object with a renderer: marks it to be outlined.</summary>
    public class Outline : MonoBehaviour
    {
    }
}
