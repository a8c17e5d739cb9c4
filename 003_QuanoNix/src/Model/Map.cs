using LitJson;

namespace QuanoNix.Model {

  /// <summary>
  /// 2D Map info.
  /// </summary>
  public class Map {

    /// <summary>
    /// Unique map's Identifier.
    /// </summary>
    /// <value>Returns map's Oid.</value>
    [JsonAlias("oid")]
    public string Oid { get; private set; }
    /// <summary>
    /// Map's name.
    /// </summary>
    /// <value>Returns map's name.</value>
    [JsonAlias("name")]
    public string Name { get; private set; }
    /// <summary>
    /// Parent project (read only).
    /// </summary>
    /// <value>Returns map's project.</value>
    [JsonAlias("project")]
    public Project Project { get; private set; }
    /// <summary>
    /// List of map's places (read only).
    /// </summary>
    /// <value>Returns map's places.</value>
    [JsonAlias("places")]
    public Place[] Places { get; private set; }
  }

  /// <summary>
  /// Point of interes inside a Map.
  /// </summary>
  public class Place {

    /// <summary>
    /// Unique place's Identifier.
    /// </summary>
    /// <value>Returns place's Oid.</value>
    [JsonAlias("oid")]
    public string Oid { get; private set; }
    /// <summary>
    /// Place's name.
    /// </summary>
    /// <value>Returns place's name.</value>
    [JsonAlias("name")]
    public string Name { get; private set; }
    /// <summary>
    /// Place's coordinates.
    /// </summary>
    /// <value>Returns place's location.</value>
    [JsonAlias("location")]
    public Location Location { get; private set; }
    /// <summary>
    /// Place's height.
    /// </summary>
    /// <value>Returns place's altitude.</value>
    [JsonAlias("altitude")]
    public float Altitude { get; private set; }
  }

  /// <summary>
  /// Geographic info
  /// </summary>
  public class Location {

    /// <summary>
    /// Latitude coordinate.
    /// </summary>
    /// <value>Returns location's latitude.</value>
    [JsonAlias("lat")]
    public float Latitude { get; private set; }
    /// <summary>
    /// Longitude coordinate.
    /// </summary>
    /// <value>Returns location's longitude.</value>
    [JsonAlias("lng")]
    public float Longitude { get; private set; }
  }
}
