using LitJson;

namespace QuanoNix.Model {

  /// <summary>
  /// Represents an anchor or a context where virtual content can be overlaid. It can contain elements, labels, tracks or sound playlists. Every Project can contain multiple targets but at least one in order to be able to load the project and initialize it when its more similar related image is detected.
  /// </summary>
  /// <seealso cref="Project"/>
  public class Target {
    
    /// <summary>
    /// Unique target Identifier.
    /// </summary>
    /// <value>Returns target's Oid.</value>
    [JsonAlias("oid")]
    public string Oid { get; private set; }
    /// <summary>
    /// Target's name.
    /// </summary>
    /// <value>Returns target's name.</value>
    [JsonAlias("name")]
    public string Name { get; private set; }
    /// <summary>
    /// Defines the target type.
    /// </summary>
    /// <value>Returns target's type.</value>
    [JsonAlias("type")]
    public TargetType Type { get; private set; }
    /// <summary>
    /// Parent project (read only).
    /// </summary>
    /// <value>Returns parent project.</value>
    [JsonAlias("project")]
    public Project Project { get; private set; }
    /// <summary>
    /// List of elements.
    /// </summary>
    /// <value>Returns target's elements.</value>
    [JsonAlias("elements")]
    public Element[] Elements { get; private set; }
    /// <summary>
    /// List of global events.
    /// </summary>
    /// <value>Returns target's events.</value>
    [JsonAlias("events")]
    public Event[] Events { get; private set; }
    /// <summary>
    /// Customized cubemap for lighting and reflections (read only).
    /// </summary>
    /// <value>Returns target's cubemap asset.</value>
    [JsonAlias("cubemap")]
    public Asset Cubemap { get; private set; }
    /// <summary>
    /// List of datasheets (read only).
    /// </summary>
    /// <value>Returns target's datasheets.</value>
    [JsonAlias("datasheets")]
    public Datasheet[] Datasheets { get; private set; }
    /// <summary>
    /// Pattern info if target if a 2D marker.
    /// </summary>
    /// <value>Returns target's marker information.</value>
    [JsonAlias("marker")]
    public Marker Marker { get; private set; }
    /// <summary>
    /// Real Time Mapping space information if target is a 3D space.
    /// </summary>
    /// <value>Returns target's RTM space information.</value>
    [JsonAlias("spaceScene")]
    public SpaceScene Space { get; private set; }
    /// <summary>
    /// QR Code information if QR Code option is enabled.
    /// </summary>
    /// <value>Returns target's QR Code information.</value>
    [JsonAlias("qrScene")]
    public QRScene QRScene { get; private set; }
    /// <summary>
    /// RTM space's map nodes (read only).
    /// </summary>
    /// <value>Returns target's RTM map nodes.</value>
    [JsonAlias("nodes")]
    public TargetRouteNode[] RouteNodes { get; private set; }
    /// <summary>
    /// RTM space's map ways (read only).
    /// </summary>
    /// <value>Returns target's RTM map ways.</value>
    [JsonAlias("ways")]
    public TargetRouteWay[] RouteWays { get; private set; }
  }
}
