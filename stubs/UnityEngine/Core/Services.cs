// Stand-in for Unity's small services: Debug, Application, PlayerPrefs, JsonUtility, Screen, Cursor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message, Object context = null) => Console.WriteLine(message);
        public static void LogWarning(object message, Object context = null) => Console.WriteLine($"[warning] {message}");
        public static void LogError(object message, Object context = null) => Console.WriteLine($"[error] {message}");
        public static void LogException(Exception exception, Object context = null) => Console.WriteLine($"[exception] {exception}");
        /// <summary>
        /// An empty body, so nothing is drawn; Unity draws the line in the Scene view for the given
        /// duration.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f) { }
    }

    public static class Application
    {
        /// <summary>
        /// Comes from an environment variable, or else from a fixed folder under the user profile.
        /// Unity instead picks a folder for each platform from the company and product names.
        /// </summary>
        public static string persistentDataPath =>
            Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") is { Length: > 0 } path
                ? path
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "lunar-rover");

        /// <summary>
        /// Always true here, whereas Unity gives false while the editor is not in play mode.
        /// </summary>
        public static bool isPlaying => true;
        /// <summary>
        /// Only sets a flag on Engine and returns, whereas Unity's player shuts down.
        /// </summary>
        public static void Quit() => Engine.QuitRequested = true;
        public static bool CanStreamedLevelBeLoaded(string levelName) => Engine.Builders.ContainsKey(levelName);
    }

    /// <summary>Kept as JSON in a file under Application.persistentDataPath, so it survives a restart.</summary>
    public static class PlayerPrefs
    {
        private static string _loadedFrom;
        private static Dictionary<string, object> _values = new();

        // A fresh start reads the file again: what was never saved is gone.
        static PlayerPrefs() => Engine.Resetting += () => _loadedFrom = null;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, object> Values
        {
            get
            {
                if (_loadedFrom == FilePath) return _values;
                _loadedFrom = FilePath;
                _values = File.Exists(FilePath)
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new()
                    : new();
                return _values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value;
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is long or int ? Convert.ToInt32(v) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && v is double or float ? Convert.ToSingle(v) : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
        }
    }

    /// <summary>Fields only: public ones and [SerializeField] ones, as Unity's serializer sees them.</summary>
    public static class JsonUtility
    {
        private sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type) =>
                Cloner.SerializedFields(type).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }

        private static readonly JsonSerializerSettings Settings = new()
        {
            ContractResolver = new FieldResolver(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Culture = System.Globalization.CultureInfo.InvariantCulture
        };

        public static string ToJson(object obj, bool prettyPrint = false) =>
            JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);

        public static T FromJson<T>(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json, Settings);
            }
            catch (JsonException exception)
            {
                throw new ArgumentException("JSON parse error: " + exception.Message, exception);
            }
        }
    }

    public struct Resolution
    {
        public int width, height;
        public override string ToString() => $"{width} x {height}";
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    /// <summary>
    /// A screen with a fixed list of modes; SetResolution changes it. Like a player, it keeps its last size
    /// and mode (in a file beside PlayerPrefs) and starts with them; 1920×1080 full screen the first time.
    /// </summary>
    public static class Screen
    {
        private static readonly (int w, int h)[] Modes = { (1280, 720), (1600, 900), (1920, 1080), (2560, 1440) };

        private static string FilePath => Path.Combine(Application.persistentDataPath, "Screen.json");

        public static int width { get; private set; }
        public static int height { get; private set; }
        public static bool fullScreen { get; private set; }

        static Screen() => Reset();

        public static Resolution[] resolutions => Modes.Select(m => new Resolution
            { width = m.w, height = m.h }).ToArray();

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The new size and mode take effect at once here, whereas Unity applies them only
            // after the current frame ends.
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(new[] { width, height, fullscreen ? 1 : 0 }));
        }

        public static void SetResolution(int width, int height, FullScreenMode mode) => SetResolution(width, height, mode != FullScreenMode.Windowed);

        internal static void Reset()
        {
            var kept = File.Exists(FilePath) ? JsonConvert.DeserializeObject<int[]>(File.ReadAllText(FilePath)) : new[] { 1920, 1080, 1 };
            (width, height, fullScreen) = (kept[0], kept[1], kept[2] == 1);
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        /// <summary>
        /// Both values are only stored: nothing hides, locks or confines the pointer, as Unity
        /// does.
        /// </summary>
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }
}
