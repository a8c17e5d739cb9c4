namespace QuanoNix.Model
{
  /// <summary>
  /// Event type
  /// </summary>
  public enum EventType
  {
    /// <summary>
    /// There is no value 1, so values after Click are not contiguous.
    /// </summary>
    Click = 0,
    MediaFinish = 2,
    ProximityEnter = 3,
    ProximityExit = 4,
    OnSceneLoad = 5
  }
}
