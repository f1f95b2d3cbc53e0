// Stand-in for the Unity engine: Time, Input, Application, PlayerPrefs (kept in a file), Debug and the scene
// manager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Frames last a fixed 1/60 s.
    /// </summary>
    public static class Time
    {
        public static float deltaTime => 1f / 60f;

        public static float time => Engine.frame * (1f / 60f);
    }

    /// <summary>
    /// The finger, as mouse button 0, as the host sets it.
    /// </summary>
    public static class Input
    {
        public static Vector3 mousePosition => Engine.mousePosition;

        /// <summary>
        /// True only in the frame the button went down.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && Engine.mouseDown;

        public static bool GetMouseButton(int button) => button == 0 && Engine.mouseHeld;
    }

    public static class Application
    {
        internal static string dataPath = Path.Combine(Path.GetTempPath(), "engine-stand-in-data");

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// A folder kept from one run to the next.
        /// </summary>
        public static string persistentDataPath => dataPath;

        /// <summary>
        /// Prints the address; the host reads it back as Host.LastOpenedUrl.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL: " + url);
            Engine.lastUrl = url;
        }
    }

    /// <summary>
    /// Saved ints and strings, kept in PlayerPrefs.json under persistentDataPath and written on every change.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Store store;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Store Data
        {
            get
            {
                if (store == null)
                {
                    Load();
                }
                return store;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Data.Ints.TryGetValue(key, out int v) ? v : defaultValue;

        public static string GetString(string key, string defaultValue = "") => Data.Strings.TryGetValue(key, out string v) ? v : defaultValue;

        public static void SetInt(string key, int value)
        {
            Remove(key);
            Data.Ints[key] = value;
            Save();
        }

        public static void SetString(string key, string value)
        {
            Remove(key);
            Data.Strings[key] = value;
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Data));
        }

        private static void Remove(string key)
        {
            Data.Ints.Remove(key);
            Data.Strings.Remove(key);
        }

        internal static void Load()
        {
            store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
        }

        private sealed class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }
    }

    /// <summary>
    /// Messages to the console; errors go to standard error.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// A scene, known by its name.
    /// </summary>
    public struct Scene
    {
        internal Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }
    }

    /// <summary>
    /// Scene loads requested by the game run at the end of the frame.
    /// </summary>
    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene(Engine.activeScene);

        public static void LoadScene(string sceneName)
        {
            if (Engine.scenes.ContainsKey(sceneName))
            {
                Engine.pendingScene = sceneName;
            }
            else
            {
                Debug.LogError("Scene '" + sceneName + "' is not registered with the host.");
            }
        }
    }
}
