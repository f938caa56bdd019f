// The start: does what Unity does for the game and no more. As a scene would, it holds the camera
// that a new Unity scene has ("Main Camera", tagged MainCamera, 10 units back) and one object with
// the ni.core.Launcher component (found by its name, so this builds while Launcher is not built yet), runs frames of the Unity stand-in, feeding its Input from an input script, and can
// print the active objects at the end as Unity's hierarchy shows them. The log goes to standard
// output as it is written.
//
//   dotnet run --project host -- [--frames N] [--input FILE] [--hierarchy]
//
// An input script has one event a line, "#" starting a comment:
//   FRAME click X Y [BUTTON]     a mouse click at screen point X,Y (button 0 left, 1 right)
//   FRAME key KEY[+KEY...]       keys held for that frame, by Unity's KeyCode names (LeftControl+F5)
//   FRAME text TEXT...           text typed in that frame; \b is a backspace
//   FRAME scroll AMOUNT          the mouse wheel turned
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int frames = 120;
            string inputFile = null;
            bool hierarchy = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--frames": frames = int.Parse(args[++i]); break;
                    case "--input": inputFile = args[++i]; break;
                    case "--hierarchy": hierarchy = true; break;
                    default:
                        Console.Error.WriteLine("usage: Host [--frames N] [--input FILE] [--hierarchy]");
                        return 2;
                }
            }

            List<string[]> script = new List<string[]>();
            if (inputFile != null)
            {
                foreach (string line in File.ReadAllLines(inputFile))
                {
                    string text = line.Split('#')[0].Trim();
                    if (text.Length > 0) script.Add(text.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries));
                }
            }

            Type launcher = Type.GetType("ni.core.Launcher, Game");
            if (launcher == null)
            {
                Console.Error.WriteLine("ni.core.Launcher is not built yet: src/NotBuilt.props leaves it out of the build, so the game can't start.");
                return 1;
            }

            GameObject camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0f, 0f, -10f);
            camera.AddComponent<Camera>();
            new GameObject("Launcher").AddComponent(launcher);
            for (int frame = 1; frame <= frames; frame++)
            {
                foreach (string[] e in script)
                {
                    if (int.Parse(e[0]) == frame) feed(e);
                }
                EngineLoop.RunFrame();
            }

            if (hierarchy)
            {
                Console.WriteLine("== Hierarchy (active objects; screen position where there is a camera) ==");
                foreach (GameObject root in EngineLoop.rootObjects())
                {
                    print(root.transform, 0);
                }
            }
            return 0;
        }

        private static void feed(string[] e)
        {
            switch (e[1])
            {
                case "click":
                    string[] xy = e[2].Split(' ');
                    Input.feedClick(number(xy[0]), number(xy[1]), xy.Length > 2 ? int.Parse(xy[2]) : 0);
                    break;
                case "key":
                    foreach (string key in e[2].Split('+'))
                    {
                        Input.feedKey((KeyCode) Enum.Parse(typeof(KeyCode), key.Trim()));
                    }
                    break;
                case "text":
                    Input.feedText(e[2].Replace("\\b", "\b"));
                    break;
                case "scroll":
                    Input.feedScroll(number(e[2]));
                    break;
                default:
                    throw new FormatException("unknown input event: " + string.Join(" ", e));
            }
        }

        private static float number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        private static void print(Transform t, int depth)
        {
            if (!t.gameObject.activeInHierarchy) return;
            string line = new string(' ', depth * 2) + t.name;
            Camera camera = Camera.main;
            if (camera != null)
            {
                Vector3 screen = camera.WorldToScreenPoint(t.position);
                line += string.Format(CultureInfo.InvariantCulture, "  @({0:0}, {1:0})", screen.x, screen.y);
            }
            Console.WriteLine(line);
            for (int i = 0; i < t.childCount; i++)
            {
                print(t.GetChild(i), depth + 1);
            }
        }
    }
}
