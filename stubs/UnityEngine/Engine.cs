// Stands in for the Unity player loop: the object registry, lifecycle messages, coroutines, frames, destruction and scene loading; the host and tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static partial class Engine
    {
        public const float FrameTime = 1f / 60f;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        static readonly List<(Object target, float time)> destroyQueue = new List<(Object, float)>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Func<bool>> updaters = new List<Func<bool>>();
        static readonly List<Action> systems = new List<Action>();
        static readonly List<Action> resetters = new List<Action>();
        static readonly Dictionary<string, Dictionary<Type, MethodInfo>> messageCache = new Dictionary<string, Dictionary<Type, MethodInfo>>();
        static readonly FrameSynchronizationContext context = new FrameSynchronizationContext();
        static int buildDepth;
        static int liveVersion = -1;
        static List<MonoBehaviour> live;
        static int sendVersion = -1;
        static readonly Dictionary<string, List<MonoBehaviour>> sendLists = new Dictionary<string, List<MonoBehaviour>>();

        /// <summary>Raised by every change of what is active, enabled, parented, added or destroyed; caches of live objects compare it.</summary>
        internal static int version;
        static readonly List<GameObject> deferred = new List<GameObject>();
        static readonly List<MonoBehaviour> toStart = new List<MonoBehaviour>();
        static float fixedTime;
        internal static string pendingScene;
        internal static string activeScene = "";

        /// <summary>Set by Application.Quit: the host stops running frames.</summary>
        public static bool QuitRequested { get; internal set; }

        public static void Reset()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            foreach (var go in objects.ToList()) DestroyNow(go);
            objects.Clear();
            sceneBuilders.Clear();
            destroyQueue.Clear();
            coroutines.Clear();
            updaters.Clear();
            context.Clear();
            buildDepth = 0;
            deferred.Clear();
            toStart.Clear();
            fixedTime = 0f;
            pendingScene = null;
            activeScene = "";
            QuitRequested = false;
            AudioListener.pause = false;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            Time.Reset();
            foreach (var reset in resetters) reset();
        }

        public static void RegisterScene(string name, Action build) => sceneBuilders[name] = build;

        /// <summary>Runs a builder as a scene would load: no Awake or OnEnable until every object and field is in place.</summary>
        public static void Build(Action build)
        {
            buildDepth++;
            try
            {
                build();
            }
            finally
            {
                buildDepth--;
            }
            if (buildDepth == 0)
            {
                var changed = deferred.Distinct().ToList();
                deferred.Clear();
                foreach (var go in changed) Refresh(go);
            }
        }

        /// <summary>Marks a host-built GameObject as a prefab: kept inactive, and its clones start active.</summary>
        public static GameObject Prefab(GameObject go)
        {
            go.isPrefab = true;
            go.SetActive(false);
            return go;
        }

        public static void RunSeconds(float seconds)
        {
            int frames = Mathf.RoundToInt(seconds / FrameTime);
            for (int i = 0; i < frames && !QuitRequested; i++) Frame();
        }

        public static void Frame()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            Time.Advance(FrameTime);

            while (toStart.Count > 0)
            {
                var pending = toStart.ToList();
                toStart.Clear();
                foreach (var behaviour in pending)
                {
                    if (behaviour.started || !behaviour.isLive) continue;
                    behaviour.started = true;
                    object result = Send(behaviour, "Start");
                    if (result is IEnumerator routine) StartCoroutine(behaviour, routine);
                }
            }

            var live = LiveBehaviours();

            fixedTime += Time.deltaTime;
            while (fixedTime >= Time.fixedDeltaTime)
            {
                fixedTime -= Time.fixedDeltaTime;
                SendAll(live, "FixedUpdate");
            }
            SendAll(live, "Update");

            context.Run();
            foreach (var updater in updaters.ToList())
            {
                bool keep;
                try
                {
                    keep = updater();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    keep = false;
                }
                if (!keep) updaters.Remove(updater);
            }

            // Systems such as physics run once per frame here, after Update and the updaters,
            // unlike Unity, which steps physics inside each fixed-update step right after
            // FixedUpdate.
            foreach (var system in systems.ToList()) system();

            StepCoroutines(false);
            SendAll(live, "LateUpdate");
            StepCoroutines(true);

            foreach (var entry in destroyQueue.Where(d => d.time <= Time.time).ToList())
            {
                destroyQueue.Remove(entry);
                DestroyNow(entry.target);
            }

            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                LoadSceneNow(name);
            }
        }

        static void LoadSceneNow(string name)
        {
            if (!sceneBuilders.TryGetValue(name, out var build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            foreach (var go in objects.Where(g => g.transform.parent == null && !g.dontDestroyOnLoad).ToList()) DestroyNow(go);
            activeScene = name;
            Build(build);
        }

        /// <summary>Called every frame after Update until it returns false (UniTask and DOTween run on it).</summary>
        internal static void AddUpdater(Func<bool> updater) => updaters.Add(updater);

        /// <summary>Called at the end of every Reset (the input devices forget their state).</summary>
        internal static void AddResetter(Action reset)
        {
            if (!resetters.Contains(reset)) resetters.Add(reset);
        }

        /// <summary>Called every frame after the updaters; kept across Reset (physics runs on it).</summary>
        internal static void AddSystem(Action system)
        {
            if (!systems.Contains(system)) systems.Add(system);
        }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
            version++;
        }

        /// <summary>The host's lookup of an active object by name, or by a path "name/child/child".</summary>
        public static GameObject FindActive(string path)
        {
            var parts = path.Split('/', 2);
            foreach (var go in objects.Where(g => !g.destroyed && g.activeInHierarchy && g.name == parts[0]).ToList())
            {
                var found = parts.Length == 1 ? go.transform : go.transform.Find(parts[1]);
                if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
            }
            return null;
        }

        internal static IEnumerable<T> FindObjects<T>() where T : Object =>
            objects.Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToList();

        /// <summary>The enabled behaviours on active objects, walked down from the roots.</summary>
        static List<MonoBehaviour> LiveBehaviours()
        {
            if (liveVersion == version) return live;
            liveVersion = version;
            live = new List<MonoBehaviour>();
            var stack = new Stack<Transform>();
            for (int i = objects.Count - 1; i >= 0; i--)
            {
                var root = objects[i];
                if (root.active && !root.destroyed && root.transform.parent == null) stack.Push(root.transform);
            }
            while (stack.Count > 0)
            {
                var go = stack.Pop().gameObject;
                foreach (var component in go.components)
                {
                    if (component is MonoBehaviour behaviour && behaviour.isLive) live.Add(behaviour);
                }
                var children = go.transform.children;
                for (int i = children.Count - 1; i >= 0; i--)
                {
                    if (children[i].gameObject.active) stack.Push(children[i]);
                }
            }
            return live;
        }

        static void SendAll(List<MonoBehaviour> live, string message)
        {
            if (sendVersion != liveVersion)
            {
                sendLists.Clear();
                sendVersion = liveVersion;
            }
            if (!sendLists.TryGetValue(message, out var receivers))
            {
                sendLists[message] = receivers = live.Where(b => Method(b.GetType(), message, 0) != null).ToList();
            }
            foreach (var behaviour in receivers)
            {
                if (behaviour.started && behaviour.isLive) Send(behaviour, message);
            }
        }

        /// <summary>Sends the lifecycle messages that a change of active state, enabled state or parent calls for.</summary>
        internal static void Refresh(GameObject root)
        {
            version++;
            if (root.destroyed) return;
            if (buildDepth > 0)
            {
                deferred.Add(root);
                return;
            }
            foreach (var go in GameObject.Descendants(root.transform).ToList())
            {
                foreach (var component in go.components.ToList())
                {
                    if (component.destroyed) continue;
                    bool active = go.activeInHierarchy;
                    if (active && !component.awoken)
                    {
                        component.awoken = true;
                        Send(component, "Awake");
                    }
                    if (component is Behaviour behaviour && behaviour.awoken)
                    {
                        bool live = go.activeInHierarchy && behaviour.enabled && !behaviour.destroyed;
                        if (live && !behaviour.enableSent)
                        {
                            behaviour.enableSent = true;
                            if (behaviour is MonoBehaviour starting && !starting.started) toStart.Add(starting);
                            Send(behaviour, "OnEnable");
                        }
                        else if (!live && behaviour.enableSent)
                        {
                            behaviour.enableSent = false;
                            Send(behaviour, "OnDisable");
                        }
                    }
                    // Only deactivating the GameObject stops a behaviour's coroutines; disabling
                    // the behaviour alone leaves them running, as in Unity.
                    if (!go.activeInHierarchy && component is MonoBehaviour mono) StopCoroutines(c => c.owner == mono);
                }
            }
        }

        static MethodInfo Method(Type type, string message, int argCount)
        {
            if (!messageCache.TryGetValue(message, out var methods)) messageCache[message] = methods = new Dictionary<Type, MethodInfo>();
            if (!methods.TryGetValue(type, out var method))
            {
                for (var t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == argCount);
                }
                methods[type] = method;
            }
            return method;
        }

        internal static object Send(Component component, string message, params object[] args)
        {
            var method = Method(component.GetType(), message, args.Length);
            if (method == null) return null;
            try
            {
                return method.Invoke(component, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void QueueDestroy(Object target, float delay) => destroyQueue.Add((target, Time.time + delay));

        internal static void DestroyNow(Object target)
        {
            version++;
            if (target.destroyed) return;
            if (target is GameObject go)
            {
                var tree = GameObject.Descendants(go.transform).ToList();
                go.active = false;
                foreach (var g in tree)
                {
                    foreach (var component in g.components.ToList())
                    {
                        if (component is Behaviour b && b.enableSent)
                        {
                            b.enableSent = false;
                            Send(b, "OnDisable");
                        }
                    }
                }
                foreach (var g in tree)
                {
                    foreach (var component in g.components.ToList()) DestroyComponent(component);
                    g.destroyed = true;
                    objects.Remove(g);
                }
                go.transform.parent?.children.Remove(go.transform);
            }
            else if (target is Component component)
            {
                // A Transform is silently kept here, whereas Unity also refuses to destroy a
                // Transform but logs an error saying so.
                if (component is Transform) return;
                if (component is Behaviour b && b.enableSent)
                {
                    b.enableSent = false;
                    Send(b, "OnDisable");
                }
                DestroyComponent(component);
                component.gameObject.components.Remove(component);
            }
            else
            {
                target.destroyed = true;
            }
        }

        static void DestroyComponent(Component component)
        {
            if (component.destroyed) return;
            if (component.awoken) Send(component, "OnDestroy");
            component.destroyed = true;
            if (component is MonoBehaviour mono)
            {
                StopCoroutines(c => c.owner == mono);
                mono.destroyCancellation?.Cancel();
            }
        }

        internal static void Quit()
        {
            foreach (var go in objects.ToList())
            {
                foreach (var behaviour in go.components.OfType<MonoBehaviour>().ToList()) Send(behaviour, "OnApplicationQuit");
            }
            QuitRequested = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner };
            coroutine.stack.Push(routine);
            coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(Func<Coroutine, bool> which)
        {
            foreach (var coroutine in coroutines.Where(which).ToList())
            {
                coroutine.done = true;
                coroutines.Remove(coroutine);
            }
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (var coroutine in coroutines.ToList())
            {
                if (coroutine.done || !coroutine.Ready(endOfFrame)) continue;
                Advance(coroutine);
            }
        }

        static void Advance(Coroutine coroutine)
        {
            while (!coroutine.done)
            {
                var top = coroutine.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    moved = false;
                    coroutine.stack.Clear();
                }
                if (!moved)
                {
                    if (coroutine.stack.Count > 0) coroutine.stack.Pop();
                    if (coroutine.stack.Count == 0)
                    {
                        coroutine.done = true;
                        coroutines.Remove(coroutine);
                    }
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    coroutine.stack.Push(nested);
                    continue;
                }
                coroutine.Wait(top.Current);
                return;
            }
        }

        /// <summary>Runs the continuations that awaits post from the frame loop's thread.</summary>
        class FrameSynchronizationContext : SynchronizationContext
        {
            readonly List<(SendOrPostCallback callback, object state)> posted = new List<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (posted) posted.Add((d, state));
            }

            public override void Send(SendOrPostCallback d, object state) => d(state);

            internal void Clear()
            {
                lock (posted) posted.Clear();
            }

            internal void Run()
            {
                List<(SendOrPostCallback callback, object state)> batch;
                lock (posted)
                {
                    batch = posted.ToList();
                    posted.Clear();
                }
                foreach (var (callback, state) in batch)
                {
                    try
                    {
                        callback(state);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        object waitFor;
        int waitFrame;
        float waitUntil;

        internal void Wait(object instruction)
        {
            waitFor = instruction;
            waitFrame = Time.frameCount;
            if (instruction is WaitForSeconds w) waitUntil = Time.time + w.seconds;
        }

        internal bool Ready(bool endOfFrame)
        {
            if (waitFor is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            switch (waitFor)
            {
                case WaitForSeconds _: return Time.time >= waitUntil;
                case Coroutine other: return other.done;
                case AsyncOperation operation: return operation.isDone;
                default: return Time.frameCount > waitFrame;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        bool done;

        public bool isDone => done;

        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            done = true;
            completed?.Invoke(this);
        }
    }
}
