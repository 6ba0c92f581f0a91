// Stand-in for the Godot 4 engine and its C# API: canvas items, 2D nodes and controls. Nothing
// is drawn; the state a screen would show is kept.
using System;
using System.Linq;

namespace Godot
{
    public partial class CanvasItem : Node
    {
        private bool visible = true;
        internal Vector2 position;
        internal Vector2 scale = Vector2.One;

        public event Action VisibilityChanged;

        public Color Modulate { get; set; } = new Color(1, 1, 1);
        public Color SelfModulate { get; set; } = new Color(1, 1, 1);
        public int ZIndex { get; set; }

        public bool Visible
        {
            get => visible;
            set
            {
                if (visible == value) return;
                visible = value;
                if (IsInsideTree() && (parent as CanvasItem)?.IsVisibleInTree() != false)
                    PropagateVisibilityChanged();
            }
        }

        public void Show() => Visible = true;
        public void Hide() => Visible = false;

        /// <summary>Visibility passes down through canvas items only, as in the engine.</summary>
        public bool IsVisibleInTree() => IsInsideTree() && visible && (parent as CanvasItem)?.IsVisibleInTree() != false;

        public World2D GetWorld2D() => GetViewport().GetWorld2D();

        private void PropagateVisibilityChanged()
        {
            VisibilityChanged?.Invoke();
            foreach (var child in children.OfType<CanvasItem>().Where(c => c.visible).ToList())
                child.PropagateVisibilityChanged();
        }

        internal Vector2 GlobalScale => parent is CanvasItem p ? p.GlobalScale * scale : scale;

        internal Vector2 GlobalPositionInternal
        {
            get => parent is CanvasItem p ? p.GlobalPositionInternal + p.GlobalScale * position : position;
            set => position = parent is CanvasItem p ? (value - p.GlobalPositionInternal) / p.GlobalScale : value;
        }
    }

    public partial class Node2D : CanvasItem
    {
        public Vector2 Position { get => position; set => position = value; }
        public Vector2 Scale { get => scale; set => scale = value; }
        public Vector2 GlobalPosition { get => GlobalPositionInternal; set => GlobalPositionInternal = value; }
    }

    public partial class Control : CanvasItem
    {
        public Vector2 Position { get => position; set => position = value; }
        public Vector2 Scale { get => scale; set => scale = value; }
        public Vector2 GlobalPosition { get => GlobalPositionInternal; set => GlobalPositionInternal = value; }
        public Vector2 Size { get; set; }

        internal bool HasPoint(Vector2 worldPoint)
        {
            var local = (worldPoint - GlobalPosition) / GlobalScale;
            return local.X >= 0 && local.Y >= 0 && local.X < Size.X && local.Y < Size.Y;
        }
    }

    public partial class BaseButton : Control
    {
        public event Action ButtonDown;
        public event Action ButtonUp;

        public bool Disabled { get; set; }

        internal void EmitButtonDown() => ButtonDown?.Invoke();
        internal void EmitButtonUp() => ButtonUp?.Invoke();
    }

    public partial class Button : BaseButton
    {
        public string Text { get; set; } = "";
    }

    public partial class Label : Control
    {
        public string Text { get; set; } = "";
    }

    public partial class TextureRect : Control
    {
        public Texture2D Texture { get; set; }
    }

    public partial class ColorRect : Control
    {
        public Color Color { get; set; } = new Color(1, 1, 1);
    }

    public partial class Sprite2D : Node2D
    {
        public Texture2D Texture { get; set; }
    }

    /// <summary>Anchored at its top-left corner: the view shows the world from its position on.</summary>
    public partial class Camera2D : Node2D { }

    public partial class CpuParticles2D : Node2D
    {
        public int Restarts { get; private set; }

        /// <summary>
        /// Restart here only counts its calls in Restarts, a property Godot's class lacks. In Godot
        /// it clears the particles and starts emission over.
        /// </summary>
        public void Restart() => Restarts++;
    }

    public partial class AnimatedSprite2D : Node2D
    {
        private SpriteFrames spriteFrames;
        private bool playing;
        private double time;

        public event Action AnimationFinished;

        public StringName Animation { get; set; } = "default";

        public SpriteFrames SpriteFrames
        {
            get => spriteFrames;
            set { spriteFrames = value; time = 0; }
        }

        /// <summary>
        /// customSpeed and fromEnd are ignored here. In Godot they scale the playback speed and
        /// start the animation from its last frame.
        /// </summary>
        public void Play(StringName name = null, float customSpeed = 1f, bool fromEnd = false)
        {
            if (name != null && name != "") Animation = name;
            playing = true;
        }

        public void Pause() => playing = false;
        public bool IsPlaying() => playing;

        internal override void EngineProcess(double delta)
        {
            if (!playing || spriteFrames == null) return;
            double length = spriteFrames.GetFrameCount(Animation) / spriteFrames.GetAnimationSpeed(Animation);
            time += delta;
            if (time < length) return;
            if (spriteFrames.GetAnimationLoop(Animation))
                time = length > 0 ? time % length : 0;
            else
            {
                time = length;
                playing = false;
                AnimationFinished?.Invoke();
            }
        }
    }
}
