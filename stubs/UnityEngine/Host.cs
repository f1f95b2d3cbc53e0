// Stand-in for the Unity engine: Host is the host's side, not the engine's. It registers and loads scenes, runs
// frames, holds the mouse and sets where the game's data is kept.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// What the host (the game's start, or a test) does to drive the engine.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// Registers the builder that creates the objects of the scene called name.
        /// </summary>
        public static void RegisterScene(string name, Action build)
        {
            Engine.scenes[name] = build;
        }

        /// <summary>
        /// Loads a scene at once: the old scene is destroyed, the builder runs, then Awake and OnEnable run for every
        /// active object in build order.
        /// </summary>
        public static void LoadScene(string name)
        {
            Engine.LoadScene(name);
        }

        /// <summary>
        /// One frame: time, input, Start, trigger contacts, Update, coroutines, then a pending scene load.
        /// </summary>
        public static void Frame()
        {
            Engine.Frame();
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds / Time.deltaTime);
            for (int i = 0; i < frames; i++)
            {
                Engine.Frame();
            }
        }

        /// <summary>
        /// Whether the finger (mouse button 0) is down.
        /// </summary>
        public static bool MouseHeld
        {
            get { return Engine.mouseHeld; }
            set { Engine.mouseHeld = value; }
        }

        /// <summary>
        /// The finger's position in screen pixels.
        /// </summary>
        public static Vector3 MousePosition
        {
            get { return Engine.mousePosition; }
            set { Engine.mousePosition = value; }
        }

        /// <summary>
        /// Sets Application.persistentDataPath and reloads PlayerPrefs from it.
        /// </summary>
        public static void SetPersistentDataPath(string path)
        {
            Application.dataPath = path;
            PlayerPrefs.Load();
        }

        /// <summary>
        /// Takes go and its tree out of play: no messages, no physics, not Camera.main, not in Objects. It stays
        /// active, so Instantiate makes active copies in play. Returns go.
        /// </summary>
        public static GameObject Prefab(GameObject go)
        {
            var tree = new List<GameObject>();
            Engine.Flatten(go.transform, tree);
            foreach (GameObject g in tree)
            {
                g.inPlay = false;
            }
            foreach (GameObject g in tree)
            {
                Engine.Sync(g);
            }
            return go;
        }

        /// <summary>
        /// The objects in play, active or not, in the order they were made.
        /// </summary>
        public static IEnumerable<GameObject> Objects => Engine.objects.Where(go => go.inPlay).ToList();

        /// <summary>
        /// The address last given to Application.OpenURL.
        /// </summary>
        public static string LastOpenedUrl => Engine.lastUrl;

        /// <summary>
        /// Destroys and forgets everything: objects, prefabs, registered scenes; Time.time back to 0, mouse up, no
        /// pending load.
        /// </summary>
        public static void Reset()
        {
            Engine.Reset();
        }
    }
}
