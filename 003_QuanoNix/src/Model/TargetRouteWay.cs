using LitJson;
using UnityEngine;

namespace QuanoNix.Model {
  
  /// <summary>
  /// Navigation way that describes a pathway between two indoor zones.
  /// </summary>
  /// <see cref="TargetRouteNode"/>
  public class TargetRouteWay {

    public TargetRouteWay() { }

    public TargetRouteWay(string oid, TargetRouteNode node1, TargetRouteNode node2) {
      Oid = oid;
      Node1 = node1;
      Node2 = node2;
    }

    /// <summary>
    /// Unique navigation way identifier.
    /// </summary>
    /// <value>Returns navigation way Oid.</value>
    [JsonAlias("oid")]
    public string Oid { get; private set; }
    /// <summary>
    /// Parent route first node.
    /// </summary>
    /// <value>Returns parent's indoo zone information.</value>
    [JsonAlias("node1")]
    public TargetRouteNode Node1 { get; private set; }
    /// <summary>
    /// Parent route second node.
    /// </summary>
    /// <value>Returns childs's indoo zone information.</value>
    [JsonAlias("node2")]
    public TargetRouteNode Node2 { get; private set; }

    /// <summary>
    /// Distance between parent and child route in meters.
    /// </summary>
    /// <returns>Returns node distance.</returns>
    public float Distance() {
      // Straight-line distance between the two node positions. For example, (0, 0, 0) to (3, 4, 0)
      // gives 5. Both Node1 and Node2 must be set.
      return Vector3.Distance(Node1.Position, Node2.Position);
    }
  }
}
