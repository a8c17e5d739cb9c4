using System;
using System.Collections.Generic;

using LitJson;

using QuanoNix.Util;

namespace QuanoNix.Model {

  /// <summary>
  /// Element's interactivity property linked to another signal (tap on screen or detection of a physical anchor). When this event is triggered, it invokes a predefined action.
  /// </summary>
  public class Event {

    /// <summary>
    /// Cache for Params. It is filled on first read.
    /// </summary>
    [JsonIgnore]
    Dictionary<string, object> _paramsDict;

    /// <summary>
    /// Unique event identifier.
    /// </summary>
    /// <value>Returns event's Oid.</value>
    [JsonAlias("oid")]
    public string Oid { get; private set; }
    /// <summary>
    /// Type of event signal, usually tap on screen or physical anchor detection.
    /// </summary>
    /// <value>Returns event's type.</value>
    [JsonAlias("type")]
    public EventType Type { get; private set; }
    /// <summary>
    /// Type of action that, after signal detection, changes some of the app properties such as its target or overlay visibility, or Elements visibility.
    /// </summary>
    /// <value>Returns event's action.</value>
    [JsonAlias("action")]
    public Action Action { get; private set; }
    [JsonInclude, JsonAlias("params")]
    private JsonData _params = null;
    /// <summary>
    /// Event's custom params.
    /// </summary>
    /// <value>Returns event's params.</value>
    [JsonIgnore]
    public Dictionary<string, object> Params {
      get {
        // Parsed once and cached. If the parsed result is not a Dictionary<string, object>, the
        // cast yields null, so Params returns null and parsing is repeated on each read.
        if (_paramsDict == null) {
          _paramsDict = JsonUtils.ParseJsonData(_params) as Dictionary<string, object>;
        }
        return _paramsDict;
      }
    }
    /// <summary>
    /// Convenient getter to retrieve event param by key.
    /// </summary>
    /// <returns>True if key is found on Params Dictionary, false otherwise.</returns> 
    /// <param name="key">Param's key.</param>
    /// <param name="value">Param's value.</param>
    /// <typeparam name="T">Param's type.</typeparam>
    public bool GetParam<T>(string key, out T value) {
      // Returns false both when Params is null and when the key is absent.
      if (Params != null && Params.TryGetValue(key, out object valueObj)) {
        // Convert.ChangeType throws when the stored value cannot become T. For example, the string
        // "abc" requested as int throws FormatException.
        value = (T)Convert.ChangeType(valueObj, typeof(T));
        return true;
      }

      // value is default(T) on every false return.
      value = default(T);
      return false;
    }
  }
}
