using System;
using System.Collections.Concurrent;
using System.Globalization;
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
    /// "walk X Z" moves it, "scene" prints the AR scene, and "quit" or the end of input ends the program.
    /// </summary>
    public static class Program
    {
        private const string Usage = "usage: Player.exe [--host URL] [--token JWT] [--data DIR] [--no-home] [--background-url URL] [--website URL] [--no-ar]";
        private const string Commands = "Commands: tap <button>, back, touch X Y, look PITCH YAW, walk X Z, scene, quit";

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
                    else if (command == "scene")
                    {
                        Console.WriteLine(Device.DescribeScene());
                    }
                    else if (!Sense(device, command) && command != "")
                    {
                        Console.WriteLine(Commands);
                    }
                }
                Thread.Sleep(16);
            }
        }

        /// <summary>The device's commands with two numbers; false when the line is none of them.</summary>
        private static bool Sense(Device device, string command)
        {
            var words = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length != 3 || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var a)
                || !float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var b))
            {
                return false;
            }
            switch (words[0])
            {
                case "look": device.Look(a, b); return true;
                case "walk": device.Walk(a, b); return true;
                case "touch": Device.Touch(new Vector2(a, b)); return true;
                default: return false;
            }
        }
    }
}
