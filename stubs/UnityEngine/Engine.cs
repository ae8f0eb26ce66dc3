// Stand-in for the Unity engine's player loop. Unity itself is not here: the host (the example
// or a test) builds the scene, calls Engine.Load() once, then Engine.Frame() for each frame of
// 1/60 s. Also holds Time, Input, Screen, Application, Debug, PlayerPrefs and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    /// <summary>Implemented by built-in components that advance with time (animators, audio).</summary>
    internal interface ITicking
    {
        void Tick(float deltaTime, float unscaledDeltaTime);
    }

    public static class Engine
    {
        /// <summary>
        /// Every frame advances by exactly this much, whatever Application.targetFrameRate holds;
        /// Unity measures real elapsed time, so its deltaTime varies from frame to frame.
        /// </summary>
        public const float FrameTime = 1f / 60f;

        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<Component> s_ticking = new List<Component>();
        internal static readonly List<BoxCollider2D> s_colliders = new List<BoxCollider2D>();
        static readonly List<Routine> s_routines = new List<Routine>();
        static readonly List<Object> s_toDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>While true (until Load), new objects and components are not woken.</summary>
        public static bool Loading { get; private set; } = true;

        public static IEnumerable<GameObject> Objects => s_objects.ToArray();

        /// <summary>Wakes the scene the host built: Awake and OnEnable on every active object.</summary>
        public static void Load()
        {
            Loading = false;
            foreach (var go in s_objects.ToArray())
            {
                if (go.transform.parent == null) Activate(go);
            }
        }

        /// <summary>Runs one frame of 1/60 s: Start, Update, coroutines, animation and audio,
        /// LateUpdate, end-of-frame coroutines and destruction.</summary>
        public static void Frame()
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = FrameTime;
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.time += Time.deltaTime;

            foreach (var mb in s_behaviours.ToArray())
            {
                if (!mb.m_started && mb.isActiveAndEnabled) { mb.m_started = true; Call(mb, "Start"); }
            }
            foreach (var mb in s_behaviours.ToArray())
            {
                if (mb.m_started && mb.isActiveAndEnabled) Call(mb, "Update");
            }
            RunRoutines(false);
            foreach (var c in s_ticking.ToArray())
            {
                if (!c.m_destroyed && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled))
                    ((ITicking)c).Tick(Time.deltaTime, Time.unscaledDeltaTime);
            }
            foreach (var mb in s_behaviours.ToArray())
            {
                if (mb.m_started && mb.isActiveAndEnabled) Call(mb, "LateUpdate");
            }
            RunRoutines(true);
            DestroyQueued();
        }

        /// <summary>Sends OnApplicationQuit to every behaviour and saves PlayerPrefs.</summary>
        public static void Quit()
        {
            foreach (var mb in s_behaviours.ToArray()) Call(mb, "OnApplicationQuit");
            PlayerPrefs.Save();
        }

        /// <summary>Clears the whole scene, time, input and pending work for a fresh one.</summary>
        public static void Reset()
        {
            foreach (var go in s_objects)
            {
                go.m_destroyed = true;
                foreach (var c in go.m_components) c.m_destroyed = true;
            }
            s_objects.Clear();
            s_behaviours.Clear();
            s_ticking.Clear();
            s_colliders.Clear();
            s_routines.Clear();
            s_toDestroy.Clear();
            Loading = true;
            Time.timeScale = 1;
            Time.time = Time.deltaTime = 0;
            Time.frameCount = 0;
            Input.mousePosition = Vector3.zero;
            Input.SetMouseButton(0, false);
            AudioListener.pause = false;
            PlayerPrefs.Unload();
        }

        internal static void Register(GameObject go) => s_objects.Add(go);

        internal static void OnComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb) s_behaviours.Add(mb);
            if (c is ITicking) s_ticking.Add(c);
            if (c is BoxCollider2D box) s_colliders.Add(box);
            if (c is Behaviour b && !Loading && c.gameObject.activeInHierarchy) Wake(b);
        }

        static void Wake(Behaviour b)
        {
            if (!b.m_awake) { b.m_awake = true; b.EngineAwake(); }
            if (b.enabled && !b.m_destroyed && b.gameObject.activeInHierarchy) b.SendEnabled(true);
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.m_activeSelf == value) return;
            bool wasActive = go.activeInHierarchy;
            go.m_activeSelf = value;
            if (Loading || wasActive == go.activeInHierarchy) return;
            if (value) Activate(go); else Deactivate(go);
        }

        static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.m_components.ToArray())
            {
                if (c is Behaviour b && !b.m_destroyed && go.activeInHierarchy) Wake(b);
            }
            foreach (Transform child in go.transform) Activate(child.gameObject);
        }

        static void Deactivate(GameObject go)
        {
            foreach (var c in go.m_components.ToArray())
            {
                if (c is Behaviour b) b.SendEnabled(false);
                if (c is MonoBehaviour mb) StopCoroutines(mb);
            }
            foreach (Transform child in go.transform)
            {
                if (child.gameObject.m_activeSelf) Deactivate(child.gameObject);
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (obj && !s_toDestroy.Contains(obj)) s_toDestroy.Add(obj);
        }

        static void DestroyQueued()
        {
            var queued = s_toDestroy.ToArray();
            s_toDestroy.Clear();
            foreach (var obj in queued)
            {
                if (!obj) continue;
                if (obj is GameObject go)
                {
                    if (go.activeInHierarchy) Deactivate(go);
                    go.transform.parent = null;
                    DestroyTree(go);
                }
                else if (obj is Component c)
                {
                    if (c is Behaviour b) b.SendEnabled(false);
                    c.gameObject.m_components.Remove(c);
                    Forget(c);
                }
                else
                {
                    obj.m_destroyed = true;
                }
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform) DestroyTree(child.gameObject);
            foreach (var c in go.m_components) Forget(c);
            go.m_destroyed = true;
            s_objects.Remove(go);
        }

        static void Forget(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.m_awake) Call(mb, "OnDestroy");
                StopCoroutines(mb);
                s_behaviours.Remove(mb);
            }
            s_ticking.Remove(c);
            if (c is BoxCollider2D box) s_colliders.Remove(box);
            c.m_destroyed = true;
        }

        // ---- Instantiate ----

        internal static GameObject Clone(GameObject source, Transform parent, bool place, Vector3 position, Quaternion rotation, Dictionary<Object, Object> map)
        {
            bool loading = Loading;
            Loading = true;
            GameObject copy = CloneTree(source, map);
            foreach (var pair in map)
            {
                if (pair.Key is MonoBehaviour original) CopySerializedFields(original, (MonoBehaviour)pair.Value, map);
            }
            Loading = loading;
            if (parent != null) copy.transform.SetParent(parent, false);
            if (place)
            {
                copy.transform.position = position;
                copy.transform.localRotation = rotation;
            }
            if (!Loading) Activate(copy);
            return copy;
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var transform = (Transform)source.transform.CloneComponent();
            var copy = new GameObject(source.name + "(Clone)", transform) { layer = source.layer, tag = source.tag };
            copy.m_activeSelf = source.m_activeSelf;
            map[source] = copy;
            map[source.transform] = transform;
            foreach (var c in source.m_components)
            {
                if (c is Transform) continue;
                Component clone = c is MonoBehaviour ? (Component)Activator.CreateInstance(c.GetType(), true) : c.CloneComponent();
                if (clone is Behaviour b) { b.m_awake = b.m_enabledCalled = false; b.enabled = ((Behaviour)c).enabled; }
                if (clone is MonoBehaviour mb) mb.m_started = false;
                clone.m_destroyed = false;
                copy.Attach(clone);
                map[c] = clone;
            }
            foreach (Transform child in source.transform)
            {
                CloneTree(child.gameObject, map).transform.SetParent(transform, false);
            }
            return copy;
        }

        /// <summary>Copies the fields Unity serializes (public or [SerializeField]); references
        /// into the original's hierarchy point to the copy's counterparts, others are shared.</summary>
        static void CopySerializedFields(MonoBehaviour from, MonoBehaviour to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Values are copied as they stand, so a List, a serializable class instance or
                    // any other reference field ends up as the same object in both copies (only
                    // arrays of Objects are rebuilt), and public readonly fields are copied too;
                    // Unity's Instantiate instead gives the clone its own deserialized copy of
                    // such data and does not serialize readonly fields.
                    if (f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o && map.TryGetValue(o, out var mapped)) return mapped;
            if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            return value;
        }

        // ---- Messages ----

        /// <summary>The method a message of that name reaches on a behaviour of that type (at most
        /// one parameter), or null.</summary>
        public static MethodInfo FindMethod(Type type, string name)
        {
            var key = (type, name);
            if (s_methods.TryGetValue(key, out var found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod) { found = m; break; }
                }
                if (found != null) break;
            }
            s_methods[key] = found;
            return found;
        }

        internal static void Call(MonoBehaviour mb, string name)
        {
            MethodInfo method = FindMethod(mb.GetType(), name);
            if (method == null || method.GetParameters().Length != 0 || mb.m_destroyed) return;
            if (Invoke(method, mb, null) is IEnumerator routine) mb.StartCoroutine(routine);
        }

        /// <summary>Invokes a script's method and hands on the script's own exception, unwrapped.</summary>
        internal static object Invoke(MethodInfo method, MonoBehaviour mb, object[] args)
        {
            try
            {
                return method.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        // ---- Coroutines ----

        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public object wait;
            public float until;
            public int startFrame;
            public Coroutine handle;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return new Coroutine { done = true };
            }
            var r = new Routine { owner = owner, body = body, handle = new Coroutine(), startFrame = Time.frameCount };
            s_routines.Add(r);
            Step(r);
            return r.handle;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var r in s_routines.FindAll(r => r.owner == (object)owner)) { r.handle.done = true; s_routines.Remove(r); }
        }

        static void Step(Routine r)
        {
            if (!r.body.MoveNext())
            {
                r.handle.done = true;
                s_routines.Remove(r);
                return;
            }
            r.wait = r.body.Current;
            if (r.wait is WaitForSeconds w) r.until = Time.time + w.seconds;
        }

        static void RunRoutines(bool endOfFrame)
        {
            foreach (var r in s_routines.ToArray())
            {
                if (r.handle.done || !s_routines.Contains(r)) continue;
                bool ready;
                // Any yielded value other than the three instructions handled here, an IEnumerator
                // included, only makes the routine resume on a later frame; Unity instead runs a
                // yielded IEnumerator as a nested coroutine and waits for it to finish.
                if (r.wait is WaitForEndOfFrame) ready = endOfFrame;
                else if (endOfFrame || r.startFrame == Time.frameCount) ready = false;
                else if (r.wait is WaitForSeconds) ready = Time.time >= r.until;
                else if (r.wait is Coroutine c) ready = c.done;
                else ready = true;
                if (ready) { r.startFrame = -1; Step(r); }
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1;
    }

    /// <summary>The pointer, set by the host (the stand-in's only input device).</summary>
    public static class Input
    {
        static readonly bool[] s_buttons = new bool[3];
        public static Vector3 mousePosition { get; set; }
        public static bool GetMouseButton(int button) => s_buttons[button];
        public static void SetMouseButton(int button, bool down) => s_buttons[button] = down;
    }

    /// <summary>A fixed portrait phone screen.</summary>
    public static class Screen
    {
        /// <summary>
        /// Always 1080 by 1920, unlike Unity, where these report the current window or display size
        /// in pixels.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
    }

    public enum RuntimePlatform { OSXPlayer, WindowsPlayer, IPhonePlayer, Android, LinuxPlayer, LinuxEditor }

    public enum SystemLanguage { English, French, German, Italian, Japanese, Portuguese, Russian, Spanish, Unknown }

    public static class Application
    {
        static string s_dataPath = Path.Combine(Directory.GetCurrentDirectory(), "save");

        /// <summary>The opened addresses, in order (the stand-in has no browser).</summary>
        public static readonly List<string> OpenedURLs = new List<string>();

        /// <summary>
        /// Always LinuxPlayer and never the editor, whatever machine runs it; Unity reports the
        /// platform actually running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        /// <summary>
        /// Only stored: Frame always steps 1/60 s, while Unity paces its frames to this value.
        /// </summary>
        public static int targetFrameRate { get; set; }

        /// <summary>Where saves and screenshots go; the host may point it elsewhere.</summary>
        public static string persistentDataPath
        {
            // Defaults to a save folder under the current directory and can be reassigned; Unity's
            // path is fixed per platform and product and is read-only.
            get { Directory.CreateDirectory(s_dataPath); return s_dataPath; }
            set { s_dataPath = value; PlayerPrefs.Unload(); }
        }

        public static void OpenURL(string url)
        {
            // The address is only recorded and printed; Unity hands it to the system's browser or
            // URL handler.
            OpenedURLs.Add(url);
            Console.WriteLine("OpenURL: " + url);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    /// <summary>Kept in PlayerPrefs.txt in the data folder: loaded at first use, written on every
    /// change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_values;

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_values != null) return s_values;
                s_values = new Dictionary<string, object>();
                string path = FilePath;
                if (!File.Exists(path)) return s_values;
                foreach (var line in File.ReadAllLines(path))
                {
                    var parts = line.Split(new[] { '\t' }, 3);
                    if (parts.Length < 3) continue;
                    string key = Unescape(parts[1]), text = Unescape(parts[2]);
                    s_values[key] = parts[0] == "i" ? (object)int.Parse(text, CultureInfo.InvariantCulture) : text;
                }
                return s_values;
            }
        }

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        internal static void Unload() => s_values = null;

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        /// <summary>
        /// Every Set and DeleteAll rewrites the whole file at once, whereas Unity keeps changes in
        /// memory until Save is called or the application quits.
        /// </summary>
        public static void SetInt(string key, int value) { Values[key] = value; Save(); }
        public static void SetString(string key, string value) { Values[key] = value; Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }

        public static void Save()
        {
            if (s_values == null) return;
            var text = new StringBuilder();
            foreach (var pair in s_values)
            {
                string type = pair.Value is int ? "i" : "s";
                text.Append(type).Append('\t').Append(Escape(pair.Key)).Append('\t')
                    .Append(Escape(Convert.ToString(pair.Value, CultureInfo.InvariantCulture))).Append('\n');
            }
            File.WriteAllText(FilePath, text.ToString());
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");

        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n);
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }
    }
}
