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
    Object3D = 1,
    Label = 2,
    Audio = 3,
    Video = 4,
    Group = 5
  }
}
