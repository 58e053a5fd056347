// Stand-in for the Unity engine (UnityEngine): Object, GameObject, Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Base of every engine object; a destroyed object compares equal to null.</summary>
    public class Object
    {
        private static int nextId;

        internal int instanceId;
        internal bool destroyed;
        internal bool dying;
        internal string objectName = "";

        public Object()
        {
            instanceId = ++nextId;
        }

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => objectName;

        internal virtual void SetName(string value) => objectName = value ?? "";

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => instanceId;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = (object)x == null, yNull = (object)y == null;
            if (xNull && yNull) return true;
            if (yNull) return x.destroyed;
            if (xNull) return y.destroyed;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !(exists == null);

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return this == (Object)other;
        }

        public override int GetHashCode() => instanceId;

        public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";

        /// <summary>At the end of the frame.</summary>
        public static void Destroy(Object obj) => World.QueueDestroy(obj);

        public static void DestroyImmediate(Object obj) => World.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target) => World.KeepOnReset(target);

        public static T[] FindObjectsOfType<T>() where T : Object => World.FindAll<T>().ToArray();

        public static T FindObjectOfType<T>() where T : Object
        {
            var all = World.FindAll<T>();
            return all.Count > 0 ? all[0] : null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeFlag = true;
        internal bool keepOnReset;
        internal string countedName;
        private Transform transformRef;

        public GameObject(string name)
        {
            objectName = name ?? "";
            transformRef = new Transform();
            transformRef.go = this;
            components.Add(transformRef);
            World.Register(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        internal override void SetName(string value)
        {
            value = value ?? "";
            if (!destroyed) World.Renamed(this, value);
            objectName = value;
        }

        public Transform transform => transformRef;

        /// <summary>
        /// Any int is stored; Unity accepts only layers 0 to 31 and reports an error for others.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted; Unity throws a UnityException when the tag is not defined in the
        /// project.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf => activeFlag;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transformRef; t != null; t = t.parentRef)
                {
                    if (!t.go.activeFlag) return false;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeFlag == value || destroyed) return;
            bool was = activeInHierarchy;
            activeFlag = value;
            World.ActiveChanged(this, was);
        }

        internal void ReplaceTransform(Transform next)
        {
            var old = transformRef;
            next.go = this;
            next.CopyPlacement(old);
            components[0] = next;
            transformRef = next;
            old.destroyed = true;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (destroyed || componentType == null) return null;
            if (componentType == typeof(RectTransform))
            {
                if (!(transformRef is RectTransform)) ReplaceTransform(new RectTransform());
                return transformRef;
            }
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("AddComponent: cannot add " + componentType.FullName);
                return null;
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.go = this;
            components.Add(c);
            c.OnAttach();
            if (activeInHierarchy) World.Activate(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
            {
                if (c is T t && !c.destroyed) return t;
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components)
            {
                if (c is T t && !c.destroyed) list.Add(t);
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (var c in Walk(includeInactive))
            {
                if (c is T t) return t;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            foreach (var c in Walk(includeInactive))
            {
                if (c is T t) list.Add(t);
            }
            return list.ToArray();
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            foreach (var c in Walk(includeInactive))
            {
                if (type.IsInstanceOfType(c)) list.Add(c);
            }
            return list.ToArray();
        }

        /// <summary>Components of this object and its descendants, depth first, this object first.</summary>
        internal IEnumerable<Component> Walk(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            var stack = new Stack<Transform>();
            stack.Push(transformRef);
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                if (t.destroyed) continue;
                if (!includeInactive && !t.go.activeFlag) continue;
                foreach (var c in t.go.components.ToArray())
                {
                    if (!c.destroyed) yield return c;
                }
                for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
            }
        }
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;

        public Transform transform => go?.transform;

        internal override string GetName() => go != null ? go.name : objectName;

        internal override void SetName(string value)
        {
            if (go != null) go.name = value;
            else objectName = value ?? "";
        }

        /// <summary>Called once the component sits on its object (registration with the world).</summary>
        internal virtual void OnAttach()
        {
        }

        /// <summary>Called when the component's object becomes active in the hierarchy (scripts get Awake instead).</summary>
        internal virtual void OnActivated()
        {
        }

        /// <summary>Called when the component's object stops being active in the hierarchy.</summary>
        internal virtual void OnDeactivated()
        {
        }

        /// <summary>Called when the component is destroyed.</summary>
        internal virtual void OnDetach()
        {
        }

        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (this is MonoBehaviour mb) World.Refresh(mb);
            }
        }

        public bool isActiveAndEnabled => enabledFlag && !destroyed && go != null && go.activeInHierarchy;
    }

    /// <summary>
    /// Script base: Awake, Start, FixedUpdate, Update, LateUpdate, OnDisable and OnDestroy are found by name on the
    /// most derived type (any visibility) and called by the world.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal World.Messages messages;
        internal bool awoken;
        internal bool live;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => World.StartCoroutine(this, routine);

        public void StopAllCoroutines() => World.StopAllCoroutines(this);
    }
}
