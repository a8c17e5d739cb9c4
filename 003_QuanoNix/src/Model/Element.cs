using System;

using UnityEngine;

using LitJson;

using QuanoNix.Util;

namespace QuanoNix.Model {
  /// <summary>
  /// Virtual entity, it can contain images, videos, 3D models or any other online content usually serialized in GLB file format. Due its nature, it must be anchored to something that allows our a device recognize a specific location in the physical realm.
  /// </summary>
  public class Element {
    
    /// <summary>
    /// Unique element Identifier.
    /// </summary>
    /// <value>Returns element's Oid.</value>
    [JsonAlias("oid")]
    public string Oid { get; private set; }
    /// <summary>
    /// Element Name.
    /// </summary>
    /// <value>Returns element's name.</value>
    [JsonAlias("name")]
    public string Name { get; private set; }
    /// <summary>
    /// Defines if element content must be shown when its anchored target is detected or not. Disabled elements wont be loaded.
    /// </summary>
    /// <value>Returns true if element is enabled, false if it is not..</value>
    [JsonAlias("enabled")]
    public bool Enabled { get; private set; }
    /// <summary>
    /// Type of element's content: 3D Object, Image, Video, Audio Only, Quality Overlay, Quality Label, YouTube Video or Web Page Preview.
    /// </summary>
    /// <value>Returns true element's type.</value>
    [JsonAlias("type")]
    public ElementType Type { get; private set; }
    /// <summary>
    /// Parent elements oid. When setting parent we're relating elements in order to create a dependency. For example, a parent visible/invisible property directly affects to its childs.
    /// </summary>
    /// <value>Returns parent's Oid.</value>
    [JsonAlias("parentOid")]
    public string ParentOid { get; private set; }
    /// <summary>
    /// Contains asset file information if exists.
    /// </summary>
    /// <value>Returns asset reference information.</value>
    [JsonAlias("asset")]
    public Asset Asset { get; private set; }
    /// <summary>
    /// Contains label attributes if element is a label.
    /// </summary>
    /// <value>Returns element's label.</value>
    [JsonAlias("label")]
    public Label Label { get; private set; }
    /// <summary>
    /// Element's events, define actions that occurs when some pre-defined conditions are met. Usually used to show a new webside or invoke our native JS.
    /// </summary>
    /// <value>Returns element's events.</value>
    [JsonAlias("events")]
    public Event[] Events { get; private set; }
    /// <summary>
    /// Element's datasheets.
    /// </summary>
    /// <value>Returns element's datasheets.</value>
    [JsonAlias("datasheets")]
    public Datasheet[] Datasheets { get; private set; }

    #region deprecated
    
    /// <summary>
    /// Video element's URL.
    /// </summary>
    /// <value>Returns element's video URL.</value>
    [Obsolete("This property is deprecated and will be deleted.")]
    [JsonAlias("video_url")]
    public string VideoUrl { get; private set; }
    /// <summary>
    /// Video play mode. When turned on video will be showed without picture.
    /// </summary>
    /// <value>Returns true element's video audio only is enabled, false otherwise.</value>
    [Obsolete("This property is deprecated and will be deleted.")]
    [JsonIgnore]
    public bool AudioOnly { get { return _audioOnly ?? false; } }

    #endregion

    /// <summary>
    /// Specifies if video must start to play when its anchored image target is detected.
    /// </summary>
    /// <value>Returns true element's video autoplay is enabled, false otherwise.</value>
    [JsonIgnore]
    public bool Autoplay { get { return _autoplay ?? false; } }
    /// <summary>
    /// Defines if this element must be treated as positional. Only elements with this property are available for virtual spatialization (3d virtualization).
    /// </summary>
    /// <value>Returns true element is positional, false otherwise.</value>
    [JsonIgnore]
    public bool Positional { get { return _positional ?? false; } }
    /// <summary>
    /// Specifies if a video o audio content must be played in a loop.
    /// </summary>
    /// <value>Returns true element's video or audio loop is enabled, false otherwise.</value>
    [JsonIgnore]
    public bool Loop { get { return _loop ?? false; } }
    /// <summary>
    /// Element's materials opacity / transparency.
    /// </summary>
    /// <value>Returns element's opacity in a [0.0-1.0 range].</value>
    [JsonIgnore]
    public float Opacity { get { return _opacity ?? 1.0f; } }
    /// <summary>
    /// tx is stored negated and Position flips it back. For example, position (2, 0, 5) is
    /// serialized as tx = -2, ty = 0, tz = 5.
    /// </summary>
    [JsonInclude, JsonAlias("tx")]
    private float _tx;
    [JsonInclude, JsonAlias("ty")]
    private float _ty;
    [JsonInclude, JsonAlias("tz")]
    private float _tz;
    /// <summary>
    /// Element's position (translation) from its anchored target.
    /// </summary>
    /// <value>Returns element's position.</value>
    [JsonIgnore]
    public Vector3 Position {
      // The getter and setter must negate X in the same way. Otherwise a read after a write would
      // mirror the element along X.
      get {
        return new Vector3(-_tx, _ty, _tz);
      }
      set {
        _tx = -value.x;
        _ty = value.y;
        _tz = value.z;
      }
    }
    [JsonInclude, JsonAlias("rx")]
    private float _rx;
    [JsonInclude, JsonAlias("ry")]
    private float _ry;
    [JsonInclude, JsonAlias("rz")]
    private float _rz;
    /// <summary>
    /// Element's rotation from its anchored target.
    /// </summary>
    /// <value>Returns element's rotation.</value>
    [JsonIgnore]
    public Vector3 Rotation {
      get {
        // Rotation is stored in the form produced by ConvertUnityEulerToThreejs, and the getter
        // converts it back. A set followed by a get only returns the same angles while the two
        // converters stay inverse of each other.
        return MathUtils.ConvertThreejsEulerToUnity(new Vector3(_rx, _ry, _rz));
      }
      set {
        Vector3 rotation = MathUtils.ConvertUnityEulerToThreejs(value);
        _rx = rotation.x;
        _ry = rotation.y;
        _rz = rotation.z;
      }
    }
    [JsonInclude, JsonAlias("sx")]
    private float _sx;
    [JsonInclude, JsonAlias("sy")]
    private float _sy;
    [JsonInclude, JsonAlias("sz")]
    private float _sz;
    /// <summary>
    /// Element's scale from its anchored target.
    /// </summary>
    /// <value>Returns element's scale.</value>
    [JsonIgnore]
    public Vector3 Scale {
      // Scale is stored as is, with no axis flip. When sx, sy or sz is absent from the JSON, that
      // field keeps its default of 0.
      get {
        return new Vector3(_sx, _sy, _sz);
      }
      set {
        _sx = value.x;
        _sy = value.y;
        _sz = value.z;
      }
    }
    /// <summary>
    /// These are nullable so an absent key can be told apart from an explicit false. The public
    /// getters supply the defaults: false for the flags and 1.0 for opacity.
    /// </summary>
    [JsonInclude, JsonAlias("audio_only")]
    private bool? _audioOnly;
    [JsonInclude, JsonAlias("autoplay")]
    private bool? _autoplay;
    [JsonInclude, JsonAlias("positional")]
    private bool? _positional;
    [JsonInclude, JsonAlias("loop")]
    private bool? _loop;
    [JsonInclude, JsonAlias("opacity")]
    private float? _opacity;
  }
}
