// The start: does what Unity does for the game and no more. As a scene would, it holds the camera
// that a new Unity scene has ("Main Camera", tagged MainCamera, 10 units back) and one object with
// the ni.core.Launcher component (found by its name, so this builds while Launcher is not built yet), runs frames of the Unity stand-in, feeding its Input from an input script, and can
// print the active objects at the end as Unity's hierarchy shows them (with a text's text). The log goes to standard
// output as it is written.
//
//   dotnet run --project host -- [--frames N] [--input FILE] [--hierarchy] [--tween-scene]
//
// --tween-scene makes the tween test scene instead of the game's: the camera, a cube with a
// renderer and a material, and App.TweenController (found by its name) holding the cube.
//
// An input script has one event a line, "#" starting a comment:
//   FRAME click X Y [BUTTON]     a mouse click at screen point X,Y (button 0 left, 1 right)
//   FRAME move X Y               the mouse moves to screen point X,Y (it stays there)
//   FRAME down X Y [BUTTON]      the mouse moves to X,Y and the button goes down, held until "up"
//   FRAME up X Y [BUTTON]        the mouse moves to X,Y and the held button is released
//   FRAME drag X Y X2 Y2 [FRAMES [BUTTON]]  down at X,Y, moves to X2,Y2 over FRAMES frames (10), up there
//   FRAME key KEY[+KEY...]       keys held for that frame, by Unity's KeyCode names (LeftControl+F5);
//                                a chord's leading keys go down a frame earlier, as a player's do
//   FRAME text TEXT...           text typed in that frame; \b is a backspace
//   FRAME scroll AMOUNT          the mouse wheel turned
//   FRAME button CAPTION...      the immediate-mode GUI's button of that caption pressed (OnGUI)
//   FRAME field LABEL TEXT...    the immediate-mode GUI's text field after the label LABEL (its text
//                                trimmed, one word, e.g. Name:) set to TEXT in that frame's OnGUI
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
            bool tweenScene = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--frames": frames = int.Parse(args[++i]); break;
                    case "--input": inputFile = args[++i]; break;
                    case "--hierarchy": hierarchy = true; break;
                    case "--tween-scene": tweenScene = true; break;
                    default:
                        Console.Error.WriteLine("usage: Host [--frames N] [--input FILE] [--hierarchy] [--tween-scene]");
                        return 2;
                }
            }

            List<string[]> script = new List<string[]>();
            if (inputFile != null)
            {
                foreach (string line in File.ReadAllLines(inputFile))
                {
                    string text = line.Split('#')[0].Trim();
                    if (text.Length > 0) add(script, text.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries));
                }
            }

            Type launcher = Type.GetType(tweenScene ? "App.TweenController, Game" : "ni.core.Launcher, Game");
            if (launcher == null && tweenScene)
            {
                Console.Error.WriteLine("App.TweenController is not built yet: src/NotBuilt.props leaves it out of the build.");
                return 1;
            }
            if (launcher == null)
            {
                Console.Error.WriteLine("ni.core.Launcher is not built yet: src/NotBuilt.props leaves it out of the build, so the game can't start.");
                return 1;
            }

            GameObject camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0f, 0f, -10f);
            camera.AddComponent<Camera>();
            if (tweenScene)
            {
                GameObject cube = new GameObject("Cube");
                cube.AddComponent<MeshFilter>();
                cube.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
                // The cube is set before the controller's Start, as a scene's reference is.
                launcher.GetField("cube").SetValue(new GameObject("TweenController").AddComponent(launcher), cube.transform);
            }
            else new GameObject("Launcher").AddComponent(launcher);
            System.Diagnostics.Stopwatch clock = new System.Diagnostics.Stopwatch();
            for (int frame = 1; frame <= frames; frame++)
            {
                clock.Restart();
                foreach (string[] e in script)
                {
                    if (int.Parse(e[0]) == frame) feed(e);
                }
                EngineLoop.RunFrame();
                // A frame lasts at least its 1/60 s of real time, as Unity's do at 60 frames a
                // second, so the game's waits in real time (a level load's 2 s on the path finder's
                // thread) last as many frames as they do there, however fast this machine is.
                int rest = (int)(EngineLoop.FrameSeconds * 1000f - clock.ElapsedMilliseconds);
                if (rest > 0) System.Threading.Thread.Sleep(rest);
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

        /// <summary>A script line as the frames' events: a drag becomes down, moves and up; a chord's leading keys also go down the frame before.</summary>
        private static void add(List<string[]> script, string[] e)
        {
            int frame = int.Parse(e[0]);
            if (e[1] == "drag")
            {
                string[] a = e[2].Split(' ', StringSplitOptions.RemoveEmptyEntries);
                float x = number(a[0]), y = number(a[1]), x2 = number(a[2]), y2 = number(a[3]);
                int frames = a.Length > 4 ? int.Parse(a[4]) : 10;
                string button = a.Length > 5 ? a[5] : "0";
                script.Add(new[] { frame.ToString(), "down", a[0] + " " + a[1] + " " + button });
                for (int i = 1; i < frames; i++)
                {
                    script.Add(new[] { (frame + i).ToString(), "move", string.Format(CultureInfo.InvariantCulture, "{0} {1}",
                        x + (x2 - x) * i / frames, y + (y2 - y) * i / frames) });
                }
                script.Add(new[] { (frame + frames).ToString(), "up", a[2] + " " + a[3] + " " + button });
                return;
            }
            int chord = e[1] == "key" ? e[2].LastIndexOf('+') : -1;
            if (chord > 0 && frame > 1) script.Add(new[] { (frame - 1).ToString(), "key", e[2].Substring(0, chord) });
            script.Add(e);
        }

        private static void feed(string[] e)
        {
            string[] xy = e.Length > 2 ? e[2].Split(' ', StringSplitOptions.RemoveEmptyEntries) : null;
            switch (e[1])
            {
                case "click":
                    Input.feedClick(number(xy[0]), number(xy[1]), xy.Length > 2 ? int.Parse(xy[2]) : 0);
                    break;
                case "move":
                    Input.feedMove(number(xy[0]), number(xy[1]));
                    break;
                case "down":
                    Input.feedDown(number(xy[0]), number(xy[1]), xy.Length > 2 ? int.Parse(xy[2]) : 0);
                    break;
                case "up":
                    Input.feedUp(number(xy[0]), number(xy[1]), xy.Length > 2 ? int.Parse(xy[2]) : 0);
                    break;
                case "key":
                    foreach (string key in e[2].Split('+'))
                    {
                        Input.feedKey((KeyCode) Enum.Parse(typeof(KeyCode), key.Trim()));
                    }
                    break;
                case "text":
                    Input.feedText(e[2].Replace("\\b", "\b").Replace("\\n", "\n"));
                    break;
                case "scroll":
                    Input.feedScroll(number(e[2]));
                    break;
                case "button":
                    GUILayout.press(e[2]);
                    break;
                case "field":
                    string[] field = e[2].Split(' ', 2);
                    GUILayout.type(field[0], field[1].Trim());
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
                // Under a screen-space canvas positions are already pixels, where the UI's clicks reach them.
                Canvas canvas = t.GetComponentInParent<Canvas>();
                Vector3 screen = canvas != null && canvas.renderMode != RenderMode.WorldSpace ? t.position : camera.WorldToScreenPoint(t.position);
                line += string.Format(CultureInfo.InvariantCulture, "  @({0:0}, {1:0})", screen.x, screen.y);
            }
            TMPro.TMP_Text label = t.GetComponent<TMPro.TMP_Text>();
            if (label != null && !string.IsNullOrEmpty(label.text)) line += "  \"" + label.text + "\"";
            ni.animation.mesh.MeshAnimator animator = t.GetComponent<ni.animation.mesh.MeshAnimator>();
            if (animator != null && animator.getCurrentSequence() != null && animator.getCurrentSequenceIndex() > 0) line += "  [" + animator.getCurrentSequenceName() + "]";
            Console.WriteLine(line);
            for (int i = 0; i < t.childCount; i++)
            {
                print(t.GetChild(i), depth + 1);
            }
        }
    }
}
