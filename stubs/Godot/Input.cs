// Stand-in for the Godot 4 engine and its C# API: input state and events. A left press over a
// visible, enabled button raises its ButtonDown and the release its ButtonUp.
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    public enum Key : long { None = 0, Escape = 4194305, Enter = 4194309, Shift = 4194325 }

    public enum MouseButton : long { None, Left, Right, Middle }

    [System.Flags]
    public enum MouseButtonMask : long { Left = 1, Right = 2, Middle = 4 }

    public partial class InputEvent : Resource { }

    public partial class InputEventMouseButton : InputEvent
    {
        public MouseButton ButtonIndex { get; set; }
        public bool Pressed { get; set; }
        public Vector2 Position { get; set; }
    }

    public partial class InputEventKey : InputEvent
    {
        public Key Keycode { get; set; }
        public Key PhysicalKeycode { get; set; }
        public bool Pressed { get; set; }
    }

    public static class Input
    {
        public enum CursorShape { Arrow, Ibeam, PointingHand }

        private static readonly HashSet<Key> keys = new HashSet<Key>();
        private static readonly HashSet<Key> physicalKeys = new HashSet<Key>();
        private static MouseButtonMask mouseMask;
        private static BaseButton heldButton;
        internal static Vector2 mousePosition;
        internal static readonly Dictionary<CursorShape, Resource> cursors = new Dictionary<CursorShape, Resource>();

        internal static void Reset()
        {
            keys.Clear();
            physicalKeys.Clear();
            mouseMask = 0;
            heldButton = null;
            mousePosition = Vector2.Zero;
        }

        public static bool IsKeyPressed(Key keycode) => keys.Contains(keycode);
        public static bool IsPhysicalKeyPressed(Key keycode) => physicalKeys.Contains(keycode);
        public static bool IsMouseButtonPressed(MouseButton button) => mouseMask.HasFlag(Mask(button));
        public static MouseButtonMask GetMouseButtonMask() => mouseMask;
        public static void WarpMouse(Vector2 position) => mousePosition = position;

        /// <summary>
        /// The hotspot is ignored and the image is only stored, unlike Godot, which applies it as
        /// the cursor's click point.
        /// </summary>
        public static void SetCustomMouseCursor(Resource image, CursorShape shape = CursorShape.Arrow, Vector2? hotspot = null) =>
            cursors[shape] = image;

        /// <summary>
        /// Only key and mouse-button state and the held button's down and up are updated; no _Input
        /// or GUI callbacks run, unlike Godot, which dispatches the event through the scene.
        /// </summary>
        public static void ParseInputEvent(InputEvent inputEvent)
        {
            if (inputEvent is InputEventKey key)
            {
                if (key.Pressed) { keys.Add(key.Keycode); physicalKeys.Add(key.PhysicalKeycode); }
                else { keys.Remove(key.Keycode); physicalKeys.Remove(key.PhysicalKeycode); }
            }
            if (inputEvent is not InputEventMouseButton mouse) return;
            mousePosition = mouse.Position;
            if (mouse.Pressed) mouseMask |= Mask(mouse.ButtonIndex); else mouseMask &= ~Mask(mouse.ButtonIndex);
            if (mouse.ButtonIndex != MouseButton.Left) return;
            if (mouse.Pressed)
            {
                heldButton = ButtonAt(mouse.Position);
                heldButton?.EmitButtonDown();
            }
            else if (heldButton != null)
            {
                var button = heldButton;
                heldButton = null;
                button.EmitButtonUp();
            }
        }

        /// <summary>Controls sit in world space, so the window point is shifted by the camera's position.</summary>
        internal static Vector2 ToWorld(Vector2 windowPoint) =>
            windowPoint + (SceneTree.Instance.Root.GetCamera2D()?.Position ?? Vector2.Zero);

        private static BaseButton ButtonAt(Vector2 windowPoint) => SceneTree.Instance.Root.InTreeOrder().OfType<BaseButton>()
            .LastOrDefault(b => b.IsVisibleInTree() && !b.Disabled && b.HasPoint(ToWorld(windowPoint)));

        private static MouseButtonMask Mask(MouseButton button) => (MouseButtonMask)(1L << ((int)button - 1));
    }
}
