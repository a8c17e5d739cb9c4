/*
 * Tests NavigationController on its own, outside the Player scene. The constructor resets the
 * engine host and puts a controller on a Canvas object, and Dispose resets it again. Each view is
 * a RecordingView that appends "name.Event" strings to the one shared _calls list, so assertions
 * see the exact order of calls. A view can also run a callback from its foreground to push or pop
 * while the controller is mid-operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Zenlator.SDK.UI;

namespace Zenlator.Tests
{
    public class NavigationControllerTests : IDisposable
    {
        private readonly List<string> _calls = new List<string>();
        private readonly NavigationController _navigation;

        private class RecordingView : UIViewController
        {
            public List<string> Calls;
            public Action<bool> Foreground;

            public override void OnEntersForeground(bool newView)
            {
                // A bool prints as True or False, e.g. "A.Foreground(True)" for a newly pushed
                // view.
                Calls.Add(name + ".Foreground(" + newView + ")");
                Foreground?.Invoke(newView);
            }

            public override void OnEntersBackground() => Calls.Add(name + ".Background");

            public override void OnPopped()
            {
                Calls.Add(name + ".Popped");
                // The base call keeps the controller's own popping behaviour.
                base.OnPopped();
            }
        }

        public NavigationControllerTests()
        {
            EngineHost.Reset();
            _navigation = new GameObject("Canvas").AddComponent<NavigationController>();
        }

        public void Dispose() => EngineHost.Reset();

        private RecordingView View(string name, Action<bool> foreground = null)
        {
            var view = new GameObject(name).AddComponent<RecordingView>();
            view.Calls = _calls;
            view.Foreground = foreground;
            return view;
        }

        private string[] Stack => _navigation.GetViewControllers().Select(v => v.name).ToArray();

        [Fact]
        public void PushSendsTheOldTopBackAndPopDestroysTheTopAndBringsTheNextBack()
        {
            var a = View("A");
            var b = View("B");
            _navigation.PushView(a.gameObject);
            _navigation.PushView(b.gameObject);

            _navigation.PopViewController();
            EngineHost.Frame();

            // Trace: pushing A brings it forward as new. Pushing B sends A back, then brings B
            // forward. Popping B reports B.Popped, then A.Foreground(False) as a returning view.
            Assert.Equal(new[] { "A.Foreground(True)", "A.Background", "B.Foreground(True)", "B.Popped", "A.Foreground(False)" }, _calls);
            Assert.Equal(new[] { "A" }, Stack);
            // Unity's bool conversion is false once B is destroyed after the frame; the reference
            // still names the controller it belonged to.
            Assert.False(b);
            Assert.Same(_navigation, b.NavigationController);
            Assert.Same(_navigation.transform, a.transform.parent);
        }

        [Fact]
        public void AViewMayPushOrPopFromItsForeground()
        {
            var home = View("Home");
            _navigation.PushView(home.gameObject);
            var list = View("List", newView =>
            {
                if (!newView)
                {
                    _navigation.PopViewController();
                }
            });
            var mode = View("Mode", newView =>
            {
                if (newView)
                {
                    _navigation.PushView(View("Visor").gameObject);
                }
            });
            _navigation.PushView(list.gameObject);
            _navigation.PushView(mode.gameObject);
            // Mode's foreground pushed Visor while Mode itself was being pushed.
            Assert.Equal(new[] { "Home", "List", "Mode", "Visor" }, Stack);

            // Trace: Visor and Mode are popped, then List comes back with newView false and pops
            // itself. Home is the last to come forward.
            _navigation.PopViewControllersWhile(v => v.name == "Visor" || v.name == "Mode");

            Assert.Equal(new[] { "Home" }, Stack);
            Assert.Equal("Home.Foreground(False)", _calls.Last());
        }

        [Fact]
        public void TheDeviceBackGoesToTheTopView()
        {
            _navigation.PushView(View("A").gameObject);
            _navigation.PushView(View("B").gameObject);

            // Escape stands for the device back button; the stack is checked after two frames.
            EngineHost.PressKey(KeyCode.Escape);
            EngineHost.Frame();
            EngineHost.Frame();

            Assert.Equal(new[] { "A" }, Stack);
        }
    }
}
