using LitJson;

namespace QuanoNix.Model {
  
  /// <summary>
  /// RTM 3D Space information.
  /// </summary>
  public class SpaceScene {

    [JsonIgnore]
    private string _name;
    [JsonIgnore]
    private Anchor[] _anchors;
    /// <summary>
    /// Raw content object. Name and Anchors are extracted from it lazily.
    /// </summary>
    [JsonInclude, JsonAlias("content")]
    private JsonData _content;

    /// <summary>
    /// Unique scene's identifier.
    /// </summary>
    /// <value>Returns space's Oid.</value>
    [JsonAlias("oid")]
    public string Oid { get; private set; }
    /// <summary>
    /// Scene's name.
    /// </summary>
    /// <value>Returns space's name.</value>
    [JsonIgnore]
    public string Name {
      get {
        // Cached after the first successful read. If content has no string name, _name stays null
        // and the lookup repeats on every access.
        if (_name == null && _content != null && _content.IsObject) {
          JsonData nameJson = _content["name"];
          if (nameJson != null && nameJson.IsString) {
            _name = nameJson.GetString();
          }
        }

        return _name;
      }
    }
    /// <summary>
    /// Scene's anchors.
    /// </summary>
    /// <value>Returns space's anchors.</value>
    [JsonIgnore]
    public Anchor[] Anchors {
      get {
        if (_anchors == null && _content != null && _content.IsObject) {
          JsonData anchorsJson = _content["anchors"];
          if (anchorsJson != null && anchorsJson.IsArray) {
            // The array is turned back into JSON text so it maps onto Anchor through its JsonAlias
            // fields, including the negated tx.
            _anchors = JsonMapper.ToObject<Anchor[]>(anchorsJson.ToJson());
          }
        }

        return _anchors;
      }
    }
    /// <summary>
    /// ISO timestamp that tell us when this RTM Space scene was created on Zenlator system (read only).
    /// </summary>
    /// <value>Returns space's creation date.</value>
    [JsonAlias("created")]
    public string Created { get; private set; }
  }
}
