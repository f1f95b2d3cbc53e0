// Stand-in for the Unity engine: the player loop (scenes, messages, coroutines, trigger contacts, Instantiate).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The engine's own state and loop; Host drives it.
    /// </summary>
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static string activeScene = "";
        internal static string pendingScene;
        internal static int frame;
        internal static bool mouseHeld, mouseDown;
        internal static Vector3 mousePosition;
        internal static string lastUrl;

        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static HashSet<(int, int)> touching = new HashSet<(int, int)>();
        private static bool holding, mouseWasHeld;

        internal static bool Live(GameObject go) => go.inPlay && go.activeInHierarchy;

        /// <summary>
        /// Destroys the old scene (all but DontDestroyOnLoad trees), runs the builder with Awake and OnEnable held
        /// back, then runs them object by object in build order.
        /// </summary>
        internal static void LoadScene(string name)
        {
            if (!scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError("Scene '" + name + "' is not registered with the host.");
                return;
            }
            foreach (GameObject go in objects.ToList())
            {
                if (go.transform.parent == null && !go.dontDestroyOnLoad)
                {
                    Destroy(go);
                }
            }
            activeScene = name;
            holding = true;
            try
            {
                build();
            }
            finally
            {
                holding = false;
            }
            foreach (GameObject go in objects.ToList())
            {
                Sync(go);
            }
        }

        internal static void Frame()
        {
            frame++;
            mouseDown = mouseHeld && !mouseWasHeld;
            mouseWasHeld = mouseHeld;
            // As in the engine, scripts made during the last frame start before this frame's physics.
            var behaviours = objects.SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour mb in behaviours)
            {
                if (mb.enableSent && !mb.started)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            }
            // Trigger contacts are checked exactly once per frame here, between Start and Update.
            // Unity checks them on the fixed physics step instead, which can run zero or several
            // times in a frame.
            TriggerContacts();
            foreach (MonoBehaviour mb in behaviours)
            {
                if (mb.enableSent && mb.started)
                {
                    Send(mb, "Update");
                }
            }
            foreach (Coroutine co in coroutines.ToList())
            {
                if (!co.done && co.startFrame < frame && Time.time + 1e-4f >= co.resumeAt)
                {
                    Step(co);
                }
            }
            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                LoadScene(name);
            }
        }

        internal static void Reset()
        {
            foreach (GameObject go in objects.ToList())
            {
                if (go.transform.parent == null)
                {
                    Destroy(go);
                }
            }
            objects.Clear();
            coroutines.Clear();
            touching.Clear();
            scenes.Clear();
            activeScene = "";
            pendingScene = null;
            frame = 0;
            mouseHeld = mouseDown = mouseWasHeld = false;
            mousePosition = Vector3.zero;
            lastUrl = null;
        }

        /// <summary>
        /// Brings the messages of one object's behaviours up to date with its state: Awake (once) and OnEnable when
        /// it is live, OnDisable and stopped coroutines when it is not.
        /// </summary>
        internal static void Sync(GameObject go)
        {
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (mb.destroyed)
                {
                    continue;
                }
                if (!Live(go))
                {
                    StopCoroutines(mb);
                }
                if (!Live(go) || !mb.enabled)
                {
                    if (mb.enableSent)
                    {
                        mb.enableSent = false;
                        Send(mb, "OnDisable");
                    }
                    continue;
                }
                if (holding)
                {
                    continue;
                }
                if (!mb.awoken)
                {
                    mb.awoken = true;
                    Send(mb, "Awake");
                }
                if (Live(go) && mb.enabled && !mb.enableSent && !mb.destroyed)
                {
                    mb.enableSent = true;
                    Send(mb, "OnEnable");
                }
            }
        }

        internal static void SyncTree(GameObject go)
        {
            Sync(go);
            Transform t = go.transform;
            for (int i = 0; i < t.childCount; i++)
            {
                SyncTree(t.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// DestroyImmediate: OnDisable (if enabled), OnDestroy (if awoken) over the tree, then it is gone.
        /// </summary>
        internal static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                var tree = new List<GameObject>();
                Flatten(go.transform, tree);
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components.ToList())
                    {
                        DestroyComponent(c);
                    }
                }
                go.transform.Detach();
                foreach (GameObject g in tree)
                {
                    g.destroyed = true;
                    objects.Remove(g);
                }
            }
            else if (obj is Transform)
            {
                Debug.LogError("A Transform cannot be destroyed; destroy its GameObject.");
            }
            else if (obj is Component comp)
            {
                DestroyComponent(comp);
                comp.gameObject.components.Remove(comp);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb && !mb.destroyed)
            {
                if (mb.enableSent)
                {
                    mb.enableSent = false;
                    Send(mb, "OnDisable");
                }
                if (mb.awoken)
                {
                    Send(mb, "OnDestroy");
                }
                StopCoroutines(mb);
            }
            c.destroyed = true;
        }

        internal static void Flatten(Transform t, List<GameObject> into)
        {
            into.Add(t.gameObject);
            for (int i = 0; i < t.childCount; i++)
            {
                Flatten(t.GetChild(i), into);
            }
        }

        private static void Send(MonoBehaviour mb, string message, object arg = null)
        {
            MethodInfo m = FindMessage(mb.GetType(), message);
            if (m == null)
            {
                return;
            }
            try
            {
                object result = m.Invoke(mb, arg == null ? null : new[] { arg });
                if (result is IEnumerator routine)
                {
                    StartCoroutine(mb, routine);
                }
            }
            catch (TargetInvocationException e)
            {
                // As in the engine, a script's exception is logged and the loop goes on.
                Debug.LogError(e.InnerException);
            }
        }

        private static MethodInfo FindMessage(Type type, string message)
        {
            if (messages.TryGetValue((type, message), out MethodInfo found))
            {
                return found;
            }
            int args = message == "OnTriggerEnter" ? 1 : 0;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(flags).FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args
                    && (args == 0 || m.GetParameters()[0].ParameterType == typeof(Collider)));
            }
            messages[(type, message)] = found;
            return found;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (owner.destroyed || !Live(owner.gameObject))
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine, startFrame = frame };
            coroutines.Add(co);
            Step(co);
            return co;
        }

        /// <summary>
        /// Runs a coroutine to its next yield; null and any other value resume next frame, WaitForSeconds once its
        /// time has passed.
        /// </summary>
        private static void Step(Coroutine co)
        {
            bool more;
            try
            {
                more = co.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                more = false;
            }
            if (co.done)
            {
                return;
            }
            if (!more)
            {
                co.done = true;
                coroutines.Remove(co);
                return;
            }
            // A yielded Coroutine or IEnumerator also resumes next frame here. Unity instead waits
            // until that nested routine has finished.
            co.resumeAt = co.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
        }

        private static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (Coroutine co in coroutines)
            {
                co.done |= ReferenceEquals(co.owner, mb);
            }
            coroutines.RemoveAll(co => co.done);
        }

        /// <summary>
        /// Calls OnTriggerEnter on both sides of each pair of live colliders that began to overlap, when at least
        /// one of them is a trigger.
        /// </summary>
        private static void TriggerContacts()
        {
            var colliders = new List<Collider>();
            foreach (GameObject go in objects)
            {
                if (Live(go))
                {
                    colliders.AddRange(go.components.OfType<Collider>());
                }
            }
            var boxes = colliders.Select(c => c.bounds).ToArray();
            var now = new HashSet<(int, int)>();
            var began = new List<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    // No Rigidbody is required here, unlike Unity, which sends trigger messages
                    // only when one of the two objects has a Rigidbody. Overlap is also tested on
                    // axis-aligned bounds rather than on the colliders' actual shapes.
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && boxes[i].Overlaps(boxes[j]))
                    {
                        var key = (Math.Min(a.id, b.id), Math.Max(a.id, b.id));
                        now.Add(key);
                        if (!touching.Contains(key))
                        {
                            began.Add((a, b));
                        }
                    }
                }
            }
            touching = now;
            // Only OnTriggerEnter is ever sent; OnTriggerStay and OnTriggerExit, which Unity
            // sends, never are.
            foreach ((Collider a, Collider b) in began)
            {
                SendTrigger(a, b);
                SendTrigger(b, a);
            }
        }

        private static void SendTrigger(Collider self, Collider other)
        {
            if (self.destroyed || !Live(self.gameObject))
            {
                return;
            }
            foreach (MonoBehaviour mb in self.gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                if (!mb.destroyed)
                {
                    Send(mb, "OnTriggerEnter", other);
                }
            }
        }

        /// <summary>
        /// Copies the tree of original: new components with their serialized fields, references into the tree
        /// pointed at the copy. The copy is in play, without parent, and woken at once if active.
        /// </summary>
        internal static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject root = original as GameObject ?? (original as Component)?.gameObject;
            if (root == null)
            {
                throw new ArgumentException("Instantiate takes a GameObject or a Component.");
            }
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component, Component)>();
            GameObject copy = CopyTree(root, null, map, pairs);
            foreach ((Component from, Component to) in pairs)
            {
                CopyFields(from, to, map);
            }
            copy.name = root.name + "(Clone)";
            copy.transform.localPosition = position;
            copy.transform.localRotation = rotation;
            var tree = new List<GameObject>();
            Flatten(copy.transform, tree);
            objects.AddRange(tree);
            foreach (GameObject go in tree)
            {
                Sync(go);
            }
            return (T)map[original];
        }

        private static GameObject CopyTree(GameObject from, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var to = new GameObject(from.name, false) { tag = from.tag, active = from.activeSelf };
            map[from] = to;
            map[from.transform] = to.transform;
            to.transform.localPosition = from.transform.localPosition;
            to.transform.localRotation = from.transform.localRotation;
            to.transform.localScale = from.transform.localScale;
            if (parent != null)
            {
                to.transform.AttachCopy(parent);
            }
            foreach (Component c in from.components)
            {
                if (!(c is Transform))
                {
                    var n = (Component)Activator.CreateInstance(c.GetType(), true);
                    n.gameObject = to;
                    to.components.Add(n);
                    map[c] = n;
                    pairs.Add((c, n));
                }
            }
            for (int i = 0; i < from.transform.childCount; i++)
            {
                CopyTree(from.transform.GetChild(i).gameObject, to.transform, map, pairs);
            }
            return to;
        }

        /// <summary>
        /// Engine components copy their whole state; scripts copy public fields and [SerializeField] ones.
        /// </summary>
        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
            {
                if (t == typeof(MonoBehaviour))
                {
                    continue;
                }
                bool engine = t.Assembly == typeof(Engine).Assembly;
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), false);
                    if ((engine || serialized) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        f.SetValue(to, Remap(f.GetValue(from), map));
                    }
                }
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object obj)
            {
                return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
            }
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(Remap(copy.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(Remap(item, map));
                }
                return copy;
            }
            // Instances of plain serializable classes are returned as they are, so the clone
            // shares them with the original. Unity serializes such values and gives the clone its
            // own copies.
            return value;
        }
    }
}
