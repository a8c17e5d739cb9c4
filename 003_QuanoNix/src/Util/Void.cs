namespace QuanoNix.Util
{
    /// <summary>
    /// Payload type of events that carry none; only null is passed.
    /// </summary>
    public sealed class Void
    {
        private Void()
        {
        }
    }
}
