// Stand-in for the Godot 4 engine and its C# API: tweens. Steps run one after another, the
// tweeners of one step together; every curve is linear.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    public partial class Tween : RefCounted
    {
        public enum TransitionType { Linear, Sine, Quint, Quart, Quad, Expo, Elastic, Cubic, Circ, Bounce, Back, Spring }

        internal readonly Node bound;
        private readonly List<List<Tweener>> steps = new List<List<Tweener>>();
        private bool parallel;
        private bool defaultParallel;
        private int running;
        private bool killed;

        internal Tween(Node bound) { this.bound = bound; }

        public PropertyTweener TweenProperty(GodotObject @object, NodePath property, Variant finalVal, double duration) =>
            Push(new PropertyTweener(@object, property.ToString(), finalVal.Obj, duration));

        public IntervalTweener TweenInterval(double time) => Push(new IntervalTweener(time));

        public CallbackTweener TweenCallback(Callable callback) => Push(new CallbackTweener(callback));

        public Tween SetParallel(bool parallel = true)
        {
            defaultParallel = this.parallel = parallel;
            return this;
        }

        public Tween Chain()
        {
            parallel = false;
            return this;
        }

        public void Kill() => killed = true;

        private T Push<T>(T tweener) where T : Tweener
        {
            if (!parallel || steps.Count == 0) steps.Add(new List<Tweener>());
            steps[^1].Add(tweener);
            parallel = defaultParallel;
            return tweener;
        }

        /// <summary>Advances the tween; true once it has finished or been killed.</summary>
        internal bool Step(double delta)
        {
            // A tween with no steps counts as finished at its first Step. Godot instead reports an
            // error for a tween started with no tweeners.
            while (!killed && running < steps.Count)
            {
                // Each tweener gets the whole delta; the step hands on what its slowest one left.
                double left = steps[running].Select(t => t.Step(delta)).Min();
                if (left < 0) return false;
                running++;
                delta = left;
            }
            return true;
        }
    }

    public abstract partial class Tweener : RefCounted
    {
        /// <summary>Returns the time left over once finished, or -1 while still running.</summary>
        internal abstract double Step(double delta);
    }

    public partial class IntervalTweener : Tweener
    {
        private readonly double duration;
        private double elapsed;

        internal IntervalTweener(double duration) { this.duration = duration; }

        internal override double Step(double delta)
        {
            if (elapsed >= duration) return delta;
            elapsed += delta;
            return elapsed >= duration ? elapsed - duration : -1;
        }
    }

    public partial class CallbackTweener : Tweener
    {
        private readonly Callable callback;
        private bool done;

        internal CallbackTweener(Callable callback) { this.callback = callback; }

        internal override double Step(double delta)
        {
            if (!done) callback.Call();
            done = true;
            return delta;
        }
    }

    public partial class PropertyTweener : Tweener
    {
        private readonly GodotObject target;
        private readonly string property;
        private readonly double duration;
        private object initial;
        private object final;
        private bool relative;
        private double elapsed;

        internal PropertyTweener(GodotObject target, string property, object final, double duration)
        {
            this.target = target;
            this.property = PascalName(property);
            this.final = final;
            this.duration = duration;
        }

        public PropertyTweener AsRelative()
        {
            relative = true;
            return this;
        }

        public PropertyTweener SetTrans(Tween.TransitionType trans) => this;

        internal override double Step(double delta)
        {
            if (elapsed >= duration && initial != null) return delta;
            if (initial == null)
            {
                // The start value is read when the step begins, as the engine does.
                initial = target.Get(property);
                if (relative) final = Add(initial, final);
            }
            elapsed += delta;
            float weight = duration <= 0 ? 1 : (float)Math.Min(elapsed / duration, 1);
            if (GodotObject.IsInstanceValid(target))
                target.Set(property, Variant.From(Lerp(initial, final, weight)));
            return elapsed >= duration ? elapsed - duration : -1;
        }

        /// <summary>
        /// Relative values are added only for Vector2, Color and numbers converted to float. Godot
        /// also adds other Variant types that support addition.
        /// </summary>
        private static object Add(object a, object b) => a switch
        {
            Vector2 v => v + (Vector2)b,
            Color c => c + (Color)b,
            _ => Convert.ToSingle(a) + Convert.ToSingle(b),
        };

        private static object Lerp(object from, object to, float weight) => from switch
        {
            Vector2 v => v.Lerp((Vector2)to, weight),
            Color c => c.Lerp((Color)to, weight),
            _ => Convert.ToSingle(from) + (Convert.ToSingle(to) - Convert.ToSingle(from)) * weight,
        };
    }
}
