using LitJson;

namespace QuanoNix.Model
{
  /// <summary>
  /// Target Type
  /// </summary>
  public enum TargetType
  {
    /// <summary>
    /// Numbers are fixed explicitly so that serialized values keep their meaning.
    /// </summary>
    Surface = 0,
    Marker = 1,
    Space = 2,
    QR = 3
  }
}
