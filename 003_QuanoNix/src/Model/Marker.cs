using LitJson;

namespace QuanoNix.Model {

  /// <summary>
  /// Image that can be recognized by the SDK in order to overlay virtual content above it.
  /// </summary>
  public class Marker {

    /// <summary>
    /// Unique marker's Identifier..
    /// </summary>
    /// <value>Returns marker's Oid.</value>
    [JsonAlias("oid")]
    public string Oid { get; private set; }
    /// <summary>
    /// Full resolution marker name.
    /// </summary>
    /// <value>Returns marker's name.</value>
    [JsonAlias("name")]
    public string Name { get; private set; }
    /// <summary>
    /// Possible values: raw, resized, full.
    /// </summary>
    /// <value>Returns marker's quality.</value>
    [JsonAlias("quality")]
    public string Quality { get; private set; }
    /// <summary>
    /// Parent project (read only).
    /// </summary>
    /// <value>Returns marker's project information.</value>
    [JsonAlias("project")]
    public Project Project { get; private set; }
    /// <summary>
    /// Width and height are read from the JSON as doubles. Nothing here derives them from Size or
    /// checks them against it.
    /// </summary>
    [JsonAlias("width")]
    public double Width { get; private set; }
    [JsonAlias("height")]
    public double Height { get; private set; }
    /// <summary>
    /// Asset reference for the marker image. It stays null when the JSON has no asset key.
    /// </summary>
    [JsonAlias("asset")]
    public Asset Asset { get; private set; }
    /// <summary>
    /// Estimated distance from where marker content must be shown.
    /// </summary>
    /// <value>Returns camera distance.</value>
    [JsonAlias("size")]
    public int Size { get; private set; }
  }
}
