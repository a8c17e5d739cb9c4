using System;

using LitJson;

using Jose;

namespace QuanoNix.Model {

  /// <summary>
  /// Represents an online project with act as a dataset containing targets, channels, contents and tracks.
  /// </summary>
  public class Project {
    
    /// <summary>
    /// Uique project identifier.
    /// </summary>
    /// <value>Returns project's identifier.</value>
    [JsonAlias("oid")]
    public string Oid { get; private set; }
    /// <summary>
    /// Project's name.
    /// </summary>
    /// <value>Returns project's name.</value>
    [JsonAlias("name")]
    public string Name { get; private set; }
    /// <summary>
    /// Token used for app initialization.
    /// </summary>
    /// <value>Returns project's token.</value>
    [JsonAlias("token")]
    public string Token { get; private set; }
    /// <summary>
    /// Especial token used to manage project's published contents.
    /// </summary>
    /// <value>Returns project's public token.</value>
    [JsonAlias("publicToken")]
    public string PublicToken { get; private set; }
    /// <summary>
    /// ISO timestamp that tell us when this project was created on Zenlator system.
    /// </summary>
    /// <value>Returns project creation date.</value>
    [JsonAlias("created")]
    public string Created { get; private set; }
    /// <summary>
    /// ISO timestamp that tell us when this project was last updated on Zenlator system.
    /// </summary>
    /// <value>Returns project's last update date.</value>
    [JsonAlias("updated")]
    public string Updated { get; private set; }
    /// <summary>
    /// Kept as a raw string, like Created and Updated. Nothing in this class parses it.
    /// </summary>
    [JsonAlias("otfUpdated")]
    public string OtfUpdated { get; private set; }
    /// <summary>
    /// Type defines if project uses a single or multiple targets. Multitarget projects are also used to create interactive games and navigable spaces.
    /// </summary>
    /// <value>Returns project's type.</value>
    [JsonAlias("type")]
    public ProjectType Type { get; private set; }
    /// <summary>
    /// Some projects can have web deployments configuration enabled. This information is provided into this nested object.
    /// </summary>
    /// <value>Returns project's launchpad configuration.</value>
    [JsonAlias("launchPad")]
    public Launchpad Launchpad { get; private set; }
    /// <summary>
    /// Nullable so an absent key can be detected. When the key is missing, Shadows defaults to true
    /// and WorldTracking to false.
    /// </summary>
    [JsonInclude, JsonAlias("shadows")]
    private bool? _shadows;
    [JsonInclude, JsonAlias("worldTracking")]
    private bool? _worldTracking;
    /// <summary>
    /// Defines if the project must use world tracking (motion tracking) functionality.
    /// </summary>
    /// <value>Returns true world tracking is enabled, false otherwise.</value>
    [JsonIgnore]
    public bool WorldTracking { get { return _worldTracking ?? false; } }
    /// <summary>
    /// Specifies if the project contains any three-dimensional surface.
    /// </summary>
    /// <value>Returns true if the project contains any 3D surface, false otherwise.</value>
    [JsonAlias("hasSurfaces")]
    public bool HasSurfaces { get; private set; }
    /// <summary>
    /// Specifies if the project contains any 2D image (marker).
    /// </summary>
    /// <value>Returns true if the project contains any 2D marker, false otherwise.</value>
    [JsonAlias("hasMarkers")]
    public bool HasMarkers { get; private set; }
    /// <summary>
    /// Specifies if the project contains any RTM space (navigable 3D space).
    /// </summary>
    /// <value>Returns true if the project contains any navigable space, false otherwise.</value>
    [JsonAlias("hasSpaces")]
    public bool HasSpaces { get; private set; }
    /// <summary>
    /// Specifies if any target has a QR code to display.
    /// </summary>
    /// <value>Returns true if any target has a QR code, false otherwise.</value>
    [JsonAlias("hasQRCodes")]
    public bool HasQRCodes { get; private set; }
    /// <summary>
    /// Defines if the project must capture and calculate lighting information of physical scene in order to produce virtual shadows affected by it.
    /// </summary>
    /// <value>Returns true shadows are enabled, false otherwise.</value>
    [JsonIgnore]
    public bool Shadows { get { return _shadows ?? true; } }
    /// <summary>
    /// Project level datasheets (global datasheet)
    /// </summary>
    /// <value>Returns project datasheets.</value>
    [JsonAlias("datasheets")]
    public Datasheet[] Datasheets { get; private set; }

    /// <summary>
    /// Checks if the user have publishing permissions.
    /// </summary>
    /// <returns><c>true</c>, if user have publishing permission, <c>false</c> otherwise.</returns>
    /// <param name="token">Token.</param> 
    public bool CheckUserIsOwner(string token) {
      // With no public token there is nothing to compare against, so any caller counts as owner.
      if (PublicToken != null) {
        // Both tokens are decoded to their payloads and mapped to TokenPayload. A malformed token
        // can make the decode or the mapping throw.
        TokenPayload payload = JsonMapper.ToObject<TokenPayload>(JWT.Payload(token));
        TokenPayload publicPayload = JsonMapper.ToObject<TokenPayload>(JWT.Payload(PublicToken));

        // Ownership depends only on equal userId values. Role is not consulted.
        return payload.UserId == publicPayload.UserId;
      }

      return true;
    }
  }

  /// <summary>
  /// Project with its targets embedded. Being internal, it can only be used as a deserialization
  /// target inside this assembly.
  /// </summary>
  internal class OfflineProject : Project {
    /// <summary>
    /// Project's targets (read only).
    /// </summary>
    /// <value>Returns targets.</value>
    [JsonAlias("targets")]
    public Target[] Targets { get; private set; }
  }
}
