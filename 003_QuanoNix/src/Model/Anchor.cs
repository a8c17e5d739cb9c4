using LitJson;
using UnityEngine;
using QuanoNix.Util;

namespace QuanoNix.Model {
  
  /// <summary>
  /// Especial element that describes a position in 3D Space. Used to join 3D scans in real time.
  /// </summary>
  public class Anchor {

    public Anchor() {}

    public Anchor(AnchorType type, string id, Vector3 position, Vector3 rotation) {
      AnchorId = id;
      Type = type;
      // X is stored negated, matching the negation in the Position getter. For example, position
      // (1, 2, 3) is stored as tx = -1, ty = 2, tz = 3 and read back as (1, 2, 3).
      _tx = -position.x;
      _ty = position.y;
      _tz = position.z;
      // Rotation is stored in the form produced by ConvertUnityEulerToThreejs. The Rotation getter
      // reverses it with ConvertThreejsEulerToUnity.
      Vector3 euler = MathUtils.ConvertUnityEulerToThreejs(rotation);
      _rx = euler.x;
      _ry = euler.y;
      _rz = euler.z;
    }

    /// <summary>
    /// Unique identifier from 3D Cloud Anchor.
    /// </summary>
    /// <value>Returns anchor's Id.</value>
    [JsonAlias("anchorId")]
    public string AnchorId { get; private set; }
    /// <summary>
    /// The platform of the 3D cloud anchor.
    /// </summary>
    /// <value>Returns anchor's type.</value>
    [JsonAlias("type")]
    public AnchorType Type { get; private set; }
    [JsonInclude, JsonAlias("tx")]
    private float _tx;
    [JsonInclude, JsonAlias("ty")]
    private float _ty;
    [JsonInclude, JsonAlias("tz")]
    private float _tz;
    /// <summary>
    /// Anchor's position (translation) from its anchored target.
    /// </summary>
    /// <value>Returns anchor's position.</value>
    [JsonIgnore]
    public Vector3 Position {
      get {
        // Negating X again undoes the sign flip applied when it was stored.
        return new Vector3(-_tx, _ty, _tz);
      }
    }
    [JsonInclude, JsonAlias("rx")]
    private float _rx;
    [JsonInclude, JsonAlias("ry")]
    private float _ry;
    [JsonInclude, JsonAlias("rz")]
    private float _rz;
    /// <summary>
    /// Anchor's rotation from its anchored target.
    /// </summary>
    /// <value>Returns anchor's rotation.</value>
    [JsonIgnore]
    public Vector3 Rotation {
      get {
        return MathUtils.ConvertThreejsEulerToUnity(new Vector3(_rx, _ry, _rz));
      }
    }
  }
}
