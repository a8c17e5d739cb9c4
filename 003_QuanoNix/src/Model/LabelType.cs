/*
 * Label background shapes: square corners, rounded corners, or a circle.
 */
namespace QuanoNix.Model
{
  public enum LabelType
  {
    Rect = 0,
    RoundedRect = 1,
    Circle = 2
  }
}
