using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using Microsoft.Azure.SpatialAnchors;
using System.IO;
using System.Threading;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Player
{
    /// <summary>
    /// The start: builds the scene from the command line, then runs the frame loop at about 60
    /// frames a second. After each frame that changed the screen it prints the top view. Standard
    /// input is the touch screen and the device's sensors: "tap name" taps a button of the top view,
    /// "back" is the device's back, "touch X Y" touches a pixel, "look PITCH YAW" turns the device,
    /// "walk X Z" moves it, "camera FILE" or "camera none" is what its camera sees, "anchor ID X Y Z YAW" is where
    /// the cloud anchor service finds an anchor, "hold X Y", "swipe X1 Y1 X2 Y2 [FINGERS]" and "pinch FACTOR" are
    /// gestures, "scene" prints the AR scene, and "quit" or the end of input ends the program.
    /// </summary>
    public static class Program
    {
        private const string Usage = "usage: Player.exe [--host URL] [--token JWT] [--data DIR] [--no-home] [--background-url URL] [--website URL] [--no-ar]";
        private const string Commands = "Commands: tap <button>, back, touch X Y, hold X Y, swipe X1 Y1 X2 Y2 [FINGERS], pinch FACTOR, look PITCH YAW, walk X Z, camera FILE|none, anchor ID X Y Z YAW, scene, quit";

        public static int Main(string[] args)
        {
            var settings = new PlayerSettings();
            for (var i = 0; i < args.Length; i++)
            {
                var value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--host": settings.Host = value; i++; break;
                    case "--token": settings.Token = value; i++; break;
                    case "--data": settings.DataDir = value; i++; break;
                    case "--background-url": settings.BackgroundUrl = value; i++; break;
                    case "--website": settings.WebSiteUrl = value; i++; break;
                    case "--no-home": settings.UsesHome = false; break;
                    case "--no-ar": settings.SupportsAR = false; break;
                    default:
                        Console.Error.WriteLine(Usage);
                        return 2;
                }
            }

            var commands = new ConcurrentQueue<string>();
            var input = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    commands.Enqueue(line.Trim());
                }
                commands.Enqueue("quit");
            }) { IsBackground = true };

            var navigation = PlayerScene.Build(settings);
            var device = Object.FindObjectOfType<Device>();
            input.Start();
            string shown = null;
            while (true)
            {
                EngineHost.Frame();
                var screen = DeviceScreen.Describe(navigation);
                if (screen != shown)
                {
                    Console.WriteLine(screen);
                    shown = screen;
                }
                while (commands.TryDequeue(out var command))
                {
                    if (command == "quit")
                    {
                        EngineHost.Quit();
                        return 0;
                    }
                    if (command == "back")
                    {
                        EngineHost.PressKey(KeyCode.Escape);
                    }
                    else if (command.StartsWith("tap "))
                    {
                        if (!DeviceScreen.Tap(navigation, command.Substring(4).Trim()))
                        {
                            Console.WriteLine("No button to tap: " + command.Substring(4).Trim());
                        }
                    }
                    else if (command.StartsWith("camera "))
                    {
                        var file = command.Substring(7).Trim();
                        try
                        {
                            device.Camera(file == "none" ? null : file);
                        }
                        catch (IOException e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }
                    else if (command == "scene")
                    {
                        Console.WriteLine(Device.DescribeScene());
                    }
                    else if (command != "" && !Sense(device, command) && !Anchor(command))
                    {
                        Console.WriteLine(Commands);
                    }
                }
                Thread.Sleep(16);
            }
        }

        /// <summary>The device's commands, with their numbers; false when the line is none of them.</summary>
        private static bool Sense(Device device, string command)
        {
            var words = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var n = new float[words.Length - 1];
            for (var i = 0; i < n.Length; i++)
            {
                if (!float.TryParse(words[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out n[i]))
                {
                    return false;
                }
            }
            switch (words[0] + " " + n.Length)
            {
                case "look 2": device.Look(n[0], n[1]); return true;
                case "walk 2": device.Walk(n[0], n[1]); return true;
                case "touch 2": Device.Touch(new Vector2(n[0], n[1])); return true;
                case "hold 2": device.Hold(new Vector2(n[0], n[1])); return true;
                case "swipe 4": device.Swipe(new Vector2(n[0], n[1]), new Vector2(n[2], n[3]), 1); return true;
                case "swipe 5" when n[4] == 1 || n[4] == 2: device.Swipe(new Vector2(n[0], n[1]), new Vector2(n[2], n[3]), (int)n[4]); return true;
                case "pinch 1": device.Pinch(n[0]); return true;
                default: return false;
            }
        }

        /// <summary>"anchor ID X Y Z YAW": the cloud anchor service finds that anchor at that pose of the AR session's space.</summary>
        private static bool Anchor(string command)
        {
            var words = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var n = new float[4];
            if (words.Length != 6 || words[0] != "anchor"
                || Enumerable.Range(0, 4).Any(i => !float.TryParse(words[i + 2], NumberStyles.Float, CultureInfo.InvariantCulture, out n[i])))
            {
                return false;
            }
            CloudSpatialAnchorSession.AddKnownAnchor(words[1], new Pose(new Vector3(n[0], n[1], n[2]), Quaternion.Euler(0f, n[3], 0f)));
            return true;
        }
    }
}
