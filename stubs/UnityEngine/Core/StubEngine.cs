// Stand-in for the engine's player loop: the host/test API (settings, scenes, frames, input,
// application events) and the life cycle (Awake, Start, Update, LateUpdate, coroutines, OnDisable,
// Destroy, OnDestroy, scene loads). Life cycle methods are found by name, as the engine does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class StubEngine
    {
        // settings
        public static string DataPath = Path.Combine(Path.GetTempPath(), "StubEngineData");
        public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static int ScreenWidth = 1080, ScreenHeight = 1920;
        public static bool DevelopmentBuild;
        public static bool IsEditor;
        public static string Version = "1.0.0";
        public static Action<string> Output = Console.WriteLine;

        public static float Time { get; private set; }
        public static event Action<float> FrameTick;

        internal static float deltaTime;
        internal static int frameCount;
        internal static long waits;
        internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static int deferDepth;
        internal static Scene activeScene;
        // input: mouse button 0 is KeyCode.Mouse0; edges are gathered between frames
        internal static HashSet<KeyCode> keysHeld = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();
        internal static Vector3 pointerPosition;

        private static readonly Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
        private static readonly List<(Object obj, float time)> pendingDestroys = new List<(Object, float)>();
        private static List<Action> later = new List<Action>();
        private static HashSet<KeyCode> pendingDown = new HashSet<KeyCode>(), pendingUp = new HashSet<KeyCode>();
        private static int? pendingScene;

        // scenes
        public static void RegisterScene(int buildIndex, string name, Action build) => scenes[buildIndex] = (name, build);
        public static void LoadFirstScene() => LoadSceneNow(0);

        internal static void RequestScene(int buildIndex) => pendingScene = buildIndex;

        internal static int SceneIndex(string name)
        {
            foreach (var s in scenes)
                if (s.Value.name == name) return s.Key;
            throw new ArgumentException($"Scene '{name}' is not registered");
        }

        private static void LoadSceneNow(int buildIndex)
        {
            DestroyRoots(true);
            // A build index with no registered scene throws KeyNotFoundException here, which
            // leaves Step through EndOfFrame, while Unity logs an error and loads nothing.
            var scene = scenes[buildIndex];
            activeScene = new Scene(buildIndex, scene.name);
            deferDepth++;
            try {
                scene.build();
            } finally {
                deferDepth--;
            }
            foreach (GameObject go in sceneObjects.ToArray())
                if (go && go.transform.parent == null) AwakePending(go);
        }

        // frames
        public static void Step(float dt)
        {
            deltaTime = dt;
            Time += dt;
            frameCount++;
            List<Action> now = later;
            later = new List<Action>();
            foreach (Action a in now) Guard(a);

            (keysDown, pendingDown) = (pendingDown, new HashSet<KeyCode>());
            (keysUp, pendingUp) = (pendingUp, new HashSet<KeyCode>());

            MonoBehaviour[] all = behaviours.ToArray();
            foreach (MonoBehaviour b in all)
                if (b && b.awoken && !b.started && b.isActiveAndEnabled) {
                    b.started = true;
                    if (Call(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
                }
            foreach (MonoBehaviour b in all)
                if (b && b.started && b.isActiveAndEnabled) Call(b, "Update");
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.coroutines.Count > 0 && (!b || !b.gameObject.activeInHierarchy)) b.StopAllCoroutines();
            // one list across all behaviours, in the order the coroutines started waiting
            foreach (Coroutine c in behaviours.SelectMany(b => b.coroutines).OrderBy(c => c.waitOrder).ToArray())
                if (!c.done && c.lastFrame < frameCount && c.Ready) c.Advance();
            Guard(() => FrameTick?.Invoke(dt));
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b && b.started && b.isActiveAndEnabled) Call(b, "LateUpdate");

            EndOfFrame();
        }

        public static void Run(float seconds, float frame = 1f / 30f)
        {
            float end = Time + seconds - frame * 0.001f;
            while (Time < end) Step(frame);
        }

        public static void Later(Action action) => later.Add(action);

        private static void EndOfFrame()
        {
            RunDueDestroys();
            if (pendingScene is int index) {
                pendingScene = null;
                LoadSceneNow(index);
                RunDueDestroys();
            }
            behaviours.RemoveAll(b => b.destroyed);
            sceneObjects.RemoveAll(g => g.destroyed);
        }

        private static void RunDueDestroys()
        {
            var due = pendingDestroys.Where(d => d.time <= Time).ToList();
            pendingDestroys.RemoveAll(d => d.time <= Time);
            foreach (var d in due) DestroyNow(d.obj);
        }

        // input
        public static void SetPointer(Vector2 screenPos, bool pressed)
        {
            pointerPosition = screenPos;
            SetKey(KeyCode.Mouse0, pressed);
        }

        public static void SetKey(KeyCode key, bool held)
        {
            if (held && keysHeld.Add(key)) pendingDown.Add(key);
            if (!held && keysHeld.Remove(key)) pendingUp.Add(key);
        }

        // app events
        public static void SendPause(bool paused) => Broadcast("OnApplicationPause", paused);
        /// <summary>As the engine quits: OnApplicationQuit, then every object is destroyed (OnDestroy).</summary>
        public static void SendQuit()
        {
            Broadcast("OnApplicationQuit");
            DestroyRoots(false);
        }

        private static void Broadcast(string method, params object[] args)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b && b.awoken && b.gameObject.activeInHierarchy) Call(b, method, args);
        }

        /// <summary>Destroys every object and clears scenes, input, the Later queue and time (for tests).</summary>
        public static void Reset()
        {
            DestroyRoots(false);
            sceneObjects.Clear();
            behaviours.Clear();
            scenes.Clear();
            pendingDestroys.Clear();
            later.Clear();
            keysHeld.Clear(); keysDown.Clear(); keysUp.Clear(); pendingDown.Clear(); pendingUp.Clear();
            pointerPosition = Vector3.zero;
            pendingScene = null;
            activeScene = default;
            Time = deltaTime = 0;
            frameCount = 0;
            deferDepth = 0;
            Resources.ClearCache();
        }

        internal static GameObject CreateAssetObject(string name) => new GameObject(name, true);

        // life cycle
        internal static void ScheduleDestroy(Object obj, float t) => pendingDestroys.Add((obj, Time + t));

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go) {
                Disable(go, false);
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) DestroyComponent(c);
                go.transform.parentT?.children.Remove(go.transform);
                go.transform.parentT = null;
                go.destroyed = true;
            } else if (obj is Component c) {
                // Destroying a Transform takes down its whole GameObject in this stub, while Unity
                // refuses and logs an error.
                if (c is Transform) DestroyNow(c.gameObject);
                else {
                    DestroyComponent(c);
                    c.gameObject.components.Remove(c);
                }
            } else {
                obj.destroyed = true;
            }
        }

        private static void DestroyRoots(bool keepKept)
        {
            foreach (GameObject go in sceneObjects.ToArray())
                if (go && go.transform.parent == null && !(keepKept && go.keptOnLoad)) DestroyNow(go);
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb) {
                if (mb.awoken) Call(mb, "OnDestroy");
                mb.StopAllCoroutines();
            }
            c.destroyed = true;
        }

        /// <summary>Awake for the not yet awoken behaviours of an active scene object and its children.</summary>
        internal static void AwakePending(GameObject go)
        {
            if (deferDepth > 0 || go.isAsset || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.awoken && !mb.destroyed) {
                    mb.awoken = true;
                    // Only Awake is sent here, while Unity follows Awake with OnEnable for each
                    // enabled behaviour before Start.
                    Call(mb, "Awake");
                }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) AwakePending(child.gameObject);
        }

        /// <summary>OnDisable for the awoken, enabled behaviours of an object in the active hierarchy (and of its active children).</summary>
        internal static void Disable(GameObject go, bool children)
        {
            if (!go.activeInHierarchy) return;
            foreach (MonoBehaviour mb in children ? go.GetComponentsInChildren<MonoBehaviour>() : go.GetComponents<MonoBehaviour>())
                if (mb.awoken && mb.enabled) Call(mb, "OnDisable");
        }

        internal static void StopCoroutinesIn(GameObject go)
        {
            foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true)) mb.StopAllCoroutines();
        }

        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Calls the most derived method of that name (any access); exceptions are reported, not thrown.</summary>
        internal static object Call(MonoBehaviour target, string name, params object[] args)
        {
            Type type = target.GetType();
            if (!methods.TryGetValue((type, name), out MethodInfo m)) {
                for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
                methods[(type, name)] = m;
            }
            if (m == null) return null;
            try {
                return m.Invoke(target, args);
            } catch (TargetInvocationException e) {
                Report(e.InnerException);
                return null;
            }
        }

        private static void Guard(Action a)
        {
            try {
                a();
            } catch (Exception e) {
                Report(e);
            }
        }

        internal static void Report(Exception e) => Output?.Invoke("Exception: " + e);
    }

    public static class Time
    {
        public static float deltaTime => StubEngine.deltaTime;
        public static float time => StubEngine.Time;
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => StubEngine.keysHeld.Contains(key);
        public static bool GetKeyDown(KeyCode key) => StubEngine.keysDown.Contains(key);
        public static bool GetKeyUp(KeyCode key) => StubEngine.keysUp.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static Vector3 mousePosition => StubEngine.pointerPosition;
    }

    public enum KeyCode
    {
        None = 0, Return = 13, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        Mouse0 = 323
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(int buildIndex, string name) { this.buildIndex = buildIndex; this.name = name; }

        public int buildIndex { get; }
        public string name { get; }
    }

    public static class SceneManager
    {
        /// <summary>Loads at the end of the frame (objects kept by DontDestroyOnLoad survive).</summary>
        public static void LoadScene(int sceneBuildIndex) => StubEngine.RequestScene(sceneBuildIndex);
        /// <summary>
        /// An unknown scene name throws ArgumentException at once in this stub, while Unity logs an
        /// error and does not throw.
        /// </summary>
        public static void LoadScene(string sceneName) => StubEngine.RequestScene(StubEngine.SceneIndex(sceneName));
        public static Scene GetActiveScene() => StubEngine.activeScene;
    }
}
