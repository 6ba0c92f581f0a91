// Stand-in for the Godot 4 engine and its C# API: 2D physics with rectangle shapes only. Once a
// frame each monitoring area compares what it overlaps with the frame before; ray queries meet
// the shapes of the objects on their mask.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    public partial class Shape2D : Resource { }

    public partial class RectangleShape2D : Shape2D
    {
        public Vector2 Size { get; set; } = new Vector2(20, 20);
    }

    public partial class CollisionShape2D : Node2D
    {
        public Shape2D Shape { get; set; }

        internal (Vector2 Min, Vector2 Max) Rect
        {
            get
            {
                // Any shape other than RectangleShape2D throws an InvalidCastException, and
                // rotation is ignored so every box stays axis-aligned; Godot handles every Shape2D
                // type and rotated shapes.
                var half = ((RectangleShape2D)Shape).Size * GlobalScale / 2;
                half = new Vector2(Math.Abs(half.X), Math.Abs(half.Y));
                return (GlobalPosition - half, GlobalPosition + half);
            }
        }
    }

    public partial class CollisionObject2D : Node2D
    {
        public uint CollisionLayer { get; set; } = 1;
        public uint CollisionMask { get; set; } = 1;

        internal List<(Vector2 Min, Vector2 Max)> Rects() =>
            children.OfType<CollisionShape2D>().Where(s => s.Shape != null).Select(s => s.Rect).ToList();
    }

    public partial class StaticBody2D : CollisionObject2D { }

    public partial class Area2D : CollisionObject2D
    {
        public delegate void AreaEnteredEventHandler(Area2D area);
        public delegate void AreaExitedEventHandler(Area2D area);
        public delegate void BodyEnteredEventHandler(Node2D body);
        public delegate void BodyExitedEventHandler(Node2D body);

        public event AreaEnteredEventHandler AreaEntered;
        public event AreaExitedEventHandler AreaExited;
        public event BodyEnteredEventHandler BodyEntered;
        public event BodyExitedEventHandler BodyExited;

        public class PropertyName
        {
            public static readonly StringName Monitoring = "monitoring";
        }

        public bool Monitoring { get; set; } = true;
        public bool Monitorable { get; set; } = true;

        internal List<CollisionObject2D> overlaps = new List<CollisionObject2D>();

        internal override void EngineExitTree() => overlaps.Clear();

        internal void UpdateOverlaps(List<(CollisionObject2D Obj, List<(Vector2 Min, Vector2 Max)> Rects)> world)
        {
            var mine = world.First(w => w.Obj == this).Rects;
            var now = !Monitoring ? new List<CollisionObject2D>() : world
                .Where(w => w.Obj != this && (w.Obj.CollisionLayer & CollisionMask) != 0 && (w.Obj is not Area2D a || a.Monitorable))
                .Where(w => w.Rects.Any(r => mine.Any(m => PhysicsServer.Overlap(r, m))))
                .Select(w => w.Obj).ToList();
            var exited = overlaps.Except(now).ToList();
            var entered = now.Except(overlaps).ToList();
            overlaps = now;
            foreach (var obj in exited)
                if (obj is Area2D area) AreaExited?.Invoke(area); else BodyExited?.Invoke(obj);
            foreach (var obj in entered)
                if (!IsInsideTree() || !obj.IsInsideTree()) overlaps.Remove(obj);
                else if (obj is Area2D area) AreaEntered?.Invoke(area); else BodyEntered?.Invoke(obj);
        }
    }

    internal static class PhysicsServer
    {
        internal static bool Overlap((Vector2 Min, Vector2 Max) a, (Vector2 Min, Vector2 Max) b) =>
            a.Min.X < b.Max.X && b.Min.X < a.Max.X && a.Min.Y < b.Max.Y && b.Min.Y < a.Max.Y;

        internal static List<(CollisionObject2D Obj, List<(Vector2 Min, Vector2 Max)> Rects)> World(SceneTree tree) =>
            tree.Root.InTreeOrder().OfType<CollisionObject2D>().Select(o => (o, o.Rects())).ToList();

        internal static void Step(SceneTree tree)
        {
            var world = World(tree);
            foreach (var (obj, _) in world)
                if (obj is Area2D area && area.IsInsideTree()) area.UpdateOverlaps(world);
        }
    }

    public partial class World2D : Resource
    {
        internal World2D(Viewport viewport) { DirectSpaceState = new PhysicsDirectSpaceState2D(viewport); }

        public PhysicsDirectSpaceState2D DirectSpaceState { get; }
    }

    public partial class PhysicsRayQueryParameters2D : RefCounted
    {
        public Vector2 From { get; set; }
        public Vector2 To { get; set; }
        public uint CollisionMask { get; set; } = uint.MaxValue;
        public bool CollideWithAreas { get; set; }
        public bool CollideWithBodies { get; set; } = true;
        public bool HitFromInside { get; set; }

        /// <summary>
        /// The exclude list is ignored, unlike Godot, which skips the listed objects in the query.
        /// </summary>
        public static PhysicsRayQueryParameters2D Create(Vector2 from, Vector2 to, uint collisionMask = uint.MaxValue, Collections.Array exclude = null) =>
            new PhysicsRayQueryParameters2D { From = from, To = to, CollisionMask = collisionMask };
    }

    public partial class PhysicsDirectSpaceState2D : GodotObject
    {
        private readonly Viewport viewport;

        internal PhysicsDirectSpaceState2D(Viewport viewport) { this.viewport = viewport; }

        /// <summary>The nearest object on the mask whose shape the segment meets, or an empty dictionary.</summary>
        public Collections.Dictionary IntersectRay(PhysicsRayQueryParameters2D parameters)
        {
            var result = new Collections.Dictionary();
            double best = double.MaxValue;
            foreach (var (obj, rects) in PhysicsServer.World(viewport.GetTree()))
            {
                if ((obj.CollisionLayer & parameters.CollisionMask) == 0) continue;
                if (obj is Area2D ? !parameters.CollideWithAreas : !parameters.CollideWithBodies) continue;
                foreach (var rect in rects)
                {
                    double? t = Enter(parameters.From, parameters.To, rect, parameters.HitFromInside);
                    if (t == null || t >= best) continue;
                    best = t.Value;
                    // Only collider and position are filled in, unlike Godot, which also returns
                    // the normal, collider id, rid, shape index and metadata.
                    result["collider"] = obj;
                    result["position"] = parameters.From + (parameters.To - parameters.From) * (float)t.Value;
                }
            }
            return result;
        }

        /// <summary>Where along the segment (0 to 1) it enters the rectangle, by the slab method.</summary>
        private static double? Enter(Vector2 from, Vector2 to, (Vector2 Min, Vector2 Max) rect, bool hitFromInside)
        {
            bool inside = from.X >= rect.Min.X && from.X <= rect.Max.X && from.Y >= rect.Min.Y && from.Y <= rect.Max.Y;
            if (inside) return hitFromInside ? 0 : null;
            double enter = 0, leave = 1;
            float[] start = { from.X, from.Y }, dir = { to.X - from.X, to.Y - from.Y };
            float[] min = { rect.Min.X, rect.Min.Y }, max = { rect.Max.X, rect.Max.Y };
            for (int axis = 0; axis < 2; axis++)
            {
                if (dir[axis] == 0)
                {
                    if (start[axis] < min[axis] || start[axis] > max[axis]) return null;
                    continue;
                }
                double t1 = (min[axis] - start[axis]) / dir[axis], t2 = (max[axis] - start[axis]) / dir[axis];
                enter = Math.Max(enter, Math.Min(t1, t2));
                leave = Math.Min(leave, Math.Max(t1, t2));
            }
            return enter <= leave ? enter : null;
        }
    }
}
