using System.Collections.Generic;

using LitJson;

using QuanoNix.Util;

namespace QuanoNix.Model {

  /// <summary>
  /// Container with no values that specifies datasheet pattern.
  /// </summary>
  public class Template {

    [JsonInclude, JsonAlias("template")]
    private JsonData _template;
    [JsonIgnore]
    private Dictionary<string, object> _templateDict;

    /// <summary>
    /// Unique template Identifier.
    /// </summary>
    /// <value>Returns template's Oid.</value>
    [JsonAlias("oid")]
    public string Oid { get; private set; }
    /// <summary>
    /// Template name.
    /// </summary>
    /// <value>Returns template's name.</value>
    [JsonAlias("name")]
    public string Name { get; private set; }
    /// <summary>
    /// ISO timestamp that tell us when this template was created on Zenlator system (read only).
    /// </summary>
    /// <value>Returns template's creation date.</value>
    [JsonAlias("created")]
    public string Created { get; private set; }
    /// <summary>
    /// ISO timestamp that tell us when this template was created on Zenlator system.
    /// </summary>
    /// <value>Returns template's last update date.</value>
    [JsonAlias("updated")]
    public string Updated { get; private set; }
    /// <summary>
    /// True if is a global template.
    /// </summary>
    /// <value>Returns true is is a global template, false otherwise.</value>
    [JsonAlias("global")]
    public bool Global { get; private set; }
    /// <summary>
    /// Template structure in serialized format (read only).
    /// </summary>
    /// <value>Returns templates raw structure.</value>
    [JsonIgnore]
    public Dictionary<string, object> Content {
      get {
        // Built once on first read and cached. Every call returns the same dictionary instance, so
        // changes made by a caller persist.
        if (_templateDict == null) {
          _templateDict = new Dictionary<string, object>();
          // Same flattening as Datasheet.Content: each entry of the template list is an object,
          // and its keys are merged into one dictionary. A key repeated across entries makes Add
          // throw ArgumentException.
          foreach (JsonData jData in _template) {
            foreach (KeyValuePair<string, JsonData> entry in jData) {
              _templateDict.Add(entry.Key, JsonUtils.ParseJsonData(entry.Value));
            }
          }
        }

        return _templateDict;
      }
    }
  }
}
