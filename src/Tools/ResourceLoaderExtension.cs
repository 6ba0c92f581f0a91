using System.Collections.Generic;
using Godot;

namespace Quavelia.PoniesVsZebras.Tools
{
    public static class ResourceLoaderExtension
    {
        public static List<T> LoadAllResourcesInFolder<T>(string folder) where T : Resource
        {
            List<T> resources = new List<T>();

            string directory = $"res://{folder}";

            if (!DirAccess.DirExistsAbsolute(directory))
            {
                GD.PushWarning($"Directory to load from not found! '{folder}'");
                return resources;
            }

            // Reads only the top level, not subfolders. Names are those before export, also in
            // an exported build where the files are packed or remapped.
            string[] files = ResourceLoader.ListDirectory(directory);

            if (files.Length == 0)
            {
                GD.Print("No files found in directory!");
                return resources;
            }

            for (int i = 0; i < files.Length; i++)
            {
                string file = files[i];
                string path = $"{directory}/{file}";
                // CacheMode.Reuse returns cached instances, so several callers may get the same
                // resource objects; null results are skipped.
                var resource = ResourceLoader.Load<T>(path, null, ResourceLoader.CacheMode.Reuse);

                if (resource != null)
                    resources.Add(resource);
            }

            if (resources.Count == 0)
            {
                GD.Print("No files of type T found in directory!");
            }
            return resources;
        }
    }
}
