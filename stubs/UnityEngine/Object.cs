// A plain stand-in for the Unity engine, written for this project: objects, components and
// coroutines. It holds only what the game's scripts, the example and the tests call.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Objects, components and coroutines are kept in lists that the Host holds, and many calls
    /// here hand their work to it. Unlike Unity, ToString gives the bare name without the type in
    /// brackets, and enabled is a plain field, so changing it sends no OnEnable or OnDisable.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    public class Object
    {
        private string _name;

        public virtual string name { get { return _name; } set { _name = value; } }

        /// <summary>
        /// Copies the whole hierarchy of the original's object; references inside it point at the
        /// copies.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Host.Clone(original);
        }

        /// <summary>
        /// The object goes at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            Host.DestroyLater(obj);
        }

        public override string ToString()
        {
            return name;
        }
    }

    public sealed class GameObject : Object
    {
        public int layer;

        internal bool _active = true;
        internal bool _destroyed;
        internal SceneData _scene;
        internal readonly List<Component> _components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            _scene = Host.SceneForNewObject();
            Attach(new Transform());
            Host.Register(this);
        }

        public Transform transform { get; private set; }

        public bool activeSelf { get { return _active; } }

        public bool activeInHierarchy
        {
            get { return _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (value == _active) return;
            bool was = activeInHierarchy;
            _active = value;
            if (was && !activeInHierarchy) Host.OnDeactivated(this);
            if (!was && activeInHierarchy) Host.AwakePending();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            Attach(c);
            Host.OnComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in _components)
            {
                if (c is T t) return t;
            }
            return null;
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            if (c is Transform t)
            {
                // A RectTransform takes the place of the plain transform.
                if (transform != null)
                {
                    t.TakeOver(transform);
                    _components.Remove(transform);
                }
                transform = t;
                _components.Insert(0, t);
            }
            else
            {
                _components.Add(c);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken;
        internal bool _started;

        /// <summary>
        /// Runs the routine up to its first yield now; an inactive object starts none.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.Log("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine);
            Host.AddCoroutine(c);
            Host.Run(this, c.Advance);
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine._done = true;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    /// <summary>
    /// A running routine: yield null waits a frame, WaitForSeconds waits game time, and a yielded
    /// IEnumerator runs nested until it ends.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _owner;
        internal bool _done;

        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private long _readyFrame;
        private double _readyTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _stack.Push(routine);
        }

        internal bool IsReady
        {
            get { return Host.frameCount >= _readyFrame && Host.time >= _readyTime - 1e-6; }
        }

        internal void Advance()
        {
            try
            {
                Step();
            }
            catch
            {
                _done = true;
                throw;
            }
        }

        private void Step()
        {
            while (!_done)
            {
                IEnumerator top = _stack.Peek();
                if (!top.MoveNext())
                {
                    _stack.Pop();
                    if (_stack.Count == 0) _done = true;
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                // Anything yielded that is not an IEnumerator, a Coroutine among them, waits one
                // frame here, while in Unity yielding a Coroutine waits until that routine ends.
                _readyFrame = Host.frameCount + 1;
                _readyTime = top.Current is WaitForSeconds w ? Host.time + w._seconds : 0;
                return;
            }
        }
    }
}
