using LitJson;
using UnityEngine;

namespace QuanoNix.Model {

  /// <summary>
  /// Indoor zone that describes a node in a 3D Space RTM route.
  /// </summary>
  public class TargetRouteNode {

    public TargetRouteNode() { }

    /// <summary>
    /// tx is negated on the way in, so the argument uses the same axis convention as Position.
    /// Passing tx = 3 makes Position.x read 3.
    /// </summary>
    internal TargetRouteNode(string oid, float tx, float ty, float tz) {
      Oid = oid;
      _tx = -tx;
      _ty = ty;
      _tz = tz;
    }

    [JsonInclude, JsonAlias("tx")]
    private float _tx;
    [JsonInclude, JsonAlias("ty")]
    private float _ty;
    [JsonInclude, JsonAlias("tz")]
    private float _tz;

    /// <summary>
    /// Unique indoor zone identifier.
    /// </summary>
    /// <value>Returns indoor zone's Oid.</value>
    [JsonAlias("oid")]
    public string Oid { get; private set; }
    /// <summary>
    /// Node name.
    /// </summary>
    /// <value>Returns scene name.</value>
    [JsonAlias("name")]
    public string Name { get; internal set; }
    /// <summary>
    /// Node's pretty display name. Used to show in navigation search fields etc.
    /// </summary>
    /// <value>Returns pretty name for node.</value>
    [JsonAlias("displayName")]
    public string DisplayName { get; internal set; }
    /// <summary>
    /// True if node can be used as a navigation destination. Labels are displayed as a destination option in UI if this property is true.
    /// </summary>
    /// <value>Returns true if the node is a label.</value>
    [JsonAlias("isDestination")]
    public bool IsDestination { get; internal set; }
    /// <summary>
    /// List of custom events that can apply to the node such as recompute routes, show a label, overlay a virtual content, etc.
    /// </summary>
    /// <value>Returns node's events.</value>
    [JsonAlias("events")]
    public Event[] Events { get; private set; }
    /// <summary>
    /// Position of the indoor zone within the current scene. It's a percentage value that's binded to current scene transform scale.
    /// </summary>
    /// <value>Returns node's position.</value>
    [JsonIgnore]
    public Vector3 Position {
      get {
        // Negating X again undoes the sign flip applied by the constructor and the setter.
        return new Vector3(-_tx, _ty, _tz);
      }
      internal set {
        _tx = -value.x;
        _ty = value.y;
        _tz = value.z;
      }
    }

    #region Override methods.

    public override bool Equals(object obj) {
      TargetRouteNode other = obj as TargetRouteNode;
      if (other != null) {
        // Nodes that have an Oid compare by Oid. Without one, a node is only equal to the same
        // instance.
        return Oid == null ? ReferenceEquals(this, other) : Oid == other.Oid;
      }

      return false;
    }

    public override int GetHashCode() {
      // The hash is taken from Oid so that nodes equal by Oid also hash equally in sets and
      // dictionaries.
      return Oid.GetHashCode();    
    }
    #endregion
  }
}
