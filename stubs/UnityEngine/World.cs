// Stand-in for the Unity engine (UnityEngine): the frame driver World (not Unity API), object bookkeeping and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Drives the engine stand-in, which has no player loop of its own. Step runs one frame: time advances, then
    /// Start for new behaviours, FixedUpdate, the Rigidbody2D simulation, Update, coroutines, LateUpdate and the
    /// end-of-frame destroys. Reset destroys everything not kept by DontDestroyOnLoad.
    /// </summary>
    public static class World
    {
        private const double TimeEpsilon = 1e-5;

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> pending = new List<Object>();
        private static readonly Dictionary<string, int> created = new Dictionary<string, int>();
        private static readonly Dictionary<Type, Messages> messageCache = new Dictionary<Type, Messages>();
        private static bool inFrame;

        /// <summary>Count of GameObjects ever created, by name (an object renamed while alive counts under its new name).</summary>
        public static IReadOnlyDictionary<string, int> Created => created;

        /// <summary>One frame of dt seconds.</summary>
        public static void Step(float dt)
        {
            if (inFrame) throw new InvalidOperationException("World.Step called inside a frame");
            try
            {
                inFrame = true;
                Time.deltaTime = dt;
                // FixedUpdate runs exactly once per Step, and fixedDeltaTime is set to that
                // frame's dt, with the 2D simulation advanced by the same dt. Unity instead runs
                // FixedUpdate zero or more times per frame on its own fixed timestep.
                Time.fixedDeltaTime = dt;
                Time.now += dt;
                Time.frameCount++;

                RunStarts();
                foreach (var mb in behaviours.ToArray())
                {
                    if (mb.live && mb.started && mb.messages.FixedUpdate != null) Call(mb, mb.messages.FixedUpdate);
                }
                Physics2D.Simulate(dt);

                RunStarts();
                foreach (var mb in behaviours.ToArray())
                {
                    if (mb.live && mb.started && mb.messages.Update != null) Call(mb, mb.messages.Update);
                }
                ResumeCoroutines();

                RunStarts();
                foreach (var mb in behaviours.ToArray())
                {
                    if (mb.live && mb.started && mb.messages.LateUpdate != null) Call(mb, mb.messages.LateUpdate);
                }

                FlushDestroys();
                Compact();
            }
            finally
            {
                inFrame = false;
            }
        }

        /// <summary>Destroys every object not kept by DontDestroyOnLoad (OnDisable/OnDestroy run). Time is not rewound.</summary>
        public static void Reset()
        {
            if (inFrame) throw new InvalidOperationException("World.Reset called inside a frame");
            foreach (var g in objects.ToArray())
            {
                if (g.destroyed || g.transform.parentRef != null) continue;
                if (g.keepOnReset || (g.hideFlags & HideFlags.DontSave) != 0) continue;
                DestroyNow(g);
            }
            FlushDestroys();
            Compact();
        }

        // ---- bookkeeping ----

        internal static void Register(GameObject g)
        {
            objects.Add(g);
            g.countedName = g.objectName;
            created.TryGetValue(g.countedName, out int n);
            created[g.countedName] = n + 1;
        }

        internal static void Renamed(GameObject g, string newName)
        {
            if (g.countedName == newName) return;
            if (g.countedName != null && created.TryGetValue(g.countedName, out int n))
            {
                if (n <= 1) created.Remove(g.countedName);
                else created[g.countedName] = n - 1;
            }
            g.countedName = newName;
            created.TryGetValue(newName, out int m);
            created[newName] = m + 1;
        }

        internal static void KeepOnReset(Object target)
        {
            GameObject g = target as GameObject ?? (target as Component)?.gameObject;
            if (g == null) return;
            g.transform.root.gameObject.keepOnReset = true;
        }

        /// <summary>The live objects and components of type T on active objects, in creation order.</summary>
        internal static List<T> FindAll<T>() where T : Object
        {
            var list = new List<T>();
            bool wantObjects = typeof(T).IsAssignableFrom(typeof(GameObject));
            foreach (var g in objects.ToArray())
            {
                if (g.destroyed || !g.activeInHierarchy) continue;
                if (wantObjects) list.Add((T)(Object)g);
                foreach (var c in g.components)
                {
                    if (!c.destroyed && c is T t) list.Add(t);
                }
            }
            return list;
        }

        private static void Compact()
        {
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.done);
            pending.RemoveAll(o => o.destroyed);
            Physics2D.Compact();
        }

        // ---- messages ----

        /// <summary>The message methods of one script type, compiled to direct calls of the real methods.</summary>
        internal sealed class Messages
        {
            /// <summary>
            /// No OnEnable is compiled or called here. A script becoming live, where Refresh just
            /// sets live, gets no OnEnable, unlike Unity. An iterator Start that returns
            /// IEnumerator is only called, and its enumerator is dropped, so its body never runs.
            /// Unity starts such a Start as a coroutine.
            /// </summary>
            internal Action<object> Awake, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy;
        }

        private static Messages MessagesOf(Type t)
        {
            if (messageCache.TryGetValue(t, out var m)) return m;
            m = new Messages
            {
                Awake = Compile(t, "Awake"),
                Start = Compile(t, "Start"),
                FixedUpdate = Compile(t, "FixedUpdate"),
                Update = Compile(t, "Update"),
                LateUpdate = Compile(t, "LateUpdate"),
                OnDisable = Compile(t, "OnDisable"),
                OnDestroy = Compile(t, "OnDestroy")
            };
            messageCache[t] = m;
            return m;
        }

        /// <summary>The most derived instance method of that name without parameters, any visibility.</summary>
        private static MethodInfo FindMethod(Type t, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var k = t; k != null && k != typeof(MonoBehaviour) && k != typeof(object); k = k.BaseType)
            {
                foreach (var mi in k.GetMethods(flags))
                {
                    if (mi.Name == name && !mi.IsGenericMethodDefinition && mi.GetParameters().Length == 0) return mi;
                }
            }
            return null;
        }

        private static Action<object> Compile(Type t, string name)
        {
            var mi = FindMethod(t, name);
            if (mi == null) return null;
            var p = Expression.Parameter(typeof(object), "self");
            Expression call = Expression.Call(Expression.Convert(p, mi.DeclaringType), mi);
            return Expression.Lambda<Action<object>>(call, p).Compile();
        }

        private static void Call(object target, Action<object> message)
        {
            try
            {
                message(target);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>A component just added to, or found on, an object that is active in the hierarchy.</summary>
        internal static void Activate(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.messages == null)
                {
                    mb.messages = MessagesOf(mb.GetType());
                    behaviours.Add(mb);
                }
                if (!mb.awoken)
                {
                    mb.awoken = true;
                    if (mb.messages.Awake != null) Call(mb, mb.messages.Awake);
                    if (mb.destroyed) return;
                }
                Refresh(mb);
            }
            else c.OnActivated();
        }

        /// <summary>OnDisable (or live again) when the behaviour's enabled-and-active state changed.</summary>
        internal static void Refresh(MonoBehaviour mb)
        {
            if (mb.messages == null) return;
            bool active = !mb.destroyed && mb.go != null && !mb.go.destroyed && mb.go.activeInHierarchy;
            bool should = active && mb.enabledFlag;
            if (should && !mb.awoken)
            {
                Activate(mb);
                return;
            }
            if (should && !mb.live) mb.live = true;
            else if (!should && mb.live)
            {
                mb.live = false;
                if (mb.messages.OnDisable != null) Call(mb, mb.messages.OnDisable);
            }
            if (!active) StopAllCoroutines(mb);
        }

        /// <summary>After SetActive or SetParent: wakes, enables or disables the scripts below g whose state changed.</summary>
        internal static void ActiveChanged(GameObject g, bool wasActive)
        {
            bool now = g.activeInHierarchy;
            if (now == wasActive) return;
            var stack = new Stack<Transform>();
            stack.Push(g.transform);
            var order = new List<GameObject>();
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                if (t.destroyed || (t.go != g && !t.go.activeFlag)) continue;
                order.Add(t.go);
                for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
            }
            foreach (var o in order)
            {
                foreach (var c in o.components.ToArray())
                {
                    if (c.destroyed) continue;
                    if (now) Activate(c);
                    else if (c is MonoBehaviour mb) Refresh(mb);
                    else c.OnDeactivated();
                }
            }
        }

        private static void RunStarts()
        {
            foreach (var mb in behaviours.ToArray())
            {
                if (mb.destroyed || !mb.live || mb.started) continue;
                mb.started = true;
                if (mb.messages.Start != null) Call(mb, mb.messages.Start);
            }
        }

        // ---- destroying ----

        internal static void QueueDestroy(Object obj)
        {
            if ((object)obj == null || obj.destroyed) return;
            pending.Add(obj);
        }

        /// <summary>The queued destroys, in order; destroys queued by OnDisable/OnDestroy run in a further round.</summary>
        private static void FlushDestroys()
        {
            for (int round = 0; round < 64 && pending.Count > 0; round++)
            {
                var due = pending.ToArray();
                pending.Clear();
                foreach (var o in due) DestroyNow(o);
            }
        }

        /// <summary>
        /// Destroys at once: OnDisable of the live scripts, then OnDestroy of the awoken ones (everything still
        /// reachable while those run), then the objects and components are marked destroyed and unregistered.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.destroyed || obj.dying) return;
            if (obj is GameObject g)
            {
                var all = new List<GameObject>();
                var stack = new Stack<Transform>();
                stack.Push(g.transform);
                while (stack.Count > 0)
                {
                    var t = stack.Pop();
                    if (t.destroyed || t.go.dying) continue;
                    t.go.dying = true;
                    all.Add(t.go);
                    for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
                }
                foreach (var o in all)
                {
                    foreach (var c in o.components.ToArray())
                    {
                        c.dying = true;
                        if (c is MonoBehaviour mb && mb.live)
                        {
                            mb.live = false;
                            if (mb.messages.OnDisable != null) Call(mb, mb.messages.OnDisable);
                        }
                    }
                }
                foreach (var o in all)
                {
                    foreach (var c in o.components.ToArray())
                    {
                        if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed && mb.messages.OnDestroy != null)
                            Call(mb, mb.messages.OnDestroy);
                    }
                }
                foreach (var o in all)
                {
                    o.destroyed = true;
                    foreach (var c in o.components.ToArray())
                    {
                        if (c.destroyed) continue;
                        c.destroyed = true;
                        c.OnDetach();
                        if (c is MonoBehaviour mb) StopAllCoroutines(mb);
                    }
                }
                var parent = g.transform.parentRef;
                if (parent != null)
                {
                    parent.children.Remove(g.transform);
                    g.transform.parentRef = null;
                }
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
            }
            else if (obj is Component c)
            {
                c.dying = true;
                if (c is MonoBehaviour mb)
                {
                    if (mb.live)
                    {
                        mb.live = false;
                        if (mb.messages.OnDisable != null) Call(mb, mb.messages.OnDisable);
                    }
                    if (mb.awoken && mb.messages.OnDestroy != null) Call(mb, mb.messages.OnDestroy);
                    StopAllCoroutines(mb);
                }
                if (c.destroyed) return;
                c.destroyed = true;
                c.go?.components.Remove(c);
                c.OnDetach();
            }
            else obj.destroyed = true;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (owner.destroyed || !owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (ReferenceEquals(c.owner, owner)) c.done = true;
            }
        }

        /// <summary>Runs the routine to its next yield: WaitForSeconds waits that long, anything else one frame.</summary>
        private static void Advance(Coroutine co)
        {
            if (co.done) return;
            if (co.owner.destroyed)
            {
                co.done = true;
                return;
            }
            bool more;
            try
            {
                more = co.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                co.done = true;
                return;
            }
            if (co.done) return;
            if (!more)
            {
                co.done = true;
                return;
            }
            co.readyFrame = Time.frameCount + 1;
            // Only WaitForSeconds is recognised, and every other yielded value waits one frame. So
            // yielding the Coroutine of a nested StartCoroutine resumes after one frame, whereas
            // Unity waits until that nested routine ends.
            co.resumeAt = co.routine.Current is WaitForSeconds ws ? Time.now + ws.seconds : Time.now;
        }

        /// <summary>After Update: resumes the routines whose wait is over.</summary>
        private static void ResumeCoroutines()
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done || Time.frameCount < co.readyFrame || Time.now + TimeEpsilon < co.resumeAt) continue;
                Advance(co);
            }
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>A running routine of a MonoBehaviour.</summary>
    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal int readyFrame;
        internal double resumeAt;
    }
}
