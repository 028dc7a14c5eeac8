// Stand-ins for the engine's static services: Time, Application, Resources, TextAsset, PlayerPrefs, Debug,
// Random, Screen, SystemInfo, the inspector attributes and UnityEngine.SceneManagement.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get { return Player.FrameStep; } }
        public static float fixedDeltaTime = 0.02f;
        public static float time { get { return (float)Player.now; } }
        public static float realtimeSinceStartup { get { return (float)Player.now; } }
        internal static int frameCount;
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
        public static string loadedLevelName { get; internal set; } = "";
        public static string persistentDataPath { get { return Player.DataPath; } }
        public static void LoadLevel(string name) { Player.nextLevel = name; }
        /// <summary>
        /// Quit and OpenURL only pass a line to Player.Write here, whereas in Unity Quit closes the
        /// player and OpenURL opens the link in a browser.
        /// </summary>
        public static void Quit() { Player.Write("quit"); }
        public static void OpenURL(string url) { Player.Write("url " + url); }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object { return Find<T>(path, false).FirstOrDefault(); }
        public static T[] LoadAll<T>(string path) where T : Object { return Find<T>(path, true).ToArray(); }
        /// <summary>
        /// Both unload calls do nothing in this stub, while Unity frees the given asset or the
        /// assets nothing refers to any more.
        /// </summary>
        public static void UnloadAsset(Object asset) { }
        public static void UnloadUnusedAssets() { }

        // Assets at the path (LoadAll: also below it); a GameObject asset yields its component of the type asked.
        static IEnumerable<T> Find<T>(string path, bool all) where T : Object
        {
            foreach (var (p, asset) in Player.resources)
                if (p == path || all && p.StartsWith(path + "/"))
                    if ((asset as T ?? (asset as GameObject)?.GetComponent<T>()) is T found) yield return found;
        }
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public TextAsset(byte[] bytes) { this.bytes = bytes; }
        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text)) { }
    }

    // Kept in a file in persistentDataPath, read at first use and written at each change.
    public static class PlayerPrefs
    {
        internal static Dictionary<string, int> ints;
        static string File { get { return Path.Combine(Player.DataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, int> Ints()
        {
            if (ints != null) return ints;
            ints = new Dictionary<string, int>();
            if (System.IO.File.Exists(File))
                foreach (string line in System.IO.File.ReadAllLines(File))
                {
                    string[] kv = line.Split(' ');
                    ints[Uri.UnescapeDataString(kv[0])] = int.Parse(kv[1]);
                }
            return ints;
        }

        public static int GetInt(string key, int defaultValue = 0) { return Ints().TryGetValue(key, out int v) ? v : defaultValue; }
        public static void SetInt(string key, int value)
        {
            Ints()[key] = value;
            Directory.CreateDirectory(Player.DataPath);
            System.IO.File.WriteAllLines(File, ints.Select(kv => Uri.EscapeDataString(kv.Key) + " " + kv.Value));
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Player.Write(message == null ? "Null" : message.ToString()); }
    }

    public static class Random
    {
        /// <summary>
        /// Seeded with 0, so each run yields the same numbers until seed is set, whereas Unity
        /// seeds its generator randomly at startup.
        /// </summary>
        internal static System.Random rng = new System.Random(0);
        public static int seed { set { rng = new System.Random(value); } }
        public static float value { get { return (float)rng.NextDouble(); } }
        public static float Range(float min, float max) { return min + (max - min) * value; }
        public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
        public static Vector2 insideUnitCircle
        {
            get
            {
                float a = value * 2 * MathF.PI, r = MathF.Sqrt(value);
                return new Vector2(MathF.Cos(a) * r, MathF.Sin(a) * r);
            }
        }
    }

    public enum ScreenOrientation { Portrait = 1, LandscapeLeft = 3, LandscapeRight = 4 }

    public static class Screen
    {
        public static int width { get { return Player.width; } }
        public static int height { get { return Player.height; } }
    }

    public enum DeviceType { Handheld = 1, Desktop = 3 }

    public static class SystemInfo
    {
        public static DeviceType deviceType { get { return Player.handheld ? DeviceType.Handheld : DeviceType.Desktop; } }
        /// <summary>
        /// Fixed at 4096 here, while Unity reports the limit of the graphics device it runs on.
        /// </summary>
        public static int maxTextureSize { get { return 4096; } }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SpaceAttribute : Attribute { public SpaceAttribute(float height) { } }
}

namespace UnityEngine.SceneManagement
{
    // Imported by the game; nothing in it is called.
    public static class SceneManager { }
}
