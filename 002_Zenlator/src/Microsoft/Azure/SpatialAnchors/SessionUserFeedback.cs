/*
 * Lists session feedback reasons; the nonzero values are the distinct bits 1, 2 and 4.
 */
namespace Microsoft.Azure.SpatialAnchors
{
    public enum SessionUserFeedback
    {
        None = 0,
        NotEnoughMotion = 1,
        MotionTooQuick = 2,
        NotEnoughFeatures = 4
    }
}
