// Stand-in for the Unity engine's data and scene services: Resources (assets read from JSON files
// beside the program), JsonUtility, PlayerPrefs (kept in a JSON file) and SceneManager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class Resources
    {
        // Reads Resources/path.json beside the program into a new T; null when there is no file.
        public static T Load<T>(string path) where T : Object
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            return File.Exists(file) ? JsonUtility.FromJson<T>(File.ReadAllText(file)) : null;
        }
    }

    public static class JsonUtility
    {
        // Public fields only, as the engine serializes them.
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver
            {
                Modifiers =
                {
                    info =>
                    {
                        foreach (var property in info.Properties.Where(p => p.AttributeProvider is PropertyInfo).ToList())
                        {
                            info.Properties.Remove(property);
                        }
                    }
                }
            }
        };

        public static string ToJson(object obj)
        {
            return JsonSerializer.Serialize(obj, obj.GetType(), options);
        }

        /// <summary>
        /// Unlike Unity, which refuses types derived from UnityEngine.Object here, any type is
        /// read. Private fields marked for serialization are skipped.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, options);
        }
    }

    public static class PlayerPrefs
    {
        private class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        private static string path = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");
        private static Store store;

        // The file the values are kept in; beside the program unless pointed elsewhere.
        public static string FilePath
        {
            get { return path; }
            set
            {
                path = value;
                store = null;
            }
        }

        private static Store Values
        {
            get
            {
                return store ??= File.Exists(path) ? JsonUtility.FromJson<Store>(File.ReadAllText(path)) : new Store();
            }
        }

        private static void Save()
        {
            File.WriteAllText(path, JsonUtility.ToJson(Values));
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.ints.TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values.ints[key] = value;
            // Unlike Unity, which writes prefs to disk on PlayerPrefs.Save or on quitting, every
            // change writes the file at once.
            Save();
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.strings.TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values.strings[key] = value;
            Save();
        }

        public static void DeleteKey(string key)
        {
            Values.ints.Remove(key);
            Values.strings.Remove(key);
            Save();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int handle;

        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public string path { get { return "Assets/Scenes/" + name + ".unity"; } }

        public bool IsValid()
        {
            return handle != 0;
        }
    }

    public static class SceneManager
    {
        private static readonly List<string> built = new List<string>();
        private static Scene active;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        public static int sceneCount
        {
            get { return active.IsValid() ? 1 : 0; }
        }

        public static Scene GetActiveScene()
        {
            return active;
        }

        public static Scene GetSceneAt(int index)
        {
            // The index is ignored and the active scene returned, where Unity throws for an index
            // out of range.
            return active;
        }

        // The old scene's objects go; build makes the new scene's objects, whose Awakes run before
        // the events.
        internal static void Load(string name, Action build)
        {
            var old = active;
            Engine.Clear();
            if (old.IsValid())
            {
                sceneUnloaded?.Invoke(old);
            }
            if (!built.Contains(name))
            {
                built.Add(name);
            }
            active = new Scene { handle = old.handle + 1, name = name, buildIndex = built.IndexOf(name) };
            build();
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
            activeSceneChanged?.Invoke(old, active);
        }
    }
}
