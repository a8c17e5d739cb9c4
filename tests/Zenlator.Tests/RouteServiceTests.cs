using System.Collections.Generic;
using System.Linq;
using LitJson;
using QuanoNix.Model;
using QuanoNix.Service;
using QuanoNix.Util;
using UnityEngine;
using Xunit;
using Zenlator.MobileSDK;
using Zenlator.MobileSDK.ARManager;

namespace Zenlator.Tests
{
    /// <summary>
    /// The route service's calls through the hall's nodes (door, middle, exit) and ways, on a root
    /// where the spaces visor puts the hall: at (1, 0, 2) turned 90 degrees, so the door is at world
    /// (1, 2), the middle at (4, 2) and the exit at (5, 5); the device starts at (0, 0).
    /// </summary>
    public class RouteServiceTests : SurfaceVisorTest
    {
        private static ZenlatorRouteService Routes => ZenlatorRouteService.Instance;
        private Target _hall;
        private GameObject _root;
        private TargetRouteNode _finished;
        private readonly List<TargetRouteNode> _recalculated = new List<TargetRouteNode>();

        private void StartHall()
        {
            StartPlayer(Server.ProjectToken("proj-campus"));
            var booted = false;
            ARManager.Instance.Boot(features => booted = true);
            Until(() => booted);
            ARManager.Instance.StartSurfaceMode(null, null, ARMode.ARFoundation);
            _hall = Answer<Target, RestError>(done => ZenlatorSmartRestService.Instance.GetTarget("tgt-hall", done)).Item1;
            _root = new GameObject("tgt-hall");
            _root.transform.SetPositionAndRotation(new Vector3(1, 0, 2), Quaternion.Euler(0, 90, 0));
            Routes.RouteFinishSubscriptor += node => { _finished = node; return true; };
            Routes.RecalculateRouteSubscriptor += node => { _recalculated.Add(node); return false; };
        }

        private static float Sqrt(double x) => (float)System.Math.Sqrt(x);

        private TargetRouteNode Node(string oid) => _hall.RouteNodes.Single(node => node.Oid == oid);

        /// <summary>Some frames, so the route's marks measure the device where it stands.</summary>
        private static void Frames(int count = 3)
        {
            for (var i = 0; i < count; i++)
            {
                EngineHost.Frame();
            }
        }

        /// <summary>Walks to a world point and runs frames until the route finishes there.</summary>
        private TargetRouteNode WalkToTheEnd(float x, float z)
        {
            Frames();
            Device.Walk(x, z);
            Until(() => _finished != null);
            return _finished;
        }

        [Fact]
        public void OfSeveralDestinationsTheRouteGoesToTheNearestByItsWaysSkippingNodesThatAreNone()
        {
            StartHall();
            var exit = Node("node-exit");
            // The middle is no destination: the route goes to the exit, through the door and the middle.
            Assert.True(Routes.StartRoute(_root, _hall, new[] { Node("node-middle"), exit }));
            Assert.Same(exit, Routes.CurrentDestination);
            Assert.Equal(Sqrt(5) + 3 + Sqrt(10), Routes.RouteRemainingDistance, 3);
            Routes.CancelRoute();

            var middle = JsonMapper.ToObject<TargetRouteNode>("{\"oid\":\"node-middle\",\"displayName\":\"Middle\",\"isDestination\":true,\"tx\":0,\"ty\":0,\"tz\":3}");
            Assert.True(Routes.StartRoute(_root, _hall, new[] { exit, middle }));
            Assert.Same(middle, Routes.CurrentDestination);
            Assert.Equal(Sqrt(5) + 3, Routes.RouteRemainingDistance, 3);
            Assert.Same(middle, WalkToTheEnd(4, 2));
        }

        [Fact]
        public void GivenWaysAreTheGraphAndADestinationOffThemIsGoneToInAStraightLine()
        {
            StartHall();
            var exit = Node("node-exit");
            // Only the middle-exit way: from the device straight to the middle, then to the exit.
            Assert.True(Routes.StartRoute(_root, new[] { _hall.RouteWays[1] }, new[] { exit }));
            Assert.Equal(Sqrt(20) + Sqrt(10), Routes.RouteRemainingDistance, 3);
            Routes.CancelRoute();

            // Only the door-middle way, which does not lead to the exit.
            Assert.True(Routes.StartRoute(_root, new[] { _hall.RouteWays[0] }, new[] { exit }));
            Assert.Equal(Sqrt(50), Routes.RouteRemainingDistance, 3);
            Assert.Same(exit, WalkToTheEnd(5, 5));
        }

        [Fact]
        public void ARouteToAPointJoinsItToItsNearestNodeAndEndsThere()
        {
            StartHall();
            // One metre past the exit in the hall's space, at world (6, 5).
            Assert.True(Routes.StartRoute(_root, _hall, new Vector3(-3, 0, 5), "Stairs"));
            Assert.Equal("Stairs", Routes.CurrentDestination.DisplayName);
            Assert.Equal(Sqrt(5) + 3 + Sqrt(10) + 1, Routes.RouteRemainingDistance, 3);
            // The way to the point is added to a copy: the hall keeps its two.
            Assert.Equal(2, _hall.RouteWays.Length);
            Assert.Same(Routes.CurrentDestination, WalkToTheEnd(6, 5));
        }

        [Fact]
        public void WalkingAlongTheMarksArrivesAtEachInTurnWhileWalkingAwayRecalculatesFromThere()
        {
            StartHall();
            var exit = Node("node-exit");
            Assert.True(Routes.StartRoute(_root, _hall, exit));
            var marks = _root.transform.Cast<Transform>().ToArray();
            foreach (var mark in marks.Skip(1))
            {
                Frames();
                Device.Walk(mark.position.x, mark.position.z);
            }
            Until(() => _finished != null);
            Assert.Same(exit, _finished);
            Assert.Empty(_recalculated);

            _finished = null;
            Device.Walk(0, 0);
            Frames();
            Assert.True(Routes.StartRoute(_root, _hall, exit));
            Frames();
            // A metre from the middle, off the way from the device to the door.
            Device.Walk(4, 1);
            Until(() => _recalculated.Count == 1);
            Assert.Same(exit, _recalculated[0]);
            Assert.Equal(1 + Sqrt(10), Routes.RouteRemainingDistance, 3);
            Assert.Null(_finished);
        }

        [Fact]
        public void AGaugeRaisesEnterAndExitAsTheDeviceCrossesItsDistanceOverTheFloor()
        {
            StartHall();
            var events = new List<DistanceGauge.Event>();
            var gauge = new GameObject("Mark").AddComponent<DistanceGauge>();
            gauge.transform.position = new Vector3(0, -1.4f, 2);
            gauge.Target = Camera.main.transform;
            gauge.DistanceTrigger = 0.5;
            gauge.DistanceMode = DistanceGauge.Mode.Distance2D;
            gauge.OnDistanceEvent += e => { events.Add(e); return false; };

            Frames();
            Device.Walk(0, 1.6f);
            Until(() => events.Count == 1);
            Device.Walk(0, 1.4f);
            Until(() => events.Count == 2);
            Assert.Equal(new[] { DistanceGauge.Event.Enter, DistanceGauge.Event.Exit }, events.ToArray());
        }
    }
}
