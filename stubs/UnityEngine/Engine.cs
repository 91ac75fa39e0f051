// Stand-in for the Unity engine: the frame loop (Awake, Start, FixedUpdate with the physics step,
// Update, coroutines and invokes, LateUpdate, OnGUI, end-of-frame destroys) and the few calls the
// start and the tests need: run the loop, step frames, register prefabs, feed input lines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace StandIn
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour mb, string method, float time, float repeat)> invokes = new List<(MonoBehaviour, string, float, float)>();
        static readonly List<(UnityEngine.Object obj, float time)> toDestroy = new List<(UnityEngine.Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<string, UnityEngine.Object> prefabs = new Dictionary<string, UnityEngine.Object>();
        static readonly Stopwatch wall = Stopwatch.StartNew();
        static double wallStart;
        static float fixedAccumulator;
        static bool stepped;
        static float virtualClock;
        internal static bool quitRequested;
        internal static MonoBehaviour current;

        /// <summary>The scene's name, which names its data folder data/SCENE.</summary>
        public static string Scene = "default";
        public static int FrameCount { get; private set; }

        internal static float RealTime => stepped ? virtualClock : (float)(wall.Elapsed.TotalSeconds - wallStart);

        /// <summary>Registers a prefab under a name for Resources.Load and AssetBundle.LoadAsset.</summary>
        public static void RegisterPrefab(string name, UnityEngine.Object prefab) { prefabs[name] = prefab; }
        internal static UnityEngine.Object Prefab(string name) => prefabs.TryGetValue(name, out var p) ? p : null;

        /// <summary>Queues one input command line, as read from standard input.</summary>
        public static void Feed(string line) { Input.Enqueue(line); }

        /// <summary>Runs frames at the target frame rate, with wall-clock time, until Application.Quit.</summary>
        public static void Run()
        {
            stepped = false;
            Input.ReadStandardInput();
            double last = wall.Elapsed.TotalSeconds;
            while (!quitRequested)
            {
                int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                double now = wall.Elapsed.TotalSeconds, wait = 1.0 / rate - (now - last);
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
                now = wall.Elapsed.TotalSeconds;
                Frame((float)Math.Min(now - last, 0.25));
                last = now;
            }
            Quit();
        }

        /// <summary>Runs the given number of frames of deltaTime each; real time advances with them.</summary>
        public static void Step(int frames, float deltaTime = 1 / 60f)
        {
            stepped = true;
            for (int i = 0; i < frames && !quitRequested; i++)
            {
                virtualClock += deltaTime;
                Frame(deltaTime);
            }
            if (quitRequested) Quit();
        }

        /// <summary>Steps frames until the condition holds or the frames run out; tells which.</summary>
        public static bool StepUntil(Func<bool> condition, int maxFrames, float deltaTime = 1 / 60f)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Step(1, deltaTime);
            }
            return condition();
        }

        /// <summary>Ends the scene: OnApplicationQuit to all, every object destroyed, clocks and input reset.</summary>
        public static void Reset()
        {
            if (!quitRequested) Quit();
            foreach (var go in objects.ToList()) DestroyNow(go);
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); toDestroy.Clear(); prefabs.Clear();
            quitRequested = false; FrameCount = 0; fixedAccumulator = 0; virtualClock = 0;
            wallStart = wall.Elapsed.TotalSeconds;
            Time.Reset(); Input.Reset(); Physics2D.Reset(); PlayerPrefs.Reset();
            Application.targetFrameRate = -1;
        }

        static bool quitSent;
        static void Quit()
        {
            if (quitSent) return;
            quitSent = true;
            foreach (var mb in behaviours.ToList()) if (!mb.destroyed) Send(mb, "OnApplicationQuit");
            quitRequested = true;
            quitSent = false;
        }

        static void Frame(float dt)
        {
            FrameCount++;
            Time.unscaledDeltaTime = dt;
            Input.BeginFrame();
            RunStarts();
            fixedAccumulator += dt;
            while (fixedAccumulator >= Time.fixedDeltaTime)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                ForEach("FixedUpdate");
                Physics2D.Step();
            }
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.frameCount = FrameCount;
            ForEach("Update");
            RunInvokes();
            RunCoroutines();
            ForEach("LateUpdate");
            ForEach("OnGUI");
            RunDestroys();
            Input.EndFrame();
        }

        static void RunStarts()
        {
            foreach (var mb in behaviours.ToList())
            {
                if (mb.started || mb.destroyed || !mb.awoken || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                var m = Method(mb.GetType(), "Start", 0);
                if (m == null) continue;
                current = mb;
                try
                {
                    if (m.Invoke(mb, null) is IEnumerator routine) StartCoroutine(mb, routine);
                }
                catch (TargetInvocationException e) { LogException(e.InnerException); }
            }
        }

        static void ForEach(string message)
        {
            foreach (var mb in behaviours.ToList())
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) Send(mb, message);
        }

        /// <summary>Sends a message to one behaviour, as Unity does: any visibility, exceptions logged.</summary>
        internal static void Send(MonoBehaviour mb, string message, params object[] args)
        {
            var m = Method(mb.GetType(), message, args.Length);
            if (m == null) return;
            var previous = current;
            current = mb;
            try { m.Invoke(mb, args.Length == 0 ? null : args); }
            catch (TargetInvocationException e) { LogException(e.InnerException); }
            finally { current = previous; }
        }

        /// <summary>Sends a message to every behaviour of a GameObject.</summary>
        internal static void SendToObject(GameObject go, string message, params object[] args)
        {
            foreach (var c in go.components.ToList())
                if (c is MonoBehaviour mb && !mb.destroyed && mb.isActiveAndEnabled) Send(mb, message, args);
        }

        /// <summary>Sends a message to every live behaviour (focus, pause).</summary>
        internal static void Broadcast(string message, params object[] args)
        {
            foreach (var mb in behaviours.ToList()) if (!mb.destroyed && mb.awoken) Send(mb, message, args);
        }

        static void LogException(Exception e) { UnityEngine.Debug.LogException(e); }

        static MethodInfo Method(Type type, string name, int argc)
        {
            if (methods.TryGetValue((type, name), out var found)) return found;
            MethodInfo m = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argc);
            return methods[(type, name)] = m;
        }

        #region objects
        internal static void Register(GameObject go) { objects.Add(go); }

        internal static IEnumerable<T> FindAll<T>() where T : UnityEngine.Object
        {
            if (typeof(T) == typeof(GameObject)) return objects.Where(g => !g.destroyed).Cast<T>();
            return objects.Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().Where(c => !c.destroyed);
        }

        /// <summary>A component added to a live object: registered, and woken when its object is active.</summary>
        internal static void ComponentAdded(Component c)
        {
            Track(c);
            if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy) Wake(mb);
        }

        internal static void Track(Component c)
        {
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            if (c is Collider2D col) Physics2D.Add(col);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Send(mb, "OnEnable");
        }

        internal static void Activated(GameObject go)
        {
            foreach (var c in go.components.ToList()) if (c is MonoBehaviour mb && !mb.destroyed) Wake(mb);
            foreach (Transform child in go.transform) if (child.gameObject.activeSelf) Activated(child.gameObject);
        }

        internal static void Deactivated(GameObject go)
        {
            foreach (var c in go.components.ToList()) if (c is MonoBehaviour mb && mb.awoken && mb.enabled && !mb.destroyed) Send(mb, "OnDisable");
            foreach (Transform child in go.transform) if (child.gameObject.activeSelf) Deactivated(child.gameObject);
            if (coroutines.Count == 0) return;
            var owners = new HashSet<MonoBehaviour>(go.GetComponentsInChildren<MonoBehaviour>(true));
            foreach (var co in coroutines) if (owners.Contains(co.owner)) co.done = true;
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) Wake(mb);
            else if (mb.awoken) Send(mb, "OnDisable");
        }

        internal static void Destroy(UnityEngine.Object obj, float t)
        {
            if (obj is null) return;
            toDestroy.Add((obj, Time.time + t));
        }

        static void RunDestroys()
        {
            var due = toDestroy.Where(d => d.time <= Time.time).ToList();
            foreach (var d in due)
            {
                toDestroy.Remove(d);
                DestroyNow(d.obj);
            }
        }

        internal static void DestroyNow(UnityEngine.Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToList()) if (!(c is Transform)) DestroyNow(c);
                go.transform.parentTransform?.children.Remove(go.transform);
                go.destroyed = go.transform.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.awoken && mb.enabled && c.gameObject.activeInHierarchy) Send(mb, "OnDisable");
                    if (mb.awoken) Send(mb, "OnDestroy");
                    behaviours.Remove(mb);
                    foreach (var co in coroutines) if (co.owner == mb) co.done = true;
                }
                if (c is Collider2D col) Physics2D.Remove(col);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }
        #endregion

        #region coroutines and invokes
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            var co = new Coroutine(mb, routine);
            coroutines.Add(co);
            Advance(co);
            co.startFrame = FrameCount;
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (var co in coroutines) if (co.owner == mb) co.done = true;
        }

        static void Advance(Coroutine co)
        {
            co.waitingOn = null;
            while (!co.done)
            {
                if (co.stack.Count == 0) { co.done = true; return; }
                var top = co.stack.Peek();
                bool moved;
                var previous = current;
                current = co.owner;
                try { moved = top.MoveNext(); }
                catch (Exception e) { LogException(e); co.done = true; return; }
                finally { current = previous; }
                if (!moved) { co.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waitingOn = y is WaitForSeconds w ? (object)(Time.time + w.seconds) : y;
                return;
            }
        }

        static void RunCoroutines()
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.done || co.startFrame == FrameCount) continue;
                if (co.owner.destroyed) { co.done = true; continue; }
                bool ready = co.waitingOn switch
                {
                    float t => Time.time >= t,
                    AsyncOperation op => op.isDone,
                    Coroutine other => other.done,
                    _ => true,
                };
                if (ready) Advance(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void Invoke(MonoBehaviour mb, string method, float time, float repeat)
        {
            invokes.Add((mb, method, Time.time + time, repeat));
        }

        internal static void CancelInvoke(MonoBehaviour mb, string method)
        {
            invokes.RemoveAll(i => i.mb == mb && (method == null || i.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour mb, string method) => invokes.Any(i => i.mb == mb && i.method == method);

        static void RunInvokes()
        {
            foreach (var inv in invokes.ToList())
            {
                if (inv.time > Time.time || !invokes.Contains(inv)) continue;
                invokes.Remove(inv);
                if (inv.mb.destroyed) continue;
                if (inv.repeat >= 0) invokes.Add((inv.mb, inv.method, inv.time + Math.Max(inv.repeat, 0.0001f), inv.repeat));
                Send(inv.mb, inv.method);
            }
        }
        #endregion
    }
}
