/*
 * Builds the markers for a route of TargetRouteNode positions under a root object and moves the
 * player along them one element at a time. The constructor trims close start and end nodes and
 * creates a node marker per route node, using the end prefab for the last one. It also places
 * evenly spaced arrows between nodes so that no gap exceeds MaxDistanceBetweenElements, and stores
 * everything in _elements in walking order. Only the element right after the last one reached
 * tracks arrival and ignoring. OnArrive moves that window forward, reveals the next few elements
 * and raises the node and finish callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoNix.Model;
using UnityEngine;

namespace QuanoNix.UI
{
    public class RoutePath : IDisposable
    {
        public class Config
        {
            public GameObject NodePrefab { get; set; }
            public GameObject EndNodePrefab { get; set; }
            public GameObject ArrowPrefab { get; set; }
            public Transform Player { get; set; }
            public float MaxDistanceBetweenElements { get; set; }
            public float DistanceTrigger { get; set; }
            public float DistanceVisibleTrigger { get; set; }
            public float DistanceIgnoringTolerance { get; set; }

            public int NextStepsVisibleCount { get; set; }
        }
        
        /// <summary>
        /// Arrows and nodes are interleaved in route order, such as node0, arrow, arrow, node1, and
        /// these indices decide the arrival order.
        /// </summary>
        private readonly List<RouteElement> _elements = new List<RouteElement
        >();

        private Config _config;
        /// <summary>
        /// Index in _elements of the last element reached. It starts at 0 because element 0 is
        /// route node 0, which counts as already reached.
        /// </summary>
        private int _lastArrive;
        private TargetRouteNode[] _routeNodes;
        /// <summary>
        /// Index in _routeNodes of the last route node reached. It also starts at the first node
        /// and advances only on node arrivals.
        /// </summary>
        private int _lastNode;

        public System.Action OnRouteIgnored { get; set; }
        public Action<TargetRouteNode> OnRouteNodeArrive { get; set; }
        public Action<TargetRouteNode> OnRouteFinish { get; set; }

        public RoutePath(GameObject root, TargetRouteNode[] routeNodes, Config 
            config)
        {
             _config = config;
            
            // Regroup some close nodes and ignore too close final nodes
            if (routeNodes.Length > 2 && (Vector3.Distance(routeNodes[0]
                .Position, routeNodes[1].Position) < config.DistanceTrigger))
            {
                _routeNodes = routeNodes.Skip(1).ToArray();
            }

            _routeNodes = _routeNodes ?? routeNodes;
            // When the last two nodes are within DistanceTrigger, the second-to-last is removed
            // and the destination is kept. For example, four nodes keep indices 0, 1 and 3.
            if (_routeNodes.Length > 2 && (Vector3.Distance(_routeNodes[
                _routeNodes.Count() - 1].Position, _routeNodes[
                _routeNodes.Count() - 2].Position) < config.DistanceTrigger))
            {
                _routeNodes = _routeNodes.Where((node, index) => index !=
                    _routeNodes.Count() - 2).ToArray();
            }

            // Create routes
            for (int i = 0; i < _routeNodes.Length; i++)
            {
                var node = _routeNodes[i];

                // Create arrows if needed
                if (i > 0)
                {
                    var prevNode = _routeNodes[i - 1];
                    
                    // Create enough intermediate points to keep each section
                    // distance under the limit
                    int splits = 1;
                    while (Vector3.Distance(_routeNodes[i - 1].Position, node
                                .Position) / splits > config.MaxDistanceBetweenElements)
                    {
                        splits++;
                    }

                    if (splits > 1)
                    {
                        int arrows = splits - 1;
                        var increment = (node.Position - prevNode.Position) /
                                        splits;

                        for (int j = 1; j <= arrows; j++)
                        {
                            var newArrowObj = UnityEngine.Object.Instantiate
                                (config.ArrowPrefab, root.transform);
                            var newArrow = newArrowObj.GetComponent<RouteArrow>();
                            newArrow.DistanceTrigger = config.DistanceTrigger;
                            newArrow.DistanceVisibleTrigger = config.DistanceVisibleTrigger;
                            newArrow.Player = config.Player;
                            newArrow.OnArrive = () => { OnArrive(newArrow); };

                            // Positions are local to root, while LookRotation takes a world
                            // direction, which is why TransformDirection is used.
                            newArrow.transform.localPosition = prevNode.Position + increment * j;
                            newArrow.transform.rotation = Quaternion.LookRotation
                                (root.transform.TransformDirection(increment));
                            
                            _elements.Add(newArrow);
                        }
                    }
                }
                
                // Create node - check if it is last one
                bool isEnd = i == _routeNodes.Length - 1;
                var newNodeObj = UnityEngine.Object.Instantiate(isEnd ? config
                        .EndNodePrefab : config.NodePrefab,
                    root.transform);
                if (!String.IsNullOrEmpty(node.Name))
                {
                    newNodeObj.name = node.Name;
                }
                RouteElement newNode;
                if (isEnd)
                {
                    var endNode = newNodeObj.GetComponent<DestinationNode>();
                    endNode.Destination = node.DisplayName;
                    newNode = endNode;
                }
                else
                {
                    newNode = newNodeObj.GetComponent<RouteElement>();
                }

                newNode.DistanceTrigger = config.DistanceTrigger;
                newNode.DistanceVisibleTrigger = config.DistanceVisibleTrigger;
                newNode.Player = config.Player;
                newNode.OnArrive = () => { OnArrive(newNode, node); };

                newNodeObj.transform.localPosition = node.Position;

                // Every node except the last faces the next node, and the end node keeps its
                // prefab rotation.
                if (i < _routeNodes.Length - 1)
                {
                    var direction = (_routeNodes[i + 1].Position - node
                        .Position).normalized;
                    newNode.transform.rotation = Quaternion.LookRotation(
                        root.transform.TransformDirection(direction));
                }

                _elements.Add(newNode);
            }

            // Element 0 is shown and passive. Element 1 appears when near and is the only element
            // tracking arrival and ignoring. The rest stay hidden until OnArrive reveals them.
            for (int i = 0; i < _elements.Count; i++)
            {
                var element = _elements[i];
                if (i == 0)
                {
                    element.CurrentVisibility = RouteElement.Visibility
                        .AlwaysVisible;
                    element.EventsTracked = RouteElement.EventTracking.None;
                }
                else if (i == 1)
                {
                    element.CurrentVisibility =
                        RouteElement.Visibility.VisibleWhenNear;
                    element.EventsTracked = RouteElement.EventTracking.All;
                }
                else
                {
                    element.CurrentVisibility =
                        RouteElement.Visibility.KeepHidden;
                    element.EventsTracked = RouteElement.EventTracking.None;
                }

                element.IgnoreTolerance = config.DistanceIgnoringTolerance;
                element.OnIgnore = () => OnRouteIgnored?.Invoke();
            }
        }

        ~RoutePath()
        {
            Dispose();
        }

        public void Dispose()
        {
            // Elements whose GameObject is already destroyed compare equal to null under Unity's
            // equality and are skipped.
            _elements.ForEach(e =>
            {
                if (e != null)
                {
                    UnityEngine.Object.Destroy(e.gameObject);
                }
            });
            _elements.Clear();
        }

        /// <summary>
        /// Adds the straight distance from position to the next unreached route node to every
        /// remaining node-to-node segment; arrows lie on those segments and add nothing. With
        /// _lastNode 0, nodes at (0,0,0), (10,0,0) and (10,5,0), and position (4,0,0), the result
        /// is 6 + 5 = 11. Once the final node is reached, it returns 0.
        /// </summary>
        public float GetRemainingDistanceFrom(Vector3 position)
        {
            float distance = 0;

            // If it has not reached the end one ...
            if (_lastNode < _routeNodes.Length - 1)
            {
                int from = _lastNode + 1;
                distance = Vector3.Distance(position, _routeNodes[from].Position);
                for (int i = from + 1; i < _routeNodes.Length; i++)
                {
                    distance += Vector3.Distance(_routeNodes[i - 1].Position,
                        _routeNodes[i].Position);
                }
            }

            return distance;
        }
        
        private void OnArrive(RouteElement element,
            TargetRouteNode node = null)
        {
            var index = _elements.IndexOf(element);

            // We only consider arrive the first element just after the
            // last one we arrived to.
            if (index == _lastArrive + 1)
            {
                _lastArrive++;
                
                // In case it is a route node, we update visuals and call
                // route node arrive callback
                if (node != null)
                {
                    _lastNode++;
                    OnRouteNodeArrive?.Invoke(node);

                    // In case is last node, call the route finish callback
                    if (index == _elements.Count - 1)
                    {
                        OnRouteFinish?.Invoke(node);
                    }
                }

                // Disable this element events and set visible in background
                element.EventsTracked = RouteElement.EventTracking.None;
                element.CurrentVisibility = RouteElement.Visibility
                    .AlwaysVisible;

                // If it is not the last one, enable next element arrive event
                if (index + 1 < _elements.Count)
                {
                    _elements[index + 1].EventsTracked =
                        RouteElement.EventTracking.All;
                }

                // Make next steps visible
                int start = index + 1;
                int end = start + _config.NextStepsVisibleCount;
                for (int i = start; i < Math.Min(_elements.Count, end); i++)
                {
                    _elements[i].CurrentVisibility = RouteElement.Visibility
                        .VisibleWhenNear;
                }
            }
        }
    }
}
