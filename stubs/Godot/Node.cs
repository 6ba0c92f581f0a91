// Stand-in for the Godot 4 engine and its C# API: nodes and the scene tree, which runs the
// frames (physics overlaps, _Process, tweens, then deferred sets, frees and scene changes).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    public partial class Node : GodotObject
    {
        public enum InternalMode { Disabled, Front, Back }

        internal Node parent;
        internal readonly List<Node> children = new List<Node>();
        internal SceneTree tree;
        private bool readyCalled;

        public StringName Name { get; set; }
        public string SceneFilePath { get; set; } = "";

        public Node() { Name = GetType().Name; }

        public virtual void _EnterTree() { }
        public virtual void _ExitTree() { }
        public virtual void _Ready() { }
        public virtual void _Process(double delta) { }
        public virtual string[] _GetConfigurationWarnings() => null;

        public void UpdateConfigurationWarnings() { }

        public SceneTree GetTree() => tree;
        public bool IsInsideTree() => tree != null;
        public Node GetParent() => parent;
        public Viewport GetViewport() => tree?.Root;
        public int GetChildCount(bool includeInternal = false) => children.Count;
        public Node GetChild(int idx, bool includeInternal = false) => children[idx < 0 ? children.Count + idx : idx];
        public T GetChild<T>(int idx, bool includeInternal = false) where T : class => (T)(object)GetChild(idx);

        public void AddChild(Node node, bool forceReadableName = false, InternalMode @internal = InternalMode.Disabled)
        {
            // A node that already has a parent is not removed from the old parent's children or
            // refused here, unlike Godot, which reports an error. Duplicate names are also kept,
            // since forceReadableName and the internal mode are ignored.
            node.parent = this;
            children.Add(node);
            if (tree == null) return;
            node.PropagateEnter(tree);
            node.PropagateReady();
        }

        public void RemoveChild(Node node)
        {
            if (tree != null) node.PropagateExit();
            children.Remove(node);
            node.parent = null;
        }

        public void QueueFree() => SceneTree.Instance.deleteQueue.Add(this);

        public Tween CreateTween()
        {
            var tween = new Tween(this);
            SceneTree.Instance.tweens.Add(tween);
            return tween;
        }

        /// <summary>The engine's own work on entering the tree, each frame and on leaving it.</summary>
        internal virtual void EngineEnterTree() { }
        internal virtual void EngineProcess(double delta) { }
        internal virtual void EngineExitTree() { }

        private void PropagateEnter(SceneTree sceneTree)
        {
            tree = sceneTree;
            EngineEnterTree();
            _EnterTree();
            foreach (var child in children.ToList()) child.PropagateEnter(sceneTree);
        }

        private void PropagateReady()
        {
            foreach (var child in children.ToList()) child.PropagateReady();
            if (readyCalled) return;
            readyCalled = true;
            _Ready();
        }

        private void PropagateExit()
        {
            foreach (var child in children.ToList()) child.PropagateExit();
            _ExitTree();
            EngineExitTree();
            foreach (var tween in tree.tweens.Where(t => t.bound == this)) tween.Kill();
            tree = null;
        }

        internal void MarkFreed()
        {
            freed = true;
            foreach (var child in children) child.MarkFreed();
        }

        /// <summary>This node and its descendants, parents before children, as the engine walks them.</summary>
        internal IEnumerable<Node> InTreeOrder()
        {
            yield return this;
            foreach (var child in children.ToList())
                foreach (var node in child.InTreeOrder())
                    yield return node;
        }
    }

    public partial class Viewport : Node
    {
        private readonly World2D world;

        public Viewport() { world = new World2D(this); }

        public Vector2 GetMousePosition() => Input.mousePosition;
        /// <summary>
        /// This returns the first Camera2D in tree order whether or not it is enabled, unlike
        /// Godot, which returns the viewport's current camera.
        /// </summary>
        public Camera2D GetCamera2D() => InTreeOrder().OfType<Camera2D>().FirstOrDefault();
        public World2D GetWorld2D() => world;
    }

    public partial class Window : Viewport
    {
        public Vector2I Size { get; set; } = new Vector2I(1152, 648);
    }

    public partial class SceneTree : GodotObject
    {
        /// <summary>The running tree; input, frees, tweens and deferred sets go to it.</summary>
        internal static SceneTree Instance;

        internal readonly List<Action> deferred = new List<Action>();
        internal readonly List<Node> deleteQueue = new List<Node>();
        internal readonly List<Tween> tweens = new List<Tween>();
        private string pendingScene;
        private bool quitRequested;

        public Window Root { get; }
        public Node CurrentScene { get; private set; }
        public bool HasQuit { get; private set; }

        public SceneTree()
        {
            Instance = this;
            Root = new Window { Name = "root", tree = this };
            Input.Reset();
            Engine.TimeScale = 1.0;
        }

        public void Quit(int exitCode = 0) => quitRequested = true;

        public Error ChangeSceneToFile(string path)
        {
            // Nothing is loaded until Flush, so a bad path still gives Ok here, unlike Godot,
            // which returns an error when the scene cannot be loaded.
            pendingScene = path;
            return Error.Ok;
        }

        public Error ReloadCurrentScene() => ChangeSceneToFile(CurrentScene.SceneFilePath);

        /// <summary>Runs one frame of <paramref name="delta"/> seconds, scaled by Engine.TimeScale.</summary>
        public void Frame(double delta)
        {
            double scaled = delta * Engine.TimeScale;
            // Physics runs once per rendered frame with no _PhysicsProcess call, unlike Godot,
            // which steps physics at its own fixed rate.
            PhysicsServer.Step(this);
            foreach (var node in Root.InTreeOrder().ToList())
            {
                if (!node.IsInsideTree()) continue;
                node.EngineProcess(scaled);
                node._Process(scaled);
            }
            foreach (var tween in tweens.ToList())
                if (tween.Step(scaled)) tweens.Remove(tween);
            Flush();
        }

        /// <summary>The end of a frame: deferred sets, queued frees, a quit and a scene change.</summary>
        public void Flush()
        {
            foreach (var action in deferred.ToList()) action();
            deferred.Clear();
            foreach (var node in deleteQueue.ToList())
            {
                node.parent?.RemoveChild(node);
                node.MarkFreed();
            }
            deleteQueue.Clear();
            if (quitRequested) HasQuit = true;
            if (pendingScene == null || HasQuit) return;
            string path = pendingScene;
            pendingScene = null;
            if (CurrentScene != null)
            {
                Root.RemoveChild(CurrentScene);
                CurrentScene.MarkFreed();
            }
            CurrentScene = ResourceLoader.Load<PackedScene>(path).Instantiate();
            Root.AddChild(CurrentScene);
        }
    }
}
