// Host API of the engine stand-in; not part of the engine's own API. It plays the engine's part
// for the start (example/) and the tests: it steps frames, builds and loads scenes from the
// builders registered per scene name, presses keys, sets the persistent data path, the screen and
// the device, answers sign-in, and resets everything between tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public static class Host {
    static readonly List<GameObject> _objects = new List<GameObject>();
    static readonly Dictionary<string, Action> _builders = new Dictionary<string, Action>();
    static readonly List<Object> _destroyQueue = new List<Object>();
    static readonly List<KeyValuePair<float, Action>> _timers = new List<KeyValuePair<float, Action>>();
    static readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();
    static readonly List<Routine> _routines = new List<Routine>();
    static int _frame;
    static HashSet<KeyCode> _keysNext = new HashSet<KeyCode>();
    static int _building;
    static string _pendingScene;
    static AsyncOperation _loading;

    /// <summary>Seconds of game time per frame.</summary>
    public static float FrameTime = 1f / 30f;
    /// <summary>How far an asynchronous scene load advances each frame.</summary>
    public static float LoadStep = 0.25f;
    /// <summary>The account the sign-in stand-in answers with; null: no account, sign-in fails.</summary>
    public static string SignedInUser;
    /// <summary>Seconds the sign-in stand-in takes to answer.</summary>
    public static float SignInSeconds = 1f;
    /// <summary>Labels print their text when it changes, so the start shows the screen's words.</summary>
    public static bool EchoLabels;

    public static string Scene { get; private set; }
    public static readonly List<string> LoadedScenes = new List<string>();
    public static bool QuitRequested { get; internal set; }
    /// <summary>The last page the game opened in the device's browser.</summary>
    public static string OpenedURL { get; internal set; }
    internal static HashSet<KeyCode> KeysDown { get; private set; } = new HashSet<KeyCode>();

    public static void RegisterScene(string name, Action builder) {
        _builders[name] = builder;
    }

    /// <summary>Loads a scene at once (the engine's first scene).</summary>
    public static void LoadScene(string name) {
        SwitchScene(name);
    }

    public static void SetPersistentDataPath(string path) {
        Directory.CreateDirectory(path);
        Application.persistentDataPath = path;
        PlayerPrefs.Forget();
    }

    public static void SetScreen(int width, int height) {
        Screen.width = width;
        Screen.height = height;
    }

    public static void SetDevice(string uniqueIdentifier, int memorySize) {
        SystemInfo.deviceUniqueIdentifier = uniqueIdentifier;
        SystemInfo.systemMemorySize = memorySize;
    }

    /// <summary>The player taps the object: OnClick runs on its components, if it is active and not a disabled button.</summary>
    public static void Tap(Component target) {
        if (!target || !target.gameObject.activeInHierarchy) return;
        UIButton button = target.GetComponent<UIButton>();
        if (button != null && !button.isEnabled) return;
        foreach (Component c in target.gameObject._components.ToArray()) Send(c, "OnClick");
    }

    /// <summary>The object and its children become an asset, as a prefab is: in no scene, never destroyed by a load, not updated.</summary>
    public static void MakeAsset(GameObject go) {
        _objects.Remove(go);
        foreach (Transform child in go.transform._children) MakeAsset(child.gameObject);
    }

    /// <summary>The player selects (focuses) or leaves the object: its OnSelect runs.</summary>
    public static void Select(Component target, bool selected) {
        Send(target, "OnSelect", selected);
    }

    /// <summary>The player presses (true) or releases a control: its OnPress runs.</summary>
    public static void Press(GameObject target, bool pressed) {
        foreach (Component c in target._components.ToArray()) Send(c, "OnPress", pressed);
    }

    /// <summary>
    /// The physics engine's part: the two colliders start (or stop) touching, and the objects of
    /// both are told, each of the other, with OnTriggerEnter (or OnTriggerExit).
    /// </summary>
    public static void Trigger(Collider a, Collider b, bool enter) {
        string message = enter ? "OnTriggerEnter" : "OnTriggerExit";
        foreach (Component c in a.gameObject._components.ToArray()) Send(c, message, b);
        foreach (Component c in b.gameObject._components.ToArray()) Send(c, message, a);
    }

    /// <summary>The phone's tilt, as the accelerometer reads it.</summary>
    public static void SetAcceleration(Vector3 acceleration) {
        Input.acceleration = acceleration;
    }

    /// <summary>The key is down during the next frame.</summary>
    public static void PressKey(KeyCode key) {
        _keysNext.Add(key);
    }

    public static void Step(int frames = 1) {
        for (int i = 0; i < frames; i++) Frame();
    }

    public static void Run(float seconds) {
        Step((int)Math.Ceiling(seconds / FrameTime));
    }

    /// <summary>Calls back on the frame loop once the game clock has advanced by the given seconds.</summary>
    internal static void After(float seconds, Action action) {
        _timers.Add(new KeyValuePair<float, Action>(Time.time + seconds, action));
    }

    /// <summary>Starts over: no objects, scenes, timers or keys; the clock, screen and device back to their defaults.</summary>
    public static void Reset() {
        DestroyScene();
        _objects.Clear();
        _builders.Clear();
        _destroyQueue.Clear();
        _timers.Clear();
        _routines.Clear();
        _keysNext.Clear();
        KeysDown.Clear();
        _pendingScene = null;
        _loading = null;
        _building = 0;
        Scene = null;
        LoadedScenes.Clear();
        QuitRequested = false;
        OpenedURL = null;
        SignedInUser = null;
        SignInSeconds = 1f;
        EchoLabels = false;
        Time.time = 0;
        Input.acceleration = Vector3.zero;
        Time.deltaTime = 0;
        Screen.Reset();
        QualitySettings.Level = 1;
        SystemInfo.Reset();
        PlayerPrefs.Forget();
        UnityEngine.Random.InitState(0);
        Social.localUser = null;
        AndroidJavaObject.Calls.Clear();
        UnityEngine.Purchasing.UnityPurchasing.Reset();
        IronSource.Agent = new IronSource();
        IronSourceEvents.Reset();
    }

    static void Frame() {
        _frame++;
        Time.deltaTime = FrameTime;
        Time.time += FrameTime;
        KeysDown = _keysNext;
        _keysNext = new HashSet<KeyCode>();

        List<MonoBehaviour> live = Behaviours();
        foreach (MonoBehaviour mb in live) {
            if (!mb._started && Runs(mb)) {
                mb._started = true;
                Send(mb, "Start");
            }
        }
        foreach (MonoBehaviour mb in live) if (mb._started && Runs(mb)) Send(mb, "FixedUpdate");
        foreach (MonoBehaviour mb in live) if (mb._started && Runs(mb)) Send(mb, "Update");
        RunTimers();
        RunRoutines(false);
        foreach (MonoBehaviour mb in live) if (mb._started && Runs(mb)) Send(mb, "LateUpdate");
        EndOfFrame();
    }

    static void EndOfFrame() {
        RunRoutines(true);
        foreach (Object o in _destroyQueue.ToArray()) DestroyNow(o);
        _destroyQueue.Clear();

        if (_loading != null) {
            _loading.progress = Math.Min(1f, _loading.progress + LoadStep);
            if (_loading.progress >= 1f) {
                AsyncOperation done = _loading;
                _loading = null;
                SwitchScene(done._scene);
            }
        }
        if (_pendingScene != null) {
            string name = _pendingScene;
            _pendingScene = null;
            SwitchScene(name);
        }
    }

    static void RunTimers() {
        foreach (KeyValuePair<float, Action> t in _timers.ToArray()) {
            if (t.Key <= Time.time + 0.0001f) {
                _timers.Remove(t);
                t.Value();
            }
        }
    }

    class Routine {
        public MonoBehaviour Owner;
        public IEnumerator Body;
        public int Frame;
        public float Until;
        public bool EndOfFrame;
    }

    internal static void StartRoutine(MonoBehaviour owner, IEnumerator body) {
        Routine r = new Routine { Owner = owner, Body = body };
        if (Advance(r)) _routines.Add(r);
    }

    static bool Advance(Routine r) {
        if (!r.Body.MoveNext()) return false;
        object wait = r.Body.Current;
        r.Frame = _frame;
        r.EndOfFrame = wait is WaitForEndOfFrame;
        r.Until = wait is WaitForSeconds ws ? Time.time + ws._seconds : 0f;
        return true;
    }

    static void RunRoutines(bool endOfFrame) {
        foreach (Routine r in _routines.ToArray()) {
            if (!r.Owner || !r.Owner.gameObject.activeInHierarchy) {
                _routines.Remove(r);
                continue;
            }
            if (r.EndOfFrame != endOfFrame) continue;
            if (!endOfFrame && (r.Frame == _frame || r.Until > Time.time + 0.0001f)) continue;
            if (!Advance(r)) _routines.Remove(r);
        }
    }

    static bool Runs(MonoBehaviour mb) {
        return mb && mb.enabled && mb.gameObject.activeInHierarchy;
    }

    static List<MonoBehaviour> Behaviours() {
        List<MonoBehaviour> list = new List<MonoBehaviour>();
        foreach (GameObject go in _objects) {
            if (!go.activeInHierarchy) continue;
            foreach (Component c in go._components) {
                if (c is MonoBehaviour mb) list.Add(mb);
            }
        }
        return list;
    }

    internal static void LoadSceneAtEndOfFrame(string name) {
        _pendingScene = name;
    }

    internal static AsyncOperation LoadSceneInFrames(string name) {
        _loading = new AsyncOperation();
        _loading._scene = name;
        return _loading;
    }

    /// <summary>Every object of the loaded scene goes, each tree from its root.</summary>
    static void DestroyScene() {
        foreach (GameObject go in _objects.ToArray()) {
            if ((object)go.transform.parent == null) DestroyNow(go);
        }
    }

    static void SwitchScene(string name) {
        DestroyScene();
        Scene = name;
        int first = _objects.Count;
        Action builder;
        if (name != null && _builders.TryGetValue(name, out builder)) {
            // The scene's objects are all in place, their fields set, before any of them wakes.
            _building++;
            try { builder(); }
            finally { _building--; }
        }
        foreach (GameObject go in _objects.GetRange(first, _objects.Count - first)) {
            if (!go || !go.activeInHierarchy) continue;
            foreach (Component c in go._components.ToArray()) Wake(c);
        }
        LoadedScenes.Add(name);
        Debug.Log("[Host] scene loaded: " + name);
    }

    internal static GameObject Find(Predicate<GameObject> match) {
        return _objects.Find(match);
    }

    internal static List<GameObject> FindAll(Predicate<GameObject> match) {
        return _objects.FindAll(match);
    }

    /// <summary>
    /// Copies a whole object tree under the parent: each component field by field, with its own
    /// arrays and collections, references into the copied tree pointed at the copies. The copies
    /// wake once all are in place.
    /// </summary>
    internal static GameObject Clone(GameObject source, Transform parent) {
        Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        GameObject copy;
        _building++;
        try {
            copy = CopyTree(source, parent, map);
            foreach (KeyValuePair<Object, Object> pair in map) {
                if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
            }
        }
        finally {
            _building--;
        }
        foreach (Object o in map.Values) {
            if (o is Component c && c.gameObject.activeInHierarchy) Wake(c);
        }
        return copy;
    }

    static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map) {
        GameObject go = new GameObject(source.name);
        go.layer = source.layer;
        go.tag = source.tag;
        go._activeSelf = source.activeSelf;
        go.transform.SetParent(parent, false);
        map[source] = go;
        map[source.transform] = go.transform;
        foreach (Component c in source._components) {
            if (c is Transform) continue;
            Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
            copy._gameObject = go;
            go._components.Add(copy);
            map[c] = copy;
        }
        foreach (Transform child in source.transform._children) CopyTree(child.gameObject, go.transform, map);
        return go;
    }

    static void CopyFields(Component from, Component to, Dictionary<Object, Object> map) {
        if (from is Transform t) {
            to.transform.localPosition = t.localPosition;
            to.transform.localRotation = t.localRotation;
            to.transform.localScale = t.localScale;
            return;
        }
        for (Type type = from.GetType(); type != typeof(Component); type = type.BaseType) {
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                if (type == typeof(MonoBehaviour)) continue;  // script life: the copy starts its own
                f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
        }
    }

    static object CopyValue(object value, Dictionary<Object, Object> map) {
        Object mapped;
        if (value is Object o) return map.TryGetValue(o, out mapped) ? mapped : o;
        if (value is Delegate d) {
            if (d.Target is Object target && map.TryGetValue(target, out mapped)) return Delegate.CreateDelegate(d.GetType(), mapped, d.Method);
            return d;
        }
        if (value is EventDelegate e) return new EventDelegate((EventDelegate.Callback)CopyValue(e._callback, map));
        if (value is Array a && !a.GetType().GetElementType().IsPrimitive) {
            Array copy = (Array)a.Clone();
            for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
            return copy;
        }
        if (value is IList list && value.GetType().IsGenericType) {
            IList copy = (IList)Activator.CreateInstance(value.GetType());
            foreach (object item in list) copy.Add(CopyValue(item, map));
            return copy;
        }
        if (value is IDictionary dict && value.GetType().IsGenericType) {
            IDictionary copy = (IDictionary)Activator.CreateInstance(value.GetType());
            foreach (DictionaryEntry entry in dict) copy.Add(CopyValue(entry.Key, map), CopyValue(entry.Value, map));
            return copy;
        }
        if (value != null && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(HashSet<>)) {
            object copy = Activator.CreateInstance(value.GetType());
            MethodInfo add = value.GetType().GetMethod("Add");
            foreach (object item in (IEnumerable)value) add.Invoke(copy, new[] { CopyValue(item, map) });
            return copy;
        }
        return value;
    }

    internal static void Register(GameObject go) {
        _objects.Add(go);
    }

    internal static void Wake(Component c) {
        if (_building > 0 || !(c is MonoBehaviour mb) || mb._awoken || !mb) return;
        mb._awoken = true;
        Send(mb, "Awake");
        if (mb && mb.enabled && mb.gameObject.activeInHierarchy) Send(mb, "OnEnable");
    }

    internal static void ActivationChanged(GameObject go, bool active) {
        foreach (Component c in go._components.ToArray()) {
            if (active) {
                if (c is MonoBehaviour mb && mb._awoken) {
                    if (mb.enabled) Send(mb, "OnEnable");
                }
                else Wake(c);
            }
            else if (c is MonoBehaviour mb && mb._awoken && mb.enabled) Send(mb, "OnDisable");
        }
        foreach (Transform child in go.transform._children.ToArray()) {
            if (child.gameObject.activeSelf) ActivationChanged(child.gameObject, active);
        }
    }

    internal static void DestroyAtEndOfFrame(Object obj) {
        if (obj && !_destroyQueue.Contains(obj)) _destroyQueue.Add(obj);
    }

    internal static void DestroyNow(Object obj) {
        if (!obj) return;
        if (obj is GameObject go) {
            foreach (Transform child in go.transform._children.ToArray()) DestroyNow(child.gameObject);
            foreach (Component c in go._components.ToArray()) {
                if (!(c is Transform)) DestroyNow(c);
            }
            go.transform.SetParent(null, false);
            go.transform._destroyed = true;
            go._destroyed = true;
            _objects.Remove(go);
        }
        else if (obj is Component c) {
            if (c is Transform) return;
            if (c is MonoBehaviour mb && mb._awoken) {
                if (mb.enabled && mb.gameObject.activeInHierarchy) Send(mb, "OnDisable");
                Send(mb, "OnDestroy");
            }
            c._destroyed = true;
            c.gameObject._components.Remove(c);
        }
        else obj._destroyed = true;
    }

    /// <summary>Calls a script message by name, public or not, as the engine does.</summary>
    internal static void Send(Component target, string message, params object[] args) {
        Type type = target.GetType();
        string key = type.FullName + "." + message + "/" + args.Length;
        MethodInfo method;
        if (!_methods.TryGetValue(key, out method)) {
            for (Type t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (m.Name == message && m.GetParameters().Length == args.Length) {
                        method = m;
                        break;
                    }
                }
            }
            _methods[key] = method;
        }
        if (method == null) return;
        try {
            method.Invoke(target, args);
        }
        catch (TargetInvocationException e) {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
    }
}
