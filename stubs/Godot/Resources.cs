// Stand-in for the Godot 4 engine and its C# API: resources, the loader's cache, scenes,
// textures, sprite frames and audio. No file is parsed and no sound is played.
using System;
using System.Collections.Generic;

namespace Godot
{
    public partial class Resource : RefCounted
    {
        public string ResourcePath { get; set; } = "";

        /// <summary>Puts this resource into the loader's cache under <paramref name="path"/>.</summary>
        public void TakeOverPath(string path)
        {
            ResourcePath = path;
            ResourceLoader.cache[path] = this;
        }
    }

    public static class ResourceLoader
    {
        public enum CacheMode { Ignore, Reuse, Replace, IgnoreDeep, ReplaceDeep }

        internal static readonly Dictionary<string, Resource> cache = new Dictionary<string, Resource>();

        /// <summary>Only resources taken over into the cache can be loaded; others give null.</summary>
        public static T Load<T>(string path, string typeHint = null, CacheMode cacheMode = CacheMode.Reuse) where T : class
        {
            if (cache.TryGetValue(path, out var resource)) return resource as T;
            GD.PrintErr($"Resource file not found: {path}");
            return null;
        }

        /// <summary>The cached resources' names in the folder, and its subfolders ending in a slash.</summary>
        public static string[] ListDirectory(string directoryPath)
        {
            var prefix = directoryPath.TrimEnd('/') + "/";
            var names = new SortedSet<string>();
            foreach (var path in cache.Keys)
                if (path.StartsWith(prefix))
                {
                    var rest = path.Substring(prefix.Length);
                    names.Add(rest.Contains('/') ? rest.Substring(0, rest.IndexOf('/') + 1) : rest);
                }
            return new List<string>(names).ToArray();
        }
    }

    /// <summary>Folders under res:// are those that hold a cached resource.</summary>
    public partial class DirAccess : RefCounted
    {
        public static bool DirExistsAbsolute(string path) => ResourceLoader.ListDirectory(path).Length > 0;
    }

    /// <summary>Built from the function that makes its node tree, since no scene file is parsed.</summary>
    public partial class PackedScene : Resource
    {
        public enum GenEditState { Disabled, Instance, Main, MainInherited }

        private readonly Func<Node> build;

        public PackedScene(Func<Node> build) { this.build = build; }

        public Node Instantiate(GenEditState editState = GenEditState.Disabled)
        {
            var node = build();
            node.SceneFilePath = ResourcePath;
            return node;
        }

        public T Instantiate<T>(GenEditState editState = GenEditState.Disabled) where T : class => (T)(object)Instantiate();
    }

    public partial class Texture2D : Resource { }

    public partial class PlaceholderTexture2D : Texture2D
    {
        public Vector2 Size { get; set; }
    }

    public partial class SpriteFrames : Resource
    {
        private class Anim
        {
            public int Frames;
            public double Speed = 5;
            public bool Loop = true;
        }

        private readonly Dictionary<string, Anim> animations = new Dictionary<string, Anim> { ["default"] = new Anim() };

        /// <summary>
        /// This stub only counts frames: the texture, duration and position are dropped. An unknown
        /// animation throws KeyNotFoundException, whereas Godot stores each frame and reports an
        /// error for an animation that does not exist.
        /// </summary>
        public void AddFrame(StringName anim, Texture2D texture, float duration = 1f, int atPosition = -1) => animations[anim].Frames++;
        public void SetAnimationSpeed(StringName anim, double fps) => animations[anim].Speed = fps;
        public void SetAnimationLoop(StringName anim, bool loop) => animations[anim].Loop = loop;
        public int GetFrameCount(StringName anim) => animations[anim].Frames;
        public double GetAnimationSpeed(StringName anim) => animations[anim].Speed;
        public bool GetAnimationLoop(StringName anim) => animations[anim].Loop;
    }

    public partial class AudioStream : Resource { }

    public partial class AudioStreamPolyphonic : AudioStream
    {
        public int Polyphony { get; set; } = 32;
    }

    public partial class AudioStreamPlayback : RefCounted { }

    public partial class AudioStreamPlaybackPolyphonic : AudioStreamPlayback
    {
        private long streams;

        /// <summary>Returns the id of the stream started.</summary>
        public long PlayStream(AudioStream stream, float fromOffset = 0, float volumeDb = 0, float pitchScale = 1f) => ++streams;
    }

    /// <summary>What a player keeps: its stream, whether it plays and where.</summary>
    internal class AudioState
    {
        public AudioStream Stream;
        public bool Playing;
        public double Position;
        public AudioStreamPlayback Playback;

        public void Play(float from)
        {
            Playing = true;
            Position = from;
            Playback = Stream is AudioStreamPolyphonic ? new AudioStreamPlaybackPolyphonic() : new AudioStreamPlayback();
        }

        public void Step(double delta)
        {
            // Position grows by the full delta while playing, with no stream length, looping or
            // pitch. In Godot the position follows the stream.
            if (Playing) Position += delta;
        }
    }

    public partial class AudioStreamPlayer : Node
    {
        private readonly AudioState state = new AudioState();

        public AudioStream Stream { get => state.Stream; set => state.Stream = value; }
        public bool Autoplay { get; set; }
        public bool Playing => state.Playing;

        public void Play(float fromPosition = 0f) => state.Play(fromPosition);
        public void Stop() => state.Playing = false;
        public float GetPlaybackPosition() => (float)state.Position;
        public AudioStreamPlayback GetStreamPlayback() => state.Playback;

        internal override void EngineEnterTree() { if (Autoplay) Play(); }
        internal override void EngineProcess(double delta) => state.Step(delta);
    }

    public partial class AudioStreamPlayer2D : Node2D
    {
        private readonly AudioState state = new AudioState();

        public AudioStream Stream { get => state.Stream; set => state.Stream = value; }
        public bool Autoplay { get; set; }
        public bool Playing => state.Playing;

        public void Play(float fromPosition = 0f) => state.Play(fromPosition);
        public void Stop() => state.Playing = false;
        public float GetPlaybackPosition() => (float)state.Position;
        public AudioStreamPlayback GetStreamPlayback() => state.Playback;

        internal override void EngineEnterTree() { if (Autoplay) Play(); }
        internal override void EngineProcess(double delta) => state.Step(delta);
    }
}
