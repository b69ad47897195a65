// Part of the stand-in for the Unity engine: application, logging, time, input, screen, assets, audio and attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        private static string dataPath;
        private static string createdPath;

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Settable in this stub; Unity's Application.version is read-only.
        /// </summary>
        public static string version { get; set; } = "1.0";

        // A folder per user by default; created on first use.
        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                {
                    string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    dataPath = Path.Combine(string.IsNullOrEmpty(root) ? Path.GetTempPath() : root, "PokerApp");
                }
                if (createdPath != dataPath)
                {
                    Directory.CreateDirectory(dataPath);
                    createdPath = dataPath;
                }
                return dataPath;
            }
            // Unity's persistentDataPath has no setter; here, assigning a path changes the folder
            // used, and that folder is created on the next read.
            set { dataPath = value; }
        }

        // No browser here: the address is logged.
        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handlers = logMessageReceived;
            if (handlers == null)
            {
                return;
            }
            try
            {
                handlers(condition, stackTrace, type);
            }
            catch (Exception)
            {
                // A failing log handler must not log again.
            }
        }

        internal static void Reset()
        {
            logMessageReceived = null;
            targetFrameRate = -1;
            version = "1.0";
            dataPath = null;
            createdPath = null;
        }
    }

    public static class Debug
    {
        private static readonly object fileLock = new object();

        public static void Log(object message)
        {
            Write(LogType.Log, Text(message), string.Empty);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, Text(message), Environment.StackTrace);
        }

        private static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        // Appends to Player.log in persistentDataPath and raises Application.logMessageReceived.
        internal static void Write(LogType type, string condition, string stackTrace)
        {
            StringBuilder line = new StringBuilder();
            if (type != LogType.Log)
            {
                line.Append('[').Append(type).Append("] ");
            }
            line.Append(condition).Append('\n');
            if ((type == LogType.Error || type == LogType.Exception) && !string.IsNullOrEmpty(stackTrace))
            {
                line.Append(stackTrace.TrimEnd()).Append('\n');
            }
            lock (fileLock)
            {
                try
                {
                    File.AppendAllText(Path.Combine(Application.persistentDataPath, "Player.log"), line.ToString());
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
            Application.RaiseLog(condition, stackTrace, type);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }

        public static float time { get; internal set; }
    }

    public static class Input
    {
        private static HashSet<string> pressed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static HashSet<string> down = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // True during the one frame after ConsoleScreen.Key(name).
        public static bool GetKeyDown(string name)
        {
            return down.Contains(name);
        }

        internal static void Press(string name)
        {
            pressed.Add(name);
        }

        internal static void BeginFrame()
        {
            HashSet<string> next = down;
            down = pressed;
            pressed = next;
            pressed.Clear();
        }

        internal static void EndFrame()
        {
            down.Clear();
        }

        internal static void Reset()
        {
            pressed.Clear();
            down.Clear();
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;

        public static int height { get; private set; } = 1080;

        /// <summary>
        /// The size changes at once and fullscreen is ignored, whereas Unity applies a new
        /// resolution when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }

        internal static void Reset()
        {
            width = 1920;
            height = 1080;
        }
    }

    // Always available without a scene object; it sees the whole screen.
    public sealed class Camera : Behaviour
    {
        private static Camera mainCamera;

        public static Camera main
        {
            // Never null here, whereas Unity gives null when no enabled camera is tagged
            // MainCamera.
            get { return mainCamera ?? (mainCamera = new Camera()); }
        }

        public int pixelWidth
        {
            get { return Screen.width; }
        }

        public int pixelHeight
        {
            get { return Screen.height; }
        }

        public float aspect
        {
            get { return (float)pixelWidth / pixelHeight; }
        }

        internal static void Reset()
        {
            mainCamera = null;
        }
    }

    public static class SystemInfo
    {
        private static string deviceId;

        // A hash of /etc/machine-id, or of the machine name where that file is missing.
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (deviceId == null)
                {
                    string source = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
                    byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(source));
                    deviceId = Convert.ToHexString(hash).ToLowerInvariant();
                }
                return deviceId;
            }
        }
    }

    // No art ships: every path loads a blank placeholder named after the path.
    public static class Resources
    {
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        /// <summary>
        /// Always a Texture2D here; Unity's untyped Load returns whatever asset lies at the path.
        /// </summary>
        public static Object Load(string path)
        {
            return Load<Texture2D>(path);
        }

        /// <summary>
        /// A missing path never gives null here, unlike Unity; only a type that is neither
        /// AudioClip nor assignable from Texture2D gives null.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            string key = typeof(T).Name + ":" + path;
            Object asset;
            if (!loaded.TryGetValue(key, out asset) || !asset)
            {
                if (typeof(T) == typeof(AudioClip))
                {
                    asset = AudioClip.Create(path, 1, 1, 44100, false);
                }
                else if (typeof(T).IsAssignableFrom(typeof(Texture2D)))
                {
                    asset = new Texture2D(1, 1);
                    asset.name = path;
                }
                else
                {
                    return null;
                }
                loaded[key] = asset;
            }
            return (T)asset;
        }

        internal static void Reset()
        {
            loaded.Clear();
        }
    }

    public sealed class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; }

        public int height { get; }
    }

    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }

        public Texture2D texture { get; private set; }

        // The sprite takes the texture's name.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            Sprite sprite = new Sprite();
            sprite.texture = texture;
            sprite.name = texture != null ? texture.name : string.Empty;
            return sprite;
        }
    }

    public sealed class AudioClip : Object
    {
        private AudioClip()
        {
        }

        /// <summary>
        /// Only the name is kept; Unity's clip reports the given sample count, channels and
        /// frequency.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            return clip;
        }
    }

    // No audio device: the source records the names of the clips it played in Played.
    public sealed class AudioSource : Behaviour
    {
        public List<string> Played = new List<string>();

        public AudioClip clip { get; set; }

        public void Play()
        {
            if (clip != null)
            {
                Played.Add(clip.name);
            }
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip != null)
            {
                Played.Add(clip.name);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type[] Types;

        public RequireComponent(Type requiredComponent)
        {
            Types = new[] { requiredComponent };
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2)
        {
            Types = new[] { requiredComponent, requiredComponent2 };
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3)
        {
            Types = new[] { requiredComponent, requiredComponent2, requiredComponent3 };
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}
