using LitJson;

using UnityEngine;

using QuanoNix.Util;

namespace QuanoNix.Model {
  
  /// <summary>
  /// Text overlaid in 2D or 3D spaces.
  /// </summary>
  public class Label {

    /// <summary>
    /// Defaults used when the JSON has no color key. The values are read as HTML color strings.
    /// </summary>
    [JsonInclude, JsonAlias("foregroundColor")]
    private string _foregroundColor = "#FFFFFF";
    [JsonInclude, JsonAlias("backgroundColor")]
    private string _backgroundColor = "#000000";

    /// <summary>
    /// Unique identifier.
    /// </summary>
    /// <value>Returns label's Oid.</value>
    [JsonAlias("oid")]
    public string Oid { get; private set; }
    /// <summary>
    /// Label's type. Type RTM Point is only available in RTM spaces and Labels with iType 360 in 360 spaces.
    /// </summary>
    /// <value>Returns label's type.</value>
    [JsonAlias("type")]
    public LabelType Type { get; private set; }
    /// <summary>
    /// Label's prefixed content.
    /// </summary>
    /// <value>Returns label's text.</value>
    [JsonAlias("text")]
    public string Text { get; private set; }
    /// <summary>
    /// Text color.
    /// </summary>
    /// <value>Returns label's foreground color in hexadecimal format.</value>
    [JsonIgnore]
    public Color ForegroundColor { get {
        // A string that cannot be parsed falls back to white instead of throwing.
        if (ColorUtility.TryParseHtmlString(_foregroundColor, out Color color)) {
          return color;
        }
        return Color.white;
      }
    }
    /// <summary>
    /// Text background color.
    /// </summary>
    /// <value>Returns label's background color in hexadecimal format.</value>
    [JsonIgnore]
    public Color BackgroundColor { get {
        // A string that cannot be parsed falls back to black.
        if (ColorUtility.TryParseHtmlString(_backgroundColor, out Color color)) {
          return color;
        }
        return Color.black;
      }
    }
  }
}
