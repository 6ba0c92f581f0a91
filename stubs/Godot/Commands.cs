// Stand-in for the Godot 4 engine and its C# API: the main loop. Frames run at 60 a second on
// typed commands instead of a window, and what a screen would show is printed on request.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Godot
{
    public partial class SceneTree
    {
        public const double FrameTime = 1.0 / 60;

        /// <summary>Opens <paramref name="mainScene"/>, then reads one command a line until the input ends or the game quits.</summary>
        public void Run(string mainScene, TextReader input)
        {
            ChangeSceneToFile(mainScene);
            Flush();
            string line;
            while (!HasQuit && (line = input.ReadLine()) != null)
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith('#')) continue;
                Console.WriteLine("> " + line.Trim());
                try { Command(words); }
                catch (Exception e) when (e is FormatException or ArgumentException or IndexOutOfRangeException)
                {
                    GD.PrintErr($"bad command '{line.Trim()}': {e.Message}");
                }
            }
        }

        public void Command(params string[] words)
        {
            float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
            var button = words.Length > 1 && words[1] == "right" ? MouseButton.Right : MouseButton.Left;
            switch (words[0])
            {
                case "wait": Wait(Number(1)); break;
                case "move": Input.WarpMouse(new Vector2(Number(1), Number(2))); break;
                case "press": Mouse(button, true); break;
                case "release": Mouse(button, false); break;
                case "key": KeyEvent(words[1], true); break;
                case "keyup": KeyEvent(words[1], false); break;
                case "click": Click(words[1]); break;
                case "tree": PrintTree(); break;
                default: throw new ArgumentException("unknown command");
            }
        }

        public void Wait(double seconds)
        {
            // Time advances only here, in whole sixtieths of a second: 0.5 seconds gives
            // Math.Round(30) = 30 frames, and 0.01 rounds up to one frame. Godot's SceneTree has
            // no such method, and its frames follow real time.
            for (int i = 0; i < Math.Round(seconds / FrameTime) && !HasQuit; i++) Frame(FrameTime);
        }

        private static void Mouse(MouseButton button, bool pressed) =>
            Input.ParseInputEvent(new InputEventMouseButton { ButtonIndex = button, Pressed = pressed, Position = Input.mousePosition });

        private static void KeyEvent(string name, bool pressed)
        {
            var key = Enum.Parse<Key>(name, true);
            Input.ParseInputEvent(new InputEventKey { Keycode = key, PhysicalKeycode = key, Pressed = pressed });
        }

        /// <summary>Moves the mouse to the middle of the first visible node called <paramref name="name"/> and clicks.</summary>
        public void Click(string name)
        {
            var node = CurrentScene.InTreeOrder().OfType<CanvasItem>().FirstOrDefault(n => n.Name == name && n.IsVisibleInTree())
                ?? throw new ArgumentException($"no visible node called {name}");
            Input.WarpMouse(WindowPoint(node));
            Mouse(MouseButton.Left, true);
            Frame(FrameTime);
            Mouse(MouseButton.Left, false);
            Frame(FrameTime);
        }

        /// <summary>Where a node's middle shows in the window: its world point less the camera's position.</summary>
        public Vector2 WindowPoint(CanvasItem node)
        {
            var middle = node is Control c ? c.GlobalPosition + c.Size * c.GlobalScale / 2 : node.GlobalPositionInternal;
            // The camera's position is treated as the window's top-left corner. In Godot, a
            // Camera2D with its default anchor centres the view on its position instead.
            return middle - (Root.GetCamera2D()?.Position ?? Vector2.Zero);
        }

        public void PrintTree() => PrintTree(CurrentScene, 0);

        private static void PrintTree(Node node, int depth)
        {
            if (node is CanvasItem item && !item.IsVisibleInTree()) return;
            string line = $"{new string(' ', depth * 2)}{node.Name} ({node.GetType().Name})";
            if (node is CanvasItem canvas)
            {
                line += $" at {canvas.GlobalPositionInternal}";
                var white = new Color(1, 1, 1);
                string text = node switch { Label l => l.Text, Button b => b.Text, _ => "" };
                if (text != "") line += $" \"{text}\"";
                if (canvas.Modulate != white) line += $" tint {canvas.Modulate}";
                if (canvas.SelfModulate != white) line += $" self-tint {canvas.SelfModulate}";
                if (canvas.scale != Vector2.One) line += $" scale {canvas.scale}";
                if (node is BaseButton { Disabled: true }) line += " disabled";
            }
            Console.WriteLine(line);
            foreach (var child in node.children) PrintTree(child, depth + 1);
        }
    }
}
