using LitJson;

using System.Collections.Generic;

using QuanoNix.Util;

namespace QuanoNix.Model {
  
  /// <summary>
  /// Data that specifies visual an behaviour properties for all contents based in a common datasheet
  /// </summary>
  public class Datasheet {

    /// <summary>
    /// Cache for Content. It stays null until Content is first read.
    /// </summary>
    [JsonIgnore]
    private Dictionary<string, object> _contentDict;

    /// <summary>
    /// Unique datasheet Identifier
    /// </summary>
    /// <value>Returns datasheet's Oid.</value>
    [JsonAlias("oid")]
    public string Oid { get; private set; }
    /// <summary>
    /// Name for this datasheet
    /// </summary>
    /// <value>Returns datasheet's name.</value>
    [JsonAlias("name")]
    public string Name { get; private set; }
    /// <summary>
    /// ISO timestamp that tell us when this datasheet was created on Zenlator system (read only).
    /// </summary>
    /// <value>Returns datasheet creation date.</value>
    [JsonAlias("created")]
    public string Created { get; private set; }
    /// <summary>
    /// ISO timestamp that tell us when this datasheet was last updated on Zenlator system (read only).
    /// </summary>
    /// <value>Returns datasheet update date.</value>
    [JsonAlias("updated")]
    public string Updated { get; private set; }
    /// <summary>
    /// Datasheet's template that specifies the pattern used to show datasheet data (read only).
    /// </summary>
    /// <value>Returns datasheet's template.</value>
    [JsonAlias("template")]
    public Template Template { get; private set; }
    [JsonInclude, JsonAlias("content")]
    private JsonData _content;
    /// <summary>
    /// Datasheet's values in serialized format (read only).
    /// </summary>
    /// <value>Returns datasheet's raw content.</value>
    [JsonIgnore]
    public Dictionary<string, object> Content {
      get {
        // Built once and cached, so later changes to _content are not reflected. A null _content
        // gives an empty dictionary, not null.
        if (_contentDict == null) {
          _contentDict = new Dictionary<string, object>();
          if (_content != null) {
            // _content is walked as a list of objects, and every object's keys are merged into one
            // flat dictionary. A key repeated across entries makes Add throw ArgumentException.
            foreach (JsonData jData in _content) {
              foreach (KeyValuePair<string, JsonData> entry in jData) {
                _contentDict.Add(entry.Key, JsonUtils.ParseJsonData(entry.Value));
              }
            }
          }
        }

        return _contentDict;
      }
    }
  }
}
