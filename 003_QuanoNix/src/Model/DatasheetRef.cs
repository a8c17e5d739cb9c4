using LitJson;

using System;

namespace QuanoNix.Model {
  
  /// <summary>
  /// Custom datasheet with visual an behaviour properties.
  /// </summary>
  public class DatasheetRef {

    /// <summary>
    /// Unknown also means "not resolved yet" to the ElementType getter.
    /// </summary>
    public enum DatasheetType {
      
      Unknown,
      Global,
      Space,
      SpaceElement

    };

    /// <summary>
    /// Wire values for element_type. When read, they are compared case-insensitively.
    /// </summary>
    private const string GlobalDatasheet = "GLOBAL";
    private const string SpaceDatasheet = "SPACE";
    private const string SpaceElementDatasheet = "SPACE ELEMENT";

    [JsonInclude]
    [JsonAlias("element_type")]
    private string _elementType;
    [JsonIgnore]
    private DatasheetType _type = DatasheetType.Unknown;

    /// <summary>
    /// Datasheet element's name.
    /// </summary>
    /// <value>Returns element name.</value>
    [JsonAlias("element_name")]
    public string ElementName { get; private set; }
    /// <summary>
    /// Datasheet container's name.
    /// </summary>
    /// <value>Returns container name.</value>
    [JsonAlias("container_name")]
    public string ContainerName { get; private set; }
    /// <summary>
    /// Datasheet project's name.
    /// </summary>
    /// <value>Returns project name.</value>
    [JsonAlias("project_name")]
    public string ProjectName { get; private set; }
    /// <summary>
    /// Datasheet's source template name that specifies the pattern used to show datasheet data.
    /// </summary>
    /// <value>Returns datasheet template's name.</value>
    [JsonAlias("template_name")]
    public string TemplateName { get; private set; }
    /// <summary>
    /// Datasheet Identifier.
    /// </summary>
    /// <value>Returns datasheet's Oid.</value>
    [JsonAlias("datasheet_id")]
    public string DatasheetId { get; private set; }
    /// <summary>
    /// ISO timestamp that tell us when this datasheet was last updated on Zenlator system.
    /// </summary>
    /// <value>Returns datasheet update date.</value>
    [JsonAlias("updated")]
    public string Updated { get; private set; }
    /// <summary>
    /// Datasheet's type.
    /// </summary>
    /// <value>Returns datasheet's type.</value>
    [JsonIgnore]
    public DatasheetType ElementType {
      get {
        // Resolved lazily from _elementType and then cached. A string matching none of the three
        // leaves _type as Unknown, so the comparison runs again on every read.
        if (_type == DatasheetType.Unknown) {
          if (_elementType.Equals(GlobalDatasheet, StringComparison.OrdinalIgnoreCase)) {
            _type = DatasheetType.Global;
          }
          else if (_elementType.Equals(SpaceDatasheet, StringComparison.OrdinalIgnoreCase)) {
            _type = DatasheetType.Space;
          }
          else if (_elementType.Equals(SpaceElementDatasheet, StringComparison.OrdinalIgnoreCase)) {
            _type = DatasheetType.SpaceElement;
          }
        }

        return _type;
      }
      set {
        _type = value;

        switch (_type) {
          case DatasheetType.Global: _elementType = GlobalDatasheet; break;
          case DatasheetType.Space: _elementType = SpaceDatasheet; break;
          case DatasheetType.SpaceElement: _elementType = SpaceElementDatasheet; break;
          // Unknown, or any other value, is written as GLOBAL. Because _type is then Unknown, the
          // next read re-resolves it from that string and reports Global.
          default: _elementType = GlobalDatasheet; break;
        }
      }
    }
  }
}
