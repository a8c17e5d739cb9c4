/*
 * Plans and shows a walking route from the main camera to the nearest reachable destination over a
 * graph of route nodes and ways. StartRoute stores the root object, ways and destinations, then
 * calls RecalculateRoute. That method converts the camera position into the root's local space,
 * asks GetRoute for a path to each destination, keeps the shortest by GetRouteLength and hands it
 * to BuildRoute, which creates a RoutePath. GetRoute narrows the ways to those connected to the
 * destination, links the user to the closest connected node and runs GetShortestPath. The stored
 * state is reused when RoutePath reports the route was ignored, and CancelRoute clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using QuanoNix.Model;
using QuanoNix.UI;
using QuanoNix.Util;

namespace QuanoNix.Service
{
    public class ZenlatorRouteService : SingletonBehaviour<ZenlatorRouteService>
    {
        // Re-calculated routes properties
        [SerializeField]
        private float _maxDistanceBetweenElements = .75f;
        [SerializeField]
        private float _distanceTrigger = .5f;
        [SerializeField]
        private float _distanceVisibleTrigger = 1.65f;
        [SerializeField]
        private float _distanceIgnoringTolerance = .25f;
        [SerializeField]
        private int _nextStepsVisibleCount = 2;

        // Route prefabs
        [SerializeField]
        private GameObject _arrowPrefab, _nodePrefab, _destinationPrefab;

        // Route information
        private GameObject _root;
        /// <summary>
        /// IsOnRoute and RouteRemainingDistance depend on this; RecalculateRoute disposes it and
        /// replaces it.
        /// </summary>
        private RoutePath _currentRoute;
        /// <summary>
        /// _root, _ways and _destinations are set together and cleared together, because a
        /// recalculation after leaving the route needs all three.
        /// </summary>
        private TargetRouteWay[] _ways;
        private TargetRouteNode[] _destinations;

        // Events
        public EventSubscriptor<TargetRouteNode> RouteFinishSubscriptor { get; set; } = new EventSubscriptor<TargetRouteNode>();
        public EventSubscriptor<TargetRouteNode> RecalculateRouteSubscriptor { get; set; } = new EventSubscriptor<TargetRouteNode>();

        // Public properties
        public bool IsOnRoute => _currentRoute != null;
        public TargetRouteNode CurrentDestination { get; private set; }

        /// <summary>
        /// Zero without a route. Otherwise it is measured from the camera in the root's local
        /// space, the same space RecalculateRoute uses for the user position.
        /// </summary>
        public float RouteRemainingDistance =>
            _currentRoute == null
                ? 0
                : _currentRoute.GetRemainingDistanceFrom(_root.transform.InverseTransformPoint(Camera.main.transform.position));

        // METHODS -------------------------------------------------------------------------------------------------
        #region public methods

        public bool StartRoute(GameObject root, Target target, TargetRouteNode destination)
        {
            return StartRoute(root, target, new TargetRouteNode[] { destination });
        }

        public bool StartRoute(GameObject root, Target target, TargetRouteNode[] destinations)
        {
            return StartRoute(root, target.RouteWays, destinations);
        }

        /// <summary>
        /// On failure the stored state is cleared, but any previous route was already disposed
        /// inside RecalculateRoute, so a failed start leaves no route running.
        /// </summary>
        public bool StartRoute(GameObject root, TargetRouteWay[] ways, TargetRouteNode[] destinations)
        {
            _root         = root;
            _ways         = ways;
            _destinations = destinations;

            if (!RecalculateRoute())
            {
                _root         = null;
                _ways         = null;
                _destinations = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a one-off destination at an arbitrary point and links it by one extra way to the
        /// nearest target node.
        /// </summary>
        public bool StartRoute(GameObject root, Target target, Vector3 destination, string destinationName)
        {
            // Get the closest node to the destination
            var closestNode = GetClosestNode(destination, target.RouteNodes);

            // Create an ephemeral destination node
            var destinationNode = new TargetRouteNode(
                null,
                destination.x,
                destination.y,
                destination.z
            );
            // GetRoute ignores nodes without IsDestination, so this flag is required for the point
            // to be routable.
            destinationNode.IsDestination = true;
            destinationNode.DisplayName = destinationName;

            // Add a route way from the closest node to the destination, if node found
            if (closestNode != null)
            {
                var wayToDestination = new TargetRouteWay(null, closestNode, destinationNode);
                // Append returns a new sequence that ToArray copies, so the target's own RouteWays
                // array is left unchanged.
                _ways = target.RouteWays.Append(wayToDestination).ToArray();
            }
            else
            {
                // With no target nodes there are no ways, and GetRoute falls back to a straight
                // two-node route from the user to the point.
                _ways = null;
            }

            // Obtain the route to the destination
            _root = root;
            _destinations = new TargetRouteNode[] { destinationNode };

            if (!RecalculateRoute())
            {
                _root = null;
                _ways = null;
                _destinations = null;
                return false;
            }

            return true;
        }

        public void CancelRoute()
        {
            _currentRoute?.Dispose();
            _currentRoute = null;

            _root         = null;
            _ways         = null;
            _destinations = null;
        }

        #endregion

        // AUXILIAR METHODS ----------------------------------------------------------------------------------------
        #region auxiliar methods

        private bool RecalculateRoute()
        {
            Debug.Log("DRG -> Recalculating route!");
            // Dispose current route
            _currentRoute?.Dispose();
            // The old route is dropped before searching, so if no destination is reachable
            // IsOnRoute becomes false.
            _currentRoute = null;

            // Get local user's position
            var userPosition = _root.transform.InverseTransformPoint(Camera.main.transform.position);

            TargetRouteNode[] route = null;
            float minLength = float.MaxValue;

            // Try to find a route to the closest destination
            foreach (var destination in _destinations)
            {
                var candidateRoute = GetRoute(userPosition, destination, _ways);
                var length = GetRouteLength(candidateRoute);

                // Unroutable destinations give Infinity and are skipped, and on equal lengths the
                // earlier destination wins. Lengths 4.2 and 3.1 choose the second.
                if (!float.IsInfinity(length) && length < minLength)
                {
                    minLength = length;
                    route = candidateRoute;
                }
            }

            // Null when no destination produced a route; BuildRoute then returns false.
            CurrentDestination = route?.Last();
            return BuildRoute(_root, route);
        }

        private bool BuildRoute(GameObject root, TargetRouteNode[] nodes)
        {
            if (nodes != null)
            {
                // Set initial route node to sit on the floor
                var firstOnFloor = nodes[0].Position;
                // The start node sits at camera height, so it takes the y of the next node to lie
                // on the same level. Each route from GetRoute has at least a user node and a
                // destination, so nodes[1] exists.
                firstOnFloor.y = nodes[1].Position.y;
                // A new node replaces the entry in the route array, which GetRoute created,
                // instead of changing the existing node.
                nodes[0] = new TargetRouteNode(nodes[0].Oid, firstOnFloor.x, firstOnFloor.y, firstOnFloor.z);

                // Create new route
                var routeConfig = new RoutePath.Config
                {
                    DistanceTrigger = _distanceTrigger,
                    DistanceVisibleTrigger = _distanceVisibleTrigger,
                    DistanceIgnoringTolerance = _distanceIgnoringTolerance,
                    MaxDistanceBetweenElements = _maxDistanceBetweenElements,
                    Player = Camera.main.transform,
                    ArrowPrefab = _arrowPrefab,
                    NodePrefab = _nodePrefab,
                    EndNodePrefab = _destinationPrefab,
                    NextStepsVisibleCount = _nextStepsVisibleCount
                };

                _currentRoute = new RoutePath(root, nodes, routeConfig);

                _currentRoute.OnRouteFinish = (node) =>
                {
                    RouteFinishSubscriptor?.Invoke(node);
                };

                // Leaving the route triggers a fresh search from the current camera position with
                // the stored ways and destinations. Subscribers then get the new
                // CurrentDestination, which is null if no route was found.
                _currentRoute.OnRouteIgnored = () =>
                {
                    RecalculateRoute();
                    RecalculateRouteSubscriptor?.Invoke(CurrentDestination);
                };

                return true;
            }

            return false;
        }

        private TargetRouteNode[] GetRoute(
            Vector3 origin,
            TargetRouteNode destination,
            TargetRouteWay[] ways
        )
        {
            // Only nodes flagged IsDestination can be routed to; any other destination yields
            // null, which GetRouteLength turns into Infinity.
            if (destination != null && destination.IsDestination)
            {
                var userStartNode = new TargetRouteNode(
                    null,
                    origin.x,
                    origin.y,
                    origin.z
                );

                List<TargetRouteNode> nodes = null;
                List<TargetRouteWay> nodeWays = null;

                if (ways != null)
                {
                    // Collects only the part of the graph connected to the destination, so the
                    // user is linked to a node from which the destination can be reached.
                    GetNodesConnected(destination, ways, out nodes, out nodeWays);
                }

                // If the destination has no ways, the route is a straight line from the user.
                if (nodeWays != null && nodeWays.Count > 0)
                {
                    // Get closest node
                    var closestNodeIndex = -1;
                    var closestNodeSqrMagnitude = float.MaxValue;
                    for (var i = 0; i < nodes.Count; i++)
                    {
                        // Squared distances give the same ordering without a square root; on ties
                        // the first node found is kept.
                        var sqrMagnitude = Vector3.SqrMagnitude(nodes[i].Position - origin);
                        if(sqrMagnitude < closestNodeSqrMagnitude)
                        {
                            closestNodeSqrMagnitude = sqrMagnitude;
                            closestNodeIndex = i;
                        }
                    }

                    // The user joins the graph through this single way, so every path leaves
                    // through the closest node.
                    var wayToClosestNode = new TargetRouteWay(null, userStartNode, nodes[closestNodeIndex]);

                    nodes.Add(userStartNode);
                    nodeWays.Add(wayToClosestNode);

                    // The user node was appended last. The destination is first because the search
                    // in GetNodesConnected began from it.
                    var fromIdx = nodes.IndexOf(userStartNode);
                    var toIdx = nodes.IndexOf(destination);

                    return GetShortestPath(nodes, nodeWays, fromIdx, toIdx);
                }

                return new TargetRouteNode[] { userStartNode, destination };
            }

            return null;
        }

        /// <summary>
        /// Returns null for a null or empty array; on ties the earlier node is kept.
        /// </summary>
        private TargetRouteNode GetClosestNode(Vector3 position, TargetRouteNode[] nodes) {
            // Try to find closest node
            var closestNodeSqrMagnitude = float.MaxValue;
            TargetRouteNode closestNode = null;

            if (nodes != null)
            {
                foreach (var node in nodes)
                {
                    var sqrMagnitude = Vector3.SqrMagnitude(node.Position - position);
                    if (sqrMagnitude < closestNodeSqrMagnitude)
                    {
                        closestNodeSqrMagnitude = sqrMagnitude;
                        closestNode = node;
                    }
                }
            }

            return closestNode;
        }

        private void GetNodesConnected(
            TargetRouteNode node,
            TargetRouteWay[] ways,
            out List<TargetRouteNode> connectedNodes,
            out List<TargetRouteWay> connectedWays
        )
        {
            // Breadth-first search from the given node: the front of nodesToVisit is checked
            // against every way touching it, then moved to connectedNodes.
            var nodesToVisit = new List<TargetRouteNode>();
            var waysFound = new HashSet<TargetRouteWay>();
            connectedNodes = new List<TargetRouteNode>();

            nodesToVisit.Add(node);

            while (nodesToVisit.Count > 0)
            {
                foreach (var way in ways)
                {
                    if (way.Node1.Equals(nodesToVisit[0]))
                    {
                        // Ends that have already been expanded are skipped, which stops the search
                        // from walking back along the way it came through.
                        if (!connectedNodes.Contains(way.Node2))
                        {
                            nodesToVisit.Add(way.Node2);
                            waysFound.Add(way);
                        }
                    }
                    else if (way.Node2.Equals(nodesToVisit[0]))
                    {
                        if (!connectedNodes.Contains(way.Node1))
                        {
                            nodesToVisit.Add(way.Node1);
                            waysFound.Add(way);
                        }
                    }
                }

                connectedNodes.Add(nodesToVisit[0]);
                nodesToVisit.RemoveAt(0);
            }

            // The HashSet keeps each way once even when it is reached from both ends.
            connectedWays = waysFound.ToList();
        }

        private TargetRouteNode[] GetShortestPath(
            List<TargetRouteNode> nodes,
            List<TargetRouteWay> ways,
            int initialNodeIdx,
            int finalNodeIdx
        )
        {
            // Adjacency matrix of way lengths, filled symmetrically because ways can be walked
            // both ways; an unset entry stays 0.
            var graph = new float[nodes.Count, nodes.Count];

            ways.ForEach(way =>
            {
                var index0 = nodes.IndexOf(way.Node1);
                var index1 = nodes.IndexOf(way.Node2);

                graph[index0, index1] = way.Distance();
                graph[index1, index0] = way.Distance();
            });

            bool[]  visited  = new bool[nodes.Count];
            float[] distance = new float[nodes.Count];
            int[] prev = new int[nodes.Count];

            for (int i = 0; i < nodes.Count; i++)
                distance[i] = (i == initialNodeIdx) ? 0 : float.MaxValue;

            // Dijkstra's algorithm: relax the neighbours of the current node, mark it visited,
            // then move to the closest unvisited node. When no unvisited node has a finite
            // distance, crtNode stays on a visited node and later passes change nothing, so the
            // loop still ends after nodes.Count passes.
            int count = 0, crtNode = initialNodeIdx;
            while (count < nodes.Count)
            {
                for (int i = 0; i < nodes.Count; ++i)
                    if (graph[crtNode, i] >= float.Epsilon
                        &&
                        distance[i] > distance[crtNode] + graph[crtNode, i])
                    {
                        distance[i] = distance[crtNode] + graph[crtNode, i];
                        prev[i] = crtNode;
                    }
                ++count;

                visited[crtNode] = true;
                float minDist = float.MaxValue;
                for (int i = 0; i < nodes.Count; ++i)
                    if (!visited[i] && distance[i] < minDist)
                    {
                        minDist = distance[i];
                        crtNode = i;
                    }
            }

            var route = new List<TargetRouteNode>();

            // Walks prev back from the destination, then reverses. With nodes [D, A, U], ways U–A
            // of 1 and A–D of 2, start 2 and end 0: distance[A] is 1 with prev 2, distance[D] is 3
            // with prev 1. The walk gives D, A, U and the result is U, A, D.
            int it = finalNodeIdx;
            while (it != initialNodeIdx)
            {
                route.Add(nodes[it]);
                it = prev[it];
            }
            route.Add(nodes[it]);
            route.Reverse();

            return route.ToArray();
        }

        private float GetRouteLength(TargetRouteNode[] route)
        {
            // Null or single-node routes count as infinitely long, so RecalculateRoute never picks
            // them. Points (0,0,0), (3,0,0) and (3,4,0) give 3 + 4 = 7.
            if (route != null && route.Length > 1)
            {
                var res = 0f;

                for (var i = 1; i < route.Length; i++)
                {
                    res += Vector3.Distance(route[i - 1].Position, route[i].Position);
                }

                return res;
            }

            return Mathf.Infinity;
        }

        #endregion
    }
}
