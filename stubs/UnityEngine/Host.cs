// A plain stand-in for the Unity engine, written for this project. Host is what the engine's
// editor and player would do, for the example and the tests alone: it registers scenes and
// resources, sets the input, steps the frames, resets between tests and tells what is on screen.
// The rest of this file is the frame loop that the stand-in's own classes share.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Host
    {
        internal const float FrameTime = 1f / 60f;

        public static bool QuitRequested { get; internal set; }

        /// <summary>
        /// Exceptions thrown by the scripts; like the engine, the frame goes on after them.
        /// </summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<MonoBehaviour> _pendingAwake = new List<MonoBehaviour>();
        private static readonly List<Object> _destroyQueue = new List<Object>();
        private static readonly List<Action> _sceneOps = new List<Action>();
        private static readonly List<SceneData> _loaded = new List<SceneData>();
        private static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<string, Object> _resources = new Dictionary<string, Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();
        private static SceneData _building;

        internal static long frameCount { get; private set; }

        internal static double time { get { return frameCount / 60.0; } }

        #region For the host and the tests

        public static void RegisterScene(string name, Action build)
        {
            _scenes[name] = build;
        }

        public static void RegisterResource(string path, Object asset)
        {
            _resources[path] = asset;
        }

        /// <summary>
        /// The root of a prefab: it and its children stay outside every scene and get no messages.
        /// </summary>
        public static GameObject Asset(string name)
        {
            GameObject g = new GameObject(name);
            g._scene = null;
            return g;
        }

        public static void SetKey(KeyCode key, bool down)
        {
            if (down && Input._held.Add(key)) Input._down.Add(key);
            if (!down && Input._held.Remove(key)) Input._up.Add(key);
        }

        public static void SetMouseButton(int button, bool down)
        {
            if (down && !Input._buttonHeld[button]) Input._buttonDown[button] = true;
            if (!down && Input._buttonHeld[button]) Input._buttonUp[button] = true;
            Input._buttonHeld[button] = down;
        }

        /// <summary>
        /// The mouse's move over the next frame.
        /// </summary>
        public static void MoveMouse(float dx, float dy)
        {
            Input._mouseDelta = new Vector2(dx, dy);
        }

        /// <summary>
        /// Runs frames for the given game time, or until the game quits.
        /// </summary>
        public static void Wait(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds / FrameTime) && !QuitRequested; i++) Step();
        }

        /// <summary>
        /// One frame: scene loads and unloads asked for, Start, FixedUpdate, the physics step,
        /// Update, coroutines, LateUpdate, then the input's edges clear and destroyed objects go.
        /// </summary>
        public static void Step()
        {
            List<Action> ops = new List<Action>(_sceneOps);
            _sceneOps.Clear();
            foreach (Action op in ops) op();

            frameCount++;
            bool started = true;
            while (started)
            {
                started = false;
                foreach (MonoBehaviour b in Behaviours().Where(b => !b._started))
                {
                    b._started = true;
                    started = true;
                    Call(b, "Start");
                }
            }
            List<MonoBehaviour> all = Behaviours().Where(b => b._started).ToList();
            Send(all, "FixedUpdate");
            Physics.Simulate();
            Send(all, "Update");
            foreach (Coroutine c in _coroutines.ToList())
            {
                if (!c._done && c.IsReady) Run(c._owner, c.Advance);
            }
            _coroutines.RemoveAll(c => c._done);
            Send(all, "LateUpdate");
            ClearInputEdges();

            List<Object> dead = new List<Object>(_destroyQueue);
            _destroyQueue.Clear();
            foreach (Object o in dead) DestroyNow(o);
        }

        /// <summary>
        /// Empties the world, the registries, the clocks and the input.
        /// </summary>
        public static void Reset()
        {
            _objects.Clear();
            _coroutines.Clear();
            _pendingAwake.Clear();
            _destroyQueue.Clear();
            _sceneOps.Clear();
            _loaded.Clear();
            _scenes.Clear();
            _resources.Clear();
            Errors.Clear();
            frameCount = 0;
            QuitRequested = false;
            Input._held.Clear();
            Array.Clear(Input._buttonHeld, 0, 3);
            ClearInputEdges();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            Physics.Reset();
            SceneManager.Reset();
        }

        /// <summary>
        /// An object of a loaded scene by name, active or not.
        /// </summary>
        public static GameObject Find(string name)
        {
            return _objects.FirstOrDefault(g => g.name == name && InPlay(g));
        }

        /// <summary>
        /// What the screen would show now: the cursor, then a line for each active object.
        /// </summary>
        public static List<string> Show()
        {
            List<string> lines = new List<string> { "cursor " + Cursor.lockState + (Cursor.visible ? ", visible" : ", hidden") };
            foreach (GameObject g in _objects)
            {
                if (InPlay(g) && g.activeInHierarchy) lines.Add(Describe(g));
            }
            return lines;
        }

        /// <summary>
        /// The object's path and position, its turn from its parent, and what its components show.
        /// </summary>
        public static string Describe(GameObject g)
        {
            StringBuilder s = new StringBuilder();
            for (Transform t = g.transform; t != null; t = t.parent) s.Insert(0, t == g.transform ? t.name : t.name + "/");
            s.Append(g.transform is RectTransform r ? " at " + r.anchoredPosition : " " + g.transform.position);
            if (g.transform.localScale.x != 1f) s.Append(F(" scale {0:F2}", g.transform.localScale.x));
            // Turned from its parent by more than about half a degree.
            if (Math.Abs(g.transform.localRotation.w) < 0.99999f) s.Append(" rot " + g.transform.localEulerAngles);
            foreach (Component c in g._components)
            {
                if (c is Text text) s.Append(" text \"" + text.text + "\"");
                if (c is Image image) s.Append(" sprite " + image.sprite + F(" fill {0:F2}", image.fillAmount));
                if (c is RawImage raw) s.Append(Describe(raw.material));
                if (c is Renderer renderer)
                {
                    s.Append(Describe(renderer._material ?? renderer.sharedMaterial ?? new Material()));
                    MaterialPropertyBlock block = new MaterialPropertyBlock();
                    renderer.GetPropertyBlock(block);
                    foreach (KeyValuePair<string, float> f in block._floats) s.Append(F(" {0} {1:F2}", f.Key, f.Value));
                }
                if (c is Animator animator) s.Append(" states " + string.Join(",", animator._states.Values));
                if (c is ParticleSystem particles && particles.isPlaying) s.Append(" particles playing");
                if (c is AudioSource audio && audio.isPlaying) s.Append(" playing " + audio.clip + F(" pitch {0:F2} volume {1:F2}", audio.pitch, audio.volume));
                if (c is Camera) s.Append(" camera " + g.transform.eulerAngles);
            }
            return s.ToString();
        }

        #endregion

        /// <summary>
        /// What went down or up, and the mouse's move, last one frame.
        /// </summary>
        private static void ClearInputEdges()
        {
            Input._down.Clear();
            Input._up.Clear();
            Array.Clear(Input._buttonDown, 0, 3);
            Array.Clear(Input._buttonUp, 0, 3);
            Input._mouseDelta = Vector2.zero;
        }

        private static string Describe(Material m)
        {
            StringBuilder s = new StringBuilder();
            foreach (KeyValuePair<string, Texture> t in m._textures) s.Append(" " + t.Key + " " + t.Value);
            foreach (KeyValuePair<string, Vector2> o in m._offsets) s.Append(" " + o.Key + " offset " + o.Value);
            return s.ToString();
        }

        private static string F(string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        internal static Object Resource(string path)
        {
            return _resources.TryGetValue(path, out Object o) ? o : null;
        }

        internal static SceneData SceneForNewObject()
        {
            return _building ?? _loaded.FirstOrDefault();
        }

        internal static void Register(GameObject g)
        {
            _objects.Add(g);
        }

        internal static bool InPlay(GameObject g)
        {
            return !g._destroyed && g.transform.root.gameObject._scene != null;
        }

        private static bool Live(MonoBehaviour b)
        {
            return b.enabled && InPlay(b.gameObject) && b.gameObject.activeInHierarchy && b.gameObject._components.Contains(b);
        }

        private static List<MonoBehaviour> Behaviours()
        {
            return _objects.SelectMany(g => g._components.OfType<MonoBehaviour>()).Where(Live).ToList();
        }

        /// <summary>
        /// The components of that type on the active objects of the loaded scenes.
        /// </summary>
        internal static List<T> Active<T>() where T : Component
        {
            return _objects.Where(g => InPlay(g) && g.activeInHierarchy).SelectMany(g => g._components.OfType<T>())
                .Where(c => !(c is Behaviour b) || b.enabled).ToList();
        }

        internal static void QueueSceneOp(Action op)
        {
            _sceneOps.Add(op);
        }

        internal static void LoadNow(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData loaded in _loaded.ToList()) UnloadNow(loaded.name);
            }
            SceneData data = new SceneData { name = name };
            _loaded.Add(data);
            _building = data;
            try
            {
                _scenes[name]();
            }
            finally
            {
                _building = null;
            }
            AwakePending();
        }

        internal static void UnloadNow(string name)
        {
            SceneData data = _loaded.FirstOrDefault(s => s.name == name);
            if (data == null) return;
            _loaded.Remove(data);
            foreach (GameObject g in _objects.Where(g => g.transform.parent == null && g._scene == data).ToList()) Remove(g);
            SceneManager.RaiseUnloaded(data);
        }

        internal static void OnComponentAdded(Component c)
        {
            if (c is MonoBehaviour b)
            {
                _pendingAwake.Add(b);
                if (_building == null) AwakePending();
            }
        }

        /// <summary>
        /// Awake for each waiting behaviour whose object is active in a loaded scene.
        /// </summary>
        internal static void AwakePending()
        {
            foreach (MonoBehaviour b in _pendingAwake.ToList())
            {
                if (b._awoken || !InPlay(b.gameObject) || !b.gameObject.activeInHierarchy) continue;
                b._awoken = true;
                _pendingAwake.Remove(b);
                Call(b, "Awake");
            }
        }

        internal static void AddCoroutine(Coroutine c)
        {
            _coroutines.Add(c);
        }

        internal static void OnDeactivated(GameObject g)
        {
            foreach (Coroutine c in _coroutines)
            {
                if (IsUnder(c._owner.transform, g.transform)) c._done = true;
            }
        }

        private static bool IsUnder(Transform t, Transform root)
        {
            for (; t != null; t = t.parent)
            {
                if (t == root) return true;
            }
            return false;
        }

        internal static void DestroyLater(Object o)
        {
            _destroyQueue.Add(o);
        }

        private static void DestroyNow(Object o)
        {
            if (o is GameObject g)
            {
                if (g.transform.parent != null) g.transform.parent._children.Remove(g.transform);
                Remove(g);
            }
            else if (o is Component c)
            {
                c.gameObject._components.Remove(c);
                foreach (Coroutine r in _coroutines.Where(r => r._owner == c)) r._done = true;
            }
        }

        private static void Remove(GameObject g)
        {
            foreach (Transform child in g.transform._children) Remove(child.gameObject);
            g._destroyed = true;
            _objects.Remove(g);
            foreach (Coroutine c in _coroutines.Where(c => c._owner.gameObject == g)) c._done = true;
        }

        /// <summary>
        /// Sends a message to each live behaviour on the object.
        /// </summary>
        internal static void SendMessage(GameObject g, string message, object arg)
        {
            foreach (MonoBehaviour b in g._components.OfType<MonoBehaviour>().Where(Live).ToList()) Call(b, message, arg);
        }

        private static void Send(List<MonoBehaviour> behaviours, string message)
        {
            foreach (MonoBehaviour b in behaviours)
            {
                if (Live(b)) Call(b, message);
            }
        }

        /// <summary>
        /// Calls the message method found by name on the class or its bases, the most derived
        /// first, private or not.
        /// </summary>
        private static void Call(MonoBehaviour b, string message, params object[] args)
        {
            Type type = b.GetType();
            if (!_messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != typeof(MonoBehaviour) && method == null; t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                }
                _messages[(type, message)] = method;
            }
            if (method != null) Run(b, () => method.Invoke(b, args));
        }

        internal static void Run(MonoBehaviour b, Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Errors.Add(inner);
                Debug.Log(b.name + ": " + inner);
            }
        }

        /// <summary>
        /// A copy of the original's whole hierarchy: public and [SerializeField] fields are copied,
        /// with references to objects inside the hierarchy pointed at their copies.
        /// </summary>
        internal static Object Clone(Object original)
        {
            GameObject root = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(root, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            }
            copy.name = root.name + "(Clone)";
            copy.transform.position = root.transform.position;
            copy.transform.rotation = root.transform.rotation;
            AwakePending();
            return map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject g = new GameObject(source.name) { layer = source.layer, _active = source._active };
            map[source] = g;
            foreach (Component c in source._components)
            {
                Component copy = c == source.transform && !(c is RectTransform) ? g.transform : (Component)Activator.CreateInstance(c.GetType());
                if (copy != g.transform) g.Attach(copy);
                map[c] = copy;
                if (copy is MonoBehaviour b) _pendingAwake.Add(b);
            }
            foreach (Transform child in source.transform._children)
            {
                CopyTree(child.gameObject, map).transform.parent = g.transform;
            }
            return g;
        }

        private static void CopyFields(Object source, Object target, Dictionary<Object, Object> map)
        {
            for (Type t = source.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = (f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute))) || f.IsDefined(typeof(SerializeField));
                    if (!serialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    f.SetValue(target, Remap(f.GetValue(source), map));
                }
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object copy) ? copy : o;
            if (value is Array a)
            {
                Array copy = (Array)a.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            return value;
        }
    }
}
