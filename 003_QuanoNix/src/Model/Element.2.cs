namespace QuanoNix.Model
{
  /// <summary>
  /// Element type
  /// </summary>
  public enum ElementType
  {
    /// <summary>
    /// Explicit numbers keep serialized values stable.
    /// </summary>
    Object2D = 0,
    Image2D = Object2D,
    Object3D = 1,
    Label = 2,
    Audio = 3,
    Video = 4,
    Group = 5
  }
  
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

  public enum LabelType
  {
    Rect = 0,
    RoundedRect = 1,
    Circle = 2
  }
}
