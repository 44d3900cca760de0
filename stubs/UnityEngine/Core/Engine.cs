// Stand-in for the Unity engine: the player loop. Holds the objects and scenes, sends the messages by name,
// runs frames (0.02 s each), coroutines, destroys and scene loads. The host drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        public readonly string name;
        public bool isLoaded, messagesOn, unloaded;
        public SceneData(string name) { this.name = name; }
    }

    public static class Engine
    {
        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<SceneData> _scenes = new List<SceneData>();
        static readonly Dictionary<string, Action> _builders = new Dictionary<string, Action>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> _destroys = new List<(Object, float)>();
        static readonly List<Action> _sceneOps = new List<Action>();
        static readonly List<(AsyncOperation op, Action load)> _asyncLoads = new List<(AsyncOperation, Action)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> _messages = new Dictionary<(Type, string, int), MethodInfo>();
        static SceneData _building;
        static int _assetDepth;
        static float _fixedAccumulator;

        internal static readonly SceneData DontDestroyScene = new SceneData("DontDestroyOnLoad") { isLoaded = true, messagesOn = true };
        internal static SceneData ActiveScene { get; set; }

        // ── host API ───────────────────────────────────────────
        public static void RegisterScene(string name, Action build) => _builders[name] = build;
        public static IEnumerable<string> LoadedSceneNames => _scenes.Where(s => s.isLoaded).Select(s => s.name);
        public static string ActiveSceneName => ActiveScene?.name;
        public static IEnumerable<GameObject> LiveObjects => _objects.Where(g => g.IsLive);

        /// <summary>Objects made inside this scope are assets (prefabs): in no scene, no messages, never found.</summary>
        public static IDisposable Assets() { _assetDepth++; return new Scope(() => _assetDepth--); }
        sealed class Scope : IDisposable { readonly Action _end; public Scope(Action end) { _end = end; } public void Dispose() => _end(); }

        /// <summary>Destroys every object (with their OnDisable/OnDestroy) and forgets every scene (tests start each run from nothing).</summary>
        public static void Reset()
        {
            foreach (GameObject go in _objects.Where(g => g.transform.parent == null).ToArray()) DestroyNow(go);
            _objects.Clear(); _scenes.Clear(); _coroutines.Clear(); _destroys.Clear(); _sceneOps.Clear(); _asyncLoads.Clear();
            ActiveScene = null; _building = null; _fixedAccumulator = 0f;
            Time.time = Time.unscaledTime = 0f; Time.timeScale = 1f; Time.frameCount = 0;
            Application.quitRequested = false;
            Input.Reset();
            Random.Reset();
            DG.Tweening.Tween.Reset();
            Lean.Pool.LeanPool.Reset();
        }

        public static void Frame()
        {
            Time.frameCount++;
            // Every frame moves the clocks by the fixed Time.FrameLength, while in Unity a frame's
            // time follows the real clock.
            Time.unscaledDeltaTime = Time.FrameLength;
            Time.unscaledTime += Time.FrameLength;
            float dt = Time.FrameLength * Time.timeScale;
            Time.deltaTime = dt;
            Time.time += dt;
            Input.BeginFrame();
            RunStarts();
            _fixedAccumulator += dt;
            // The fixed step here is the frame length itself, while Unity uses its own
            // Time.fixedDeltaTime setting. So with timeScale 1 one FixedUpdate runs per frame,
            // with 0.5 one runs every other frame, and with 0 none runs.
            while (_fixedAccumulator >= Time.FrameLength - 1e-5f)
            {
                _fixedAccumulator -= Time.FrameLength;
                Time.deltaTime = Time.FrameLength;
                Broadcast("FixedUpdate");
                Physics.Step();
                Time.deltaTime = dt;
            }
            Broadcast("Update");
            foreach (Coroutine c in _coroutines.ToArray())
            {
                if (c.owner._destroyed || !c.owner.gameObject.activeInHierarchy) c.Stop();
                else c.Step();
            }
            _coroutines.RemoveAll(c => c.done);
            // tweens, animators, video, agents, delayed despawns, in this order (a sound ends by the clock)
            DG.Tweening.Tween.UpdateAll();
            Animator.UpdateAll();
            Video.VideoPlayer.UpdateAll();
            Pathfinding.FollowerEntity.UpdateAll();
            Lean.Pool.LeanPool.Update();
            Broadcast("LateUpdate");
            RunDestroys();
            foreach (var (op, load) in _asyncLoads.ToArray())
            {
                // Progress here rises by a fixed 0.15 each frame and stops at 0.9, so a load is
                // ready on the sixth frame (0.15 × 6 = 0.9). In Unity, progress follows the actual
                // loading work.
                op.progress = Mathf.Min(0.9f, op.progress + 0.15f);
                if (op.progress >= 0.9f && op.allowSceneActivation) { _asyncLoads.Remove((op, load)); _sceneOps.Add(load); }
                if (!op.allowSceneActivation) break; // a held load stalls the loads queued behind it, as in Unity
            }
            var ops = _sceneOps.ToArray();
            _sceneOps.Clear();
            foreach (Action a in ops) a();
        }

        // ── objects ────────────────────────────────────────────
        internal static void Register(GameObject go) => _objects.Add(go);

        internal static SceneData SceneForNewObject()
        {
            if (_assetDepth > 0) return null;
            if (_building != null) return _building;
            if (ActiveScene == null)
            {
                ActiveScene = new SceneData("Untitled") { isLoaded = true, messagesOn = true };
                _scenes.Add(ActiveScene);
            }
            return ActiveScene;
        }

        internal static IEnumerable<Object> FindAll(Type type)
        {
            foreach (GameObject go in _objects.ToArray())
            {
                if (!go.IsLive) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go._components.ToArray())
                    if (!c._destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ── messages ───────────────────────────────────────────
        /// <summary>The most-derived method of that name taking at most <paramref name="args"/> parameters.</summary>
        internal static MethodInfo FindMessage(Type type, string name, int args = 0)
        {
            if (_messages.TryGetValue((type, name, args), out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(Object) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length <= args && !mi.IsGenericMethod);
            return _messages[(type, name, args)] = m;
        }

        /// <summary>Sends a message by name if the object's class has it; a returned IEnumerator becomes a coroutine.</summary>
        internal static void Call(object target, string name, params object[] args)
        {
            MethodInfo m = FindMessage(target.GetType(), name, args.Length);
            if (m == null) return;
            try
            {
                object r = m.Invoke(target, m.GetParameters().Length == 0 ? null : args);
                // Any message that returns an IEnumerator is run as a coroutine here, while Unity
                // allows this only for some messages such as Start and rejects it for Update.
                if (r is IEnumerator e && target is MonoBehaviour mb) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException.ToString()); }
        }

        static void Broadcast(string message)
        {
            foreach (GameObject go in _objects.ToArray())
            {
                if (!go.IsLive) continue;
                foreach (Component c in go._components.ToArray())
                    if (c is Behaviour b && b._started && b.enabled && !c._destroyed && go.IsLive) Call(c, message);
            }
        }

        static void RunStarts()
        {
            foreach (GameObject go in _objects.ToArray())
            {
                if (!go.IsLive) continue;
                foreach (Component c in go._components.ToArray())
                    if (c is Behaviour b && b._awoken && !b._started && b.enabled && !c._destroyed && go.IsLive)
                    {
                        b._started = true;
                        Call(c, "Start");
                    }
            }
        }

        internal static void AwakeAndEnable(Component c)
        {
            if (c._destroyed) return;
            if (!c._awoken)
            {
                c._awoken = true;
                Call(c, "Awake");
            }
            else if (!(c is Behaviour)) return;
            if (c.IsLive && (!(c is Behaviour b) || b.enabled)) Call(c, "OnEnable");
        }

        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go._components.ToArray()) AwakeAndEnable(c);
            foreach (Transform t in go.transform._children.ToArray()) Activate(t.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go._components.ToArray())
            {
                if (c is Behaviour b && b._awoken && b.enabled && !c._destroyed) Call(c, "OnDisable");
                if (c is MonoBehaviour mb) StopCoroutines(mb);
            }
            foreach (Transform t in go.transform._children.ToArray())
                if (t.gameObject.activeSelf) Deactivate(t.gameObject);
        }

        // ── coroutines ─────────────────────────────────────────
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            _coroutines.Add(c);
            c.Step();
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in _coroutines) if (c.owner == (object)owner) c.Stop();
        }

        // ── destroy ────────────────────────────────────────────
        internal static void ScheduleDestroy(Object obj, float at) => _destroys.Add((obj, at));

        static void RunDestroys()
        {
            var due = _destroys.Where(d => d.at <= Time.time + 1e-5f).ToList();
            foreach (var d in due) _destroys.Remove(d);
            foreach (var d in due) DestroyNow(d.obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy && go._scene != null && go._scene.messagesOn) Deactivate(go);
                DestroyTree(go);
                go.transform._parent?._children.Remove(go.transform);
                go.transform._parent = null;
            }
            else if (obj is Component c)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                if (c is Behaviour b && b._awoken && b.enabled && c.IsLive) Call(c, "OnDisable");
                if (c._awoken) Call(c, "OnDestroy");
                if (c is MonoBehaviour mb) StopCoroutines(mb);
                c._destroyed = true;
                c.gameObject._components.Remove(c);
            }
            else
            {
                Call(obj, "OnDestroy");
                obj._destroyed = true;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform t in go.transform._children.ToArray()) DestroyTree(t.gameObject);
            foreach (Component c in go._components.ToArray())
            {
                if (c._awoken) Call(c, "OnDestroy");
                if (c is MonoBehaviour mb) StopCoroutines(mb);
                c._destroyed = true;
            }
            go._destroyed = true;
            _objects.Remove(go);
        }

        // ── scenes ─────────────────────────────────────────────
        internal static SceneData LoadedScene(string name) => _scenes.LastOrDefault(s => s.name == name && s.isLoaded);

        internal static bool QueueLoad(string name, LoadSceneMode mode, AsyncOperation op)
        {
            if (!_builders.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return false;
            }
            Action load = () => { LoadNow(name, mode); if (op != null) { op.progress = 1f; op.isDone = true; } };
            if (op == null) _sceneOps.Add(load); else _asyncLoads.Add((op, load));
            return true;
        }

        /// <summary>Builds a scene at once (the host's first scene; scene loads queued by the scripts come here at the end of a frame).</summary>
        public static void LoadNow(string name, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData s in _scenes.ToArray()) UnloadNow(s);
                ActiveScene = null;
            }
            var scene = new SceneData(name);
            _scenes.Add(scene);
            if (ActiveScene == null || mode == LoadSceneMode.Single) ActiveScene = scene;
            _building = scene;
            try { _builders[name](); }
            finally { _building = null; }
            scene.isLoaded = scene.messagesOn = true;
            foreach (GameObject go in _objects.Where(g => g._scene == scene).ToArray())
                foreach (Component c in go._components.ToArray())
                    if (go.IsLive && !c._awoken) AwakeAndEnable(c);
            SceneManager.RaiseLoaded(scene, mode);
        }

        internal static AsyncOperation QueueUnload(string name)
        {
            SceneData s = LoadedScene(name);
            if (s == null) return null;
            // The unload is queued even when this is the only loaded scene, while Unity refuses to
            // unload the last loaded scene and returns null.
            var op = new AsyncOperation();
            _sceneOps.Add(() => { UnloadNow(s); op.progress = 1f; op.isDone = true; });
            return op;
        }

        static void UnloadNow(SceneData s)
        {
            foreach (GameObject go in _objects.Where(g => g._scene == s && g.transform.parent == null).ToArray()) DestroyNow(go);
            s.isLoaded = false; s.unloaded = true;
            _scenes.Remove(s);
            if (ActiveScene == s) ActiveScene = _scenes.FirstOrDefault();
        }
    }
}
