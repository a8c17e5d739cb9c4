using LitJson;

namespace QuanoNix.Model
{
  /// <summary>
  /// Anchor type
  /// </summary>
  public enum AnchorType
  {
    /// <summary>
    /// Explicit numbers keep serialized values stable.
    /// </summary>
    Auto = 0,
    User = 1
  }
}
