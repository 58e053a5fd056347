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
    /// Start for new behaviours, FixedUpdate, the Rigidbody2D simulation, Update, coroutines and Invokes, LateUpdate,
    /// end-of-frame coroutines and the end-of-frame destroys. Reset destroys everything not kept by DontDestroyOnLoad.
    /// </summary>
    public static class World
    {
        private enum Phase
        {
            Idle,
            Fixed,
            Update,
            Late,
            EndOfFrame
        }

        private const double TimeEpsilon = 1e-5;

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<PendingDestroy> pending = new List<PendingDestroy>();
        private static readonly List<InvokeTimer> invokes = new List<InvokeTimer>();
        private static readonly Dictionary<string, int> created = new Dictionary<string, int>();
        private static readonly Dictionary<Type, Messages> messageCache = new Dictionary<Type, Messages>();
        private static Phase phase = Phase.Idle;

        /// <summary>Count of GameObjects ever created, by name (an object renamed while alive counts under its new name).</summary>
        public static IReadOnlyDictionary<string, int> Created => created;

        /// <summary>One frame of dt seconds (scaled by Time.timeScale).</summary>
        public static void Step(float dt)
        {
            if (phase != Phase.Idle) throw new InvalidOperationException("World.Step called inside a frame");
            try
            {
                Time.unscaledDeltaTime = dt;
                Time.unscaledNow += dt;
                float sdt = dt * Time.timeScale;
                Time.deltaTime = sdt;
                Time.fixedDeltaTime = sdt;
                Time.now += sdt;
                Time.frameCount++;

                phase = Phase.Fixed;
                RunStarts();
                Time.inFixedTimeStep = true;
                foreach (var mb in behaviours.ToArray())
                {
                    if (mb.live && mb.started && mb.messages.FixedUpdate != null) Call(mb, mb.messages.FixedUpdate);
                }
                Physics2D.AutoSimulate(sdt);
                ResumeCoroutines(Phase.Fixed);
                Time.inFixedTimeStep = false;

                phase = Phase.Update;
                RunStarts();
                foreach (var mb in behaviours.ToArray())
                {
                    if (mb.live && mb.started && mb.messages.Update != null) Call(mb, mb.messages.Update);
                }
                ResumeCoroutines(Phase.Update);
                RunInvokes();
                ParticleSystem.Tick(sdt);

                phase = Phase.Late;
                RunStarts();
                foreach (var mb in behaviours.ToArray())
                {
                    if (mb.live && mb.started && mb.messages.LateUpdate != null) Call(mb, mb.messages.LateUpdate);
                }

                phase = Phase.EndOfFrame;
                ResumeCoroutines(Phase.EndOfFrame);
                FlushDestroys();
                Compact();
            }
            finally
            {
                phase = Phase.Idle;
                Time.inFixedTimeStep = false;
            }
        }

        /// <summary>Destroys every object not kept by DontDestroyOnLoad (OnDisable/OnDestroy run). Time is not rewound.</summary>
        public static void Reset()
        {
            if (phase != Phase.Idle) throw new InvalidOperationException("World.Reset called inside a frame");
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

        internal static T[] FindAll<T>(bool includeInactive) where T : Object
        {
            var list = FindAll(typeof(T), includeInactive);
            var result = new T[list.Count];
            for (int i = 0; i < result.Length; i++) result[i] = (T)list[i];
            return result;
        }

        internal static List<Object> FindAll(Type type, bool includeInactive)
        {
            var list = new List<Object>();
            bool wantObjects = type.IsAssignableFrom(typeof(GameObject));
            foreach (var g in objects.ToArray())
            {
                if (g.destroyed || (!includeInactive && !g.activeInHierarchy)) continue;
                if (wantObjects) list.Add(g);
                foreach (var c in g.components)
                {
                    if (!c.destroyed && type.IsInstanceOfType(c)) list.Add(c);
                }
            }
            return list;
        }

        private static void Compact()
        {
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.done);
            invokes.RemoveAll(i => i.cancelled || i.owner.destroyed);
            pending.RemoveAll(p => p.target.destroyed);
            Physics2D.Compact();
        }

        // ---- messages ----

        /// <summary>The message methods of one script type, compiled to direct calls of the real methods.</summary>
        internal sealed class Messages
        {
            internal Action<object> Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy;
            internal Func<object, IEnumerator> StartRoutine;
        }

        internal static Messages MessagesOf(Type t)
        {
            if (messageCache.TryGetValue(t, out var m)) return m;
            m = new Messages
            {
                Awake = Compile(t, "Awake"),
                OnEnable = Compile(t, "OnEnable"),
                FixedUpdate = Compile(t, "FixedUpdate"),
                Update = Compile(t, "Update"),
                LateUpdate = Compile(t, "LateUpdate"),
                OnDisable = Compile(t, "OnDisable"),
                OnDestroy = Compile(t, "OnDestroy")
            };
            var start = FindMethod(t, "Start", 0);
            if (start != null && typeof(IEnumerator).IsAssignableFrom(start.ReturnType))
            {
                var p = Expression.Parameter(typeof(object), "self");
                var call = Expression.Call(Expression.Convert(p, start.DeclaringType), start);
                m.StartRoutine = Expression.Lambda<Func<object, IEnumerator>>(Expression.Convert(call, typeof(IEnumerator)), p).Compile();
            }
            else m.Start = Compile(t, "Start");
            messageCache[t] = m;
            return m;
        }

        /// <summary>The most derived instance method of that name with that many parameters, any visibility.</summary>
        internal static MethodInfo FindMethod(Type t, string name, int parameterCount)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var k = t; k != null && k != typeof(MonoBehaviour) && k != typeof(ScriptableObject) && k != typeof(object); k = k.BaseType)
            {
                foreach (var mi in k.GetMethods(flags))
                {
                    if (mi.Name == name && !mi.IsGenericMethodDefinition && mi.GetParameters().Length == parameterCount) return mi;
                }
            }
            return null;
        }

        private static Action<object> Compile(Type t, string name)
        {
            var mi = FindMethod(t, name, 0);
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

        internal static void CallByName(object target, string name)
        {
            var mi = FindMethod(target.GetType(), name, 0);
            if (mi == null) return;
            try
            {
                mi.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        private static readonly Dictionary<(Type, string), MethodInfo> receivers = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>SendMessage-style call of a one- or no-parameter method by name; false when there is none.</summary>
        internal static bool SendTo(MonoBehaviour mb, string name, object value)
        {
            var key = (mb.GetType(), name);
            if (!receivers.TryGetValue(key, out var mi))
            {
                mi = FindMethod(mb.GetType(), name, 1) ?? FindMethod(mb.GetType(), name, 0);
                receivers[key] = mi;
            }
            if (mi == null) return false;
            try
            {
                mi.Invoke(mb, mi.GetParameters().Length == 1 ? new[] { value } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return true;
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

        /// <summary>OnEnable / OnDisable when the behaviour's enabled-and-active state changed.</summary>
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
            if (should && !mb.live)
            {
                mb.live = true;
                if (mb.messages.OnEnable != null) Call(mb, mb.messages.OnEnable);
            }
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
                if (mb.messages.StartRoutine != null)
                {
                    IEnumerator routine = null;
                    try
                    {
                        routine = mb.messages.StartRoutine(mb);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    if (routine != null) StartCoroutine(mb, routine);
                }
                else if (mb.messages.Start != null) Call(mb, mb.messages.Start);
            }
        }

        // ---- destroying ----

        private struct PendingDestroy
        {
            internal Object target;
            internal double due;
        }

        internal static void QueueDestroy(Object obj, float t)
        {
            if ((object)obj == null || obj.destroyed) return;
            pending.Add(new PendingDestroy { target = obj, due = Time.now + Math.Max(0f, t) });
        }

        private static void FlushDestroys()
        {
            for (int round = 0; round < 64; round++)
            {
                var due = new List<Object>();
                for (int i = pending.Count - 1; i >= 0; i--)
                {
                    var p = pending[i];
                    if (p.target.destroyed)
                    {
                        pending.RemoveAt(i);
                        continue;
                    }
                    if (p.due <= Time.now + TimeEpsilon)
                    {
                        due.Insert(0, p.target);
                        pending.RemoveAt(i);
                    }
                }
                if (due.Count == 0) return;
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
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (!c.done && ReferenceEquals(c.owner, owner)) Finish(c, false);
            }
        }

        private static void Finish(Coroutine co, bool resumeWaiters)
        {
            if (co.done) return;
            co.done = true;
            co.stack.Clear();
            var waiters = co.waiters.ToArray();
            co.waiters.Clear();
            foreach (var w in waiters)
            {
                if (w.done) continue;
                if (resumeWaiters)
                {
                    w.wait = Coroutine.Wait.None;
                    Advance(w);
                }
                else
                {
                    // A stopped routine releases its waiters on the next frame.
                    w.wait = Coroutine.Wait.Frame;
                    w.readyFrame = Time.frameCount + 1;
                }
            }
        }

        private static void Advance(Coroutine co)
        {
            for (int guard = 0; guard < 100000; guard++)
            {
                if (co.done) return;
                if (co.owner.destroyed)
                {
                    Finish(co, false);
                    return;
                }
                var top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co, false);
                    return;
                }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        Finish(co, true);
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                if (y is Coroutine other)
                {
                    if (other.done) continue;
                    co.wait = Coroutine.Wait.Other;
                    other.waiters.Add(co);
                    return;
                }
                bool inFrame = phase != Phase.Idle;
                if (y is WaitForSeconds ws)
                {
                    co.wait = Coroutine.Wait.Seconds;
                    co.resumeAt = Time.now + ws.seconds;
                    co.readyFrame = Time.frameCount + 1;
                }
                else if (y is WaitForFixedUpdate)
                {
                    co.wait = Coroutine.Wait.Fixed;
                    co.readyFrame = inFrame && phase == Phase.Fixed ? Time.frameCount : Time.frameCount + 1;
                }
                else if (y is WaitForEndOfFrame)
                {
                    co.wait = Coroutine.Wait.EndOfFrame;
                    co.readyFrame = inFrame && phase != Phase.EndOfFrame ? Time.frameCount : Time.frameCount + 1;
                }
                else
                {
                    co.wait = Coroutine.Wait.Frame;
                    co.readyFrame = Time.frameCount + 1;
                }
                return;
            }
            Debug.LogError("Coroutine of " + co.owner.name + " yields nested routines without end; stopped.");
            Finish(co, false);
        }

        private static void ResumeCoroutines(Phase at)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done || Time.frameCount < co.readyFrame) continue;
                bool ready;
                switch (co.wait)
                {
                    case Coroutine.Wait.Frame:
                        ready = at == Phase.Update;
                        break;
                    case Coroutine.Wait.Seconds:
                        ready = at == Phase.Update && Time.now + TimeEpsilon >= co.resumeAt;
                        break;
                    case Coroutine.Wait.Fixed:
                        ready = at == Phase.Fixed;
                        break;
                    case Coroutine.Wait.EndOfFrame:
                        ready = at == Phase.EndOfFrame;
                        break;
                    default:
                        ready = false;
                        break;
                }
                if (!ready) continue;
                co.wait = Coroutine.Wait.None;
                Advance(co);
            }
        }

        // ---- Invoke ----

        private sealed class InvokeTimer
        {
            internal MonoBehaviour owner;
            internal string method;
            internal double due;
            internal float repeat;
            internal bool cancelled;
        }

        private static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (i.cancelled || i.owner.destroyed) continue;
                if (Time.now + TimeEpsilon < i.due || !i.owner.go.activeInHierarchy) continue;
                if (i.repeat > 0f) i.due += i.repeat;
                else i.cancelled = true;
                CallByName(i.owner, i.method);
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A running routine of a MonoBehaviour; yielding it waits until it ends.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait
        {
            None,
            Frame,
            Seconds,
            Fixed,
            EndOfFrame,
            Other
        }

        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
        internal bool done;
        internal Wait wait;
        internal int readyFrame;
        internal double resumeAt;
    }
}
