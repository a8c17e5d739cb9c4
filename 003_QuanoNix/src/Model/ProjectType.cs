namespace QuanoNix.Model
{
  /// <summary>
  /// Project type
  /// </summary>
  public enum ProjectType
  {
    /// <summary>
    /// Explicit numbers keep serialized values stable.
    /// </summary>
    Targets = 0,
    Spaces = 1,
    Maps = 2
  }
}
