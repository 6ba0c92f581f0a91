// Stand-in for the Godot 4 engine and its C# API: objects, variants, names, callables,
// collections, attributes and the printing functions.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace Godot
{
    public partial class GodotObject : IDisposable
    {
        internal bool freed;

        public static bool IsInstanceValid(GodotObject instance) => instance != null && !instance.freed;

        /// <summary>
        /// Sets an exported field or property by its C# name (or its snake_case engine name), as
        /// the scene loader does.
        /// </summary>
        public void Set(StringName property, Variant value)
        {
            string name = property.ToString();
            string pascal = PascalName(name);
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type type = GetType(); type != null; type = type.BaseType)
            {
                foreach (string candidate in new[] { name, pascal })
                {
                    if (type.GetField(candidate, flags | BindingFlags.DeclaredOnly) is FieldInfo field)
                    {
                        field.SetValue(this, Convert(value.Obj, field.FieldType));
                        return;
                    }
                    if (type.GetProperty(candidate, flags | BindingFlags.DeclaredOnly) is PropertyInfo prop && prop.CanWrite)
                    {
                        prop.SetValue(this, Convert(value.Obj, prop.PropertyType));
                        return;
                    }
                }
            }
            // An unknown name throws here, unlike Godot, whose Set leaves the object unchanged
            // without raising an exception.
            throw new ArgumentException($"{GetType().Name} has no property '{name}'");
        }

        public void SetDeferred(StringName property, Variant value) =>
            SceneTree.Instance.deferred.Add(() => Set(property, value));

        /// <summary>The C# name of an engine property: snake_case becomes PascalCase.</summary>
        internal static string PascalName(string name) =>
            string.Concat(Array.ConvertAll(name.Split('_'), p => p.Length == 0 ? p : char.ToUpperInvariant(p[0]) + p.Substring(1)));

        internal object Get(string csName) =>
            GetType().GetProperty(csName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(this);

        private static object Convert(object value, Type type) =>
            value == null || type.IsInstanceOfType(value) ? value : System.Convert.ChangeType(value, type);

        /// <summary>
        /// Dispose does nothing in this stub, whereas Godot's releases the object's native handle.
        /// </summary>
        public void Dispose() { }
    }

    public partial class RefCounted : GodotObject { }

    public struct Variant : IEquatable<Variant>
    {
        private object obj;

        public object Obj => obj;

        public static Variant From<T>(in T from) => new Variant { obj = from };

        public Vector2 AsVector2() => (Vector2)obj;

        public static implicit operator Variant(bool from) => From(from);
        public static implicit operator Variant(int from) => From(from);
        public static implicit operator Variant(uint from) => From(from);
        public static implicit operator Variant(float from) => From(from);
        public static implicit operator Variant(string from) => From(from);
        public static implicit operator Variant(Vector2 from) => From(from);
        public static implicit operator Variant(Vector2I from) => From(from);
        public static implicit operator Variant(Color from) => From(from);
        public static implicit operator Variant(GodotObject from) => From(from);
        public static implicit operator Variant(GodotObject[] from) => From(from);
        public static implicit operator Variant(StringName from) => From(from);

        public bool Equals(Variant other) => Equals(obj, other.obj);
        public override bool Equals(object other) => other is Variant v && Equals(v);
        public override int GetHashCode() => obj?.GetHashCode() ?? 0;
        public override string ToString() => obj?.ToString() ?? "<null>";
    }

    public sealed class StringName : IEquatable<StringName>
    {
        private readonly string name;

        public StringName(string name) { this.name = name ?? ""; }

        public static implicit operator StringName(string from) => new StringName(from);
        public static implicit operator string(StringName from) => from?.name;
        public static bool operator ==(StringName a, StringName b) => Equals(a, b);
        public static bool operator !=(StringName a, StringName b) => !Equals(a, b);
        public bool Equals(StringName other) => other is not null && other.name == name;
        public override bool Equals(object obj) => obj is StringName s && Equals(s);
        public override int GetHashCode() => name.GetHashCode();
        public override string ToString() => name;
    }

    public sealed class NodePath
    {
        private readonly string path;

        public NodePath(string path) { this.path = path; }

        public static implicit operator NodePath(string from) => new NodePath(from);
        public override string ToString() => path;
    }

    public readonly struct Callable
    {
        private readonly Action action;

        private Callable(Action action) { this.action = action; }

        public static Callable From(Action action) => new Callable(action);

        /// <summary>
        /// Call takes no arguments and returns nothing here, unlike Godot's Callable.Call, which
        /// takes variant arguments and returns a Variant.
        /// </summary>
        public void Call() => action();
    }

    public enum PropertyHint { None, Range, Enum, Layers2DPhysics, File }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ExportAttribute : Attribute
    {
        /// <summary>
        /// The hint and hint string are dropped in this stub, unlike Godot's attribute, which keeps
        /// them as properties.
        /// </summary>
        public ExportAttribute(PropertyHint hint = PropertyHint.None, string hintString = "") { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class GlobalClassAttribute : Attribute { }

    public enum Error { Ok }

    public static class GD
    {
        public static void Print(params object[] what) => Console.WriteLine(string.Concat(what));
        public static void PrintErr(params object[] what) => Console.Error.WriteLine(string.Concat(what));
        public static void PushWarning(params object[] what) => Console.Error.WriteLine("WARNING: " + string.Concat(what));
        public static T Load<T>(string path) where T : class => ResourceLoader.Load<T>(path);
    }

    public static class Time
    {
        /// <summary>
        /// The clock starts the first time Time is used rather than at engine start, so ticks count
        /// from that moment.
        /// </summary>
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        public static ulong GetTicksUsec() => (ulong)(clock.Elapsed.Ticks / 10);
    }

    public static class Engine
    {
        public static double TimeScale { get; set; } = 1.0;
    }

    public static class DisplayServer
    {
        /// <summary>
        /// The screen argument is ignored and the root window's size comes back, unlike Godot,
        /// which reports the monitor's size.
        /// </summary>
        public static Vector2I ScreenGetSize(int screen = -1) => SceneTree.Instance.Root.Size;
    }
}

namespace Godot.Collections
{
    /// <summary>Keys and values are variants; a missing key throws, as in the engine.</summary>
    public class Dictionary : System.Collections.Generic.Dictionary<Variant, Variant> { }

    public class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue> { }

    public class Array : List<Variant> { }
}
