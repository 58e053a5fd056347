// Stand-in for the Unity engine (UnityEngine): Object, GameObject, Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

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

        internal static bool Alive(Object o) => (object)o != null && !o.destroyed;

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

        /// <summary>At the end of the frame, or once t seconds of game time have passed.</summary>
        public static void Destroy(Object obj, float t = 0f) => World.QueueDestroy(obj, t);

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) => World.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target) => World.KeepOnReset(target);

        public static T[] FindObjectsOfType<T>() where T : Object => World.FindAll<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => World.FindAll<T>(includeInactive);

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => World.FindAll<T>(false);

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object =>
            World.FindAll<T>(findObjectsInactive == FindObjectsInactive.Include);

        public static Object[] FindObjectsOfType(Type type) => World.FindAll(type, false).ToArray();

        public static Object[] FindObjectsOfType(Type type, bool includeInactive) => World.FindAll(type, includeInactive).ToArray();

        public static T FindObjectOfType<T>() where T : Object
        {
            var all = World.FindAll(typeof(T), false);
            return all.Count > 0 ? (T)all[0] : null;
        }

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            var all = World.FindAll(typeof(T), includeInactive);
            return all.Count > 0 ? (T)all[0] : null;
        }

        public static Object FindObjectOfType(Type type)
        {
            var all = World.FindAll(type, false);
            return all.Count > 0 ? all[0] : null;
        }

        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>();

        public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>();

        public static T Instantiate<T>(T original) where T : Object => (T)World.Clone(original, null, false, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            (T)World.Clone(original, parent, false, null, null);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)World.Clone(original, parent, worldPositionStays, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)World.Clone(original, null, false, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)World.Clone(original, parent, false, position, rotation);

        /// <summary>Copy for Instantiate of a non-GameObject object (textures, materials, ...).</summary>
        internal virtual Object CloneObject()
        {
            var copy = (Object)MemberwiseClone();
            copy.instanceId = ++nextId;
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeFlag = true;
        internal bool keepOnReset;
        internal string countedName;
        private Transform transformRef;

        public GameObject() : this("New Game Object")
        {
        }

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

        public GameObject gameObject => this;

        public int layer { get; set; }

        public string tag { get; set; } = "Untagged";

        public bool isStatic { get; set; }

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

        public bool CompareTag(string tag) => this.tag == tag;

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
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(transformRef is RectTransform))
                {
                    ReplaceTransform(new RectTransform());
                    return transformRef;
                }
                return componentType.IsInstanceOfType(transformRef) ? transformRef : null;
            }
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("AddComponent: cannot add " + componentType.FullName);
                return null;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (rt != null && !rt.IsAbstract && GetComponent(rt) == null) AddComponent(rt);
                }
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

        public Component GetComponent(string type)
        {
            foreach (var c in components)
            {
                if (c.GetType().Name == type && !c.destroyed) return c;
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in components)
            {
                if (c is T t && !c.destroyed) results.Add(t);
            }
        }

        public Component[] GetComponents(Type type)
        {
            var list = new List<Component>();
            foreach (var c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed) list.Add(c);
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

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            foreach (var c in Walk(includeInactive))
            {
                if (type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            foreach (var c in Walk(includeInactive))
            {
                if (c is T t) list.Add(t);
            }
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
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

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transformRef; t != null; t = t.parentRef)
            {
                if (!includeInactive && !t.go.activeInHierarchy) continue;
                var c = t.go.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public Component GetComponentInParent(Type type, bool includeInactive = false)
        {
            for (Transform t = transformRef; t != null; t = t.parentRef)
            {
                if (!includeInactive && !t.go.activeInHierarchy) continue;
                var c = t.go.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (Transform t = transformRef; t != null; t = t.parentRef)
            {
                if (!includeInactive && !t.go.activeInHierarchy) continue;
                list.AddRange(t.go.GetComponents<T>());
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

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool any = false;
            foreach (var c in components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.destroyed) any |= World.SendTo(mb, methodName, value);
            }
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var c in Walk(false))
            {
                if (c is MonoBehaviour mb) World.SendTo(mb, methodName, parameter);
            }
        }

        public static GameObject Find(string name)
        {
            foreach (var g in World.LiveObjects())
            {
                if (g.name == name && g.activeInHierarchy) return g;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var g in World.LiveObjects())
            {
                if (g.tag == tag && g.activeInHierarchy) return g;
            }
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var list = new List<GameObject>();
            foreach (var g in World.LiveObjects())
            {
                if (g.tag == tag && g.activeInHierarchy) list.Add(g);
            }
            return list.ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;

        public Transform transform => go?.transform;

        public string tag
        {
            get => go.tag;
            set => go.tag = value;
        }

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

        /// <summary>Called when the component's object becomes active in the hierarchy (scripts get Awake/OnEnable instead).</summary>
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

        /// <summary>Copies state for Instantiate; engine types with inner reference state override it.</summary>
        internal virtual void CopyFrom(Component source, Func<object, object> map) => World.CopyFields(source, this, map);

        public bool CompareTag(string tag) => go.tag == tag;

        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public Component GetComponent(string type) => go.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => go.GetComponents(results);
        public Component[] GetComponents(Type type) => go.GetComponents(type);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type t, bool includeInactive = false) => go.GetComponentInChildren(t, includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => go.GetComponentsInChildren(includeInactive, results);
        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) => go.GetComponentsInChildren(t, includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => go.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type t, bool includeInactive = false) => go.GetComponentInParent(t, includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => go.GetComponentsInParent<T>(includeInactive);

        public void SendMessage(string methodName) => go.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => go.SendMessage(methodName, value);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => go.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
            go.BroadcastMessage(methodName, parameter, options);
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
                else OnEnabledChanged();
            }
        }

        public bool isActiveAndEnabled => enabledFlag && !destroyed && go != null && go.activeInHierarchy;

        /// <summary>Engine behaviours that react to their enabled flag override this.</summary>
        internal virtual void OnEnabledChanged()
        {
        }
    }

    /// <summary>
    /// Script base: Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable and OnDestroy are found by
    /// name on the most derived type (any visibility) and called by the world.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal World.Messages messages;
        internal bool awoken;
        internal bool live;
        internal bool started;

        public bool useGUILayout { get; set; } = true;

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine) => World.StartCoroutine(this, routine);

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = World.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)m.Invoke(this, value == null ? null : new[] { value });
            var co = World.StartCoroutine(this, routine);
            if (co != null) co.methodName = methodName;
            return co;
        }

        public void StopCoroutine(Coroutine routine) => World.StopCoroutine(this, routine, null, null);

        public void StopCoroutine(IEnumerator routine) => World.StopCoroutine(this, null, routine, null);

        public void StopCoroutine(string methodName) => World.StopCoroutine(this, null, null, methodName);

        public void StopAllCoroutines() => World.StopAllCoroutines(this);

        public void Invoke(string methodName, float time) => World.AddInvoke(this, methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate) => World.AddInvoke(this, methodName, time, repeatRate);

        public void CancelInvoke() => World.CancelInvoke(this, null);

        public void CancelInvoke(string methodName) => World.CancelInvoke(this, methodName);

        public bool IsInvoking() => World.IsInvoking(this, null);

        public bool IsInvoking(string methodName) => World.IsInvoking(this, methodName);
    }
}
