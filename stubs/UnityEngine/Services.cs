// Stand-in for the Unity engine: Time, Debug (to standard output), PlayerPrefs (in a file under the
// scene's data folder), Application, Screen, Input (read from standard input, a command a line),
// cameras, renderers, audio (state only), Resources, Caching and GUI.Label (printed).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using StandIn;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1;
        public static int frameCount { get; internal set; }
        /// <summary>Wall clock in a run; in stepped frames it advances with the frames.</summary>
        public static float realtimeSinceStartup => Engine.RealTime;
        internal static void Reset() { deltaTime = unscaledDeltaTime = time = fixedTime = 0; frameCount = 0; timeScale = 1; }
    }

    public static class Debug
    {
        static readonly object gate = new object();
        static void Write(string prefix, object message) { lock (gate) Console.WriteLine(prefix + message); }
        public static void Log(object message) { Write("", message); }
        public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args)); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarningFormat(string format, params object[] args) { Write("Warning: ", string.Format(format, args)); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogErrorFormat(string format, params object[] args) { Write("Error: ", string.Format(format, args)); }
        public static void LogException(Exception e) { Write("Exception: ", e); }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string File => Path.Combine(Application.dataPath, "PlayerPrefs.txt");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (System.IO.File.Exists(File))
                    foreach (var line in System.IO.File.ReadAllLines(File))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
                    }
                return values;
            }
        }

        /// <summary>
        /// Every change is written to the file at once. Unity keeps changes in memory until Save is
        /// called or the application quits.
        /// </summary>
        static void Set(string key, string value) { Values[key] = value; Save(); }
        public static void SetString(string key, string value) { Set(key, "s" + value); }
        public static void SetInt(string key, int value) { Set(key, "i" + value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, "f" + value.ToString(CultureInfo.InvariantCulture)); }
        static string Get(string key, char type) => Values.TryGetValue(key, out var v) && v.Length > 0 && v[0] == type ? v.Substring(1) : null;
        public static string GetString(string key, string defaultValue = "") => Get(key, 's') ?? defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => Get(key, 'i') is string v ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => Get(key, 'f') is string v ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void Save()
        {
            Directory.CreateDirectory(Application.dataPath);
            System.IO.File.WriteAllLines(File, Values.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
        }
        internal static void Reset() { values = null; }
    }

    public enum RuntimePlatform { WindowsPlayer, OSXPlayer, LinuxPlayer, WindowsEditor, OSXEditor, LinuxEditor, Android, IPhonePlayer, WebGLPlayer }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static bool isEditor => false;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        /// <summary>data/SCENE under the working directory; it exists, as a player's data folder does.</summary>
        public static string dataPath => Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), "data", Engine.Scene)).FullName;
        /// <summary>
        /// This is the same folder as dataPath. In Unity the two are different folders.
        /// </summary>
        public static string persistentDataPath => dataPath;
        public static string version => "1.0";
        public static void Quit() { Engine.quitRequested = true; }
        /// <summary>
        /// This only logs the URL. Unity opens it.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed. Unity reports the actual screen or window size.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
        public static float dpi => 96;
    }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Mouse0 = 323 }

    /// <summary>
    /// Input from standard input, a command a line: mouse X Y, press, release, key KEYCODE,
    /// axis NAME VALUE, click OBJECTNAME, type OBJECTNAME TEXT, focus true|false, pause true|false, quit.
    /// </summary>
    public static class Input
    {
        static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();
        static bool mouseHeld, mouseDown, mouseUp;
        static Thread reader;

        public static Vector3 mousePosition { get; private set; }
        public static bool GetMouseButton(int button) => button == 0 && mouseHeld;
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && mouseUp;
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);
        /// <summary>
        /// This reads the same set as GetKeyDown, so a key reads as held only in the frame its key
        /// command arrives. In Unity, GetKey stays true for as long as the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) => keysDown.Contains(key);
        /// <summary>
        /// An unknown axis gives 0 here, while Unity throws an ArgumentException for an axis that
        /// is not set up. There is no smoothing either, so GetAxis and GetAxisRaw return the same
        /// value.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0;
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);
        public static int touchCount => 0;

        internal static void Enqueue(string line) { lines.Enqueue(line); }

        internal static void ReadStandardInput()
        {
            if (reader != null) return;
            reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) lines.Enqueue(line);
            }) { IsBackground = true };
            reader.Start();
        }

        internal static void BeginFrame()
        {
            while (lines.TryDequeue(out var line)) Apply(line.Trim());
        }

        internal static void EndFrame() { mouseDown = mouseUp = false; keysDown.Clear(); keysUp.Clear(); }

        internal static void Reset()
        {
            while (lines.TryDequeue(out _)) { }
            axes.Clear(); EndFrame(); mouseHeld = false; mousePosition = Vector3.zero;
        }

        static void Apply(string line)
        {
            string[] p = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 0) return;
            switch (p[0])
            {
                case "mouse": mousePosition = new Vector3(F(p[1]), F(p[2]), 0); break;
                case "press": mouseHeld = true; mouseDown = true; break;
                case "release": mouseHeld = false; mouseUp = true; break;
                case "key":
                    if (Enum.TryParse(p[1], out KeyCode key)) { keysDown.Add(key); keysUp.Add(key); }
                    break;
                case "axis": axes[p[1]] = F(p[2]); break;
                case "click":
                    var button = Engine.FindAll<UI.Button>().FirstOrDefault(b => b.name == p[1] && b.isActiveAndEnabled);
                    if (button != null) button.onClick.Invoke();
                    else Debug.LogWarning("No active button named " + p[1]);
                    break;
                case "type":
                    var field = Engine.FindAll<UI.InputField>().FirstOrDefault(b => b.name == p[1]);
                    if (field != null) field.text = p.Length > 2 ? p[2] : "";
                    else Debug.LogWarning("No input field named " + p[1]);
                    break;
                case "focus": Engine.Broadcast("OnApplicationFocus", p[1] == "true"); break;
                case "pause": Engine.Broadcast("OnApplicationPause", p[1] == "true"); break;
                case "quit": Application.Quit(); break;
                default: Debug.LogWarning("Unknown input command: " + line); break;
            }
        }

        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public string sortingLayerName = "Default";
        public int sortingOrder;
        /// <summary>
        /// This is true whenever the renderer is enabled and active. Unity's isVisible is true only
        /// when some camera renders the object.
        /// </summary>
        public bool isVisible => m_Enabled && !destroyed && gameObject.activeInHierarchy;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Material material = new Material();
        public Color color = Color.white;
        public bool flipX, flipY;
    }

    public class Sprite : Object
    {
        public Rect rect;
    }

    public class Texture : Object { public int width, height; }
    public class Texture2D : Texture { }
    public class Material : Object { public Vector2 mainTextureOffset; }

    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5;
        public Color backgroundColor = Color.black;
        public Rect pixelRect = new Rect(0, 0, Screen.width, Screen.height);
        public Rect rect = new Rect(0, 0, 1, 1);
        public float depth;
        public static Camera main => Engine.FindAll<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera") && c.isActiveAndEnabled);

        /// <summary>Orthographic: the screen's height spans twice orthographicSize around the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            // The mapping is always orthographic and ignores both the camera's rotation and the
            // orthographic flag. Unity uses the camera's full projection.
            float unit = orthographicSize * 2 / Screen.height;
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * unit, c.y + (p.y - Screen.height / 2f) * unit, p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            float unit = orthographicSize * 2 / Screen.height;
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x) / unit + Screen.width / 2f, (p.y - c.y) / unit + Screen.height / 2f, p.z);
        }
    }

    public class AudioClip : Object { public float length = 1; }
    public class AudioListener : Behaviour { public static float volume { get; set; } = 1; }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public float pitch = 1;
        public bool loop, mute, playOnAwake;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying never turns false by itself when the clip ends. In Unity a non-looping clip
        /// stops playing when it reaches its end.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
        public void PlayOneShot(AudioClip c, float volumeScale = 1) { }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
    }

    public static class Resources
    {
        public static Object Load(string path) => Engine.Prefab(path);
        public static T Load<T>(string path) where T : Object => Engine.Prefab(path) as T;
    }

    public static class Caching
    {
        public static bool ready => true;
    }

    /// <summary>No renderer: a label prints [ObjectName] text when its text changes.</summary>
    public static class GUI
    {
        static readonly Dictionary<string, string> shown = new Dictionary<string, string>();
        public static void Label(Rect position, string text)
        {
            string owner = Engine.current != null ? Engine.current.name : "GUI";
            shown.TryGetValue(owner, out var before);
            if (before != text) UI.Text.Print(owner, before, text);
            shown[owner] = text;
        }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal = false, bool alwaysShowVertical = false) => scrollPosition;
        public static void EndScrollView() { }
    }
}
