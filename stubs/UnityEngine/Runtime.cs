// Stand-in for the Unity engine: Debug (to standard output), PlayerPrefs (kept in a file, so settings survive a
// restart), Application, Cursor, Screen, ScriptableObject and Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum LogType { Error, Warning, Log, Exception }

    public static class Debug
    {
        static void Write(LogType type, string text)
        {
            Console.Out.WriteLine(type == LogType.Log ? text : $"{type}: {text}");
            Console.Out.Flush();
            Application.Raise(text, type);
        }
        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");
        public static void LogException(Exception exception) => Write(LogType.Exception, exception.ToString());
        /// <summary>
        /// The context object is dropped.
        /// </summary>
        public static void LogException(Exception exception, Object context) => LogException(exception);
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        /// <summary>
        /// The stack trace is always passed as an empty string here; Unity passes the call stack.
        /// </summary>
        internal static void Raise(string text, LogType type) => logMessageReceived?.Invoke(text, "", type);
        public static void Quit()
        {
            // Unlike Unity, quitting also logs a line and only sets a flag for the loop to see.
            Debug.Log("[Application] Quit");
            PlayerLoop.QuitRequested = true;
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// The folder of the prefs file: UNITY_PREFS_DIR, or the user's local application data.
        /// </summary>
        internal static string Folder
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("UNITY_PREFS_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "HallGame");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        static string FilePath => Path.Combine(Folder, "PlayerPrefs.txt");
        static Dictionary<string, string> s_Values;
        static string s_LoadedFrom;

        static Dictionary<string, string> Values
        {
            get
            {
                if (s_Values != null && s_LoadedFrom == FilePath) return s_Values;
                s_LoadedFrom = FilePath;
                s_Values = new Dictionary<string, string>();
                if (File.Exists(s_LoadedFrom))
                    foreach (var line in File.ReadAllLines(s_LoadedFrom))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) s_Values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
                    }
                return s_Values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        /// <summary>
        /// Each set or delete rewrites the whole file at once, while Unity keeps changes in memory
        /// until Save or quit.
        /// </summary>
        public static void SetInt(string key, int value) { Values[key] = "i:" + value; Save(); }
        public static void SetFloat(string key, float value) { Values[key] = "f:" + value.ToString("R", System.Globalization.CultureInfo.InvariantCulture); Save(); }
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v.StartsWith("i:") && int.TryParse(v.Substring(2), out var i) ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && v.StartsWith("f:") && float.TryParse(v.Substring(2), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f) ? f : defaultValue;
        public static void Save() => File.WriteAllLines(FilePath, Values.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
    }

    public enum CursorLockMode { None, Locked }
    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 and freely settable here; in Unity these are read-only and follow
        /// the real window.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            so.SendAwakeAndEnable();
            return so;
        }
        internal void SendAwakeAndEnable()
        {
            foreach (var m in new[] { "Awake", "OnEnable" })
            {
                var mi = FindMessage(m);
                try { mi?.Invoke(this, null); }
                catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }
        System.Reflection.MethodInfo FindMessage(string n)
        {
            for (var t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                var m = t.GetMethod(n, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Every live object of the type, assets and inactive objects included.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.s_All.Where(o => !o.m_Destroyed && o is T).Cast<T>().ToArray();
    }

    /// <summary>
    /// What a scene or prefab file does in Unity, for code that builds the hall: sets serialized fields (private ones
    /// too) and makes prefab assets, which stay inert (no messages, not found by Find*) until instantiated.
    /// </summary>
    public static class SceneFile
    {
        public static T Set<T>(T target, string field, object value) where T : class
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                if (f == null) continue;
                f.SetValue(target, value);
                return target;
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>
        /// A new prefab asset: build it with AddComponent and child objects, then Instantiate it.
        /// </summary>
        public static GameObject Prefab(string name)
        {
            var go = new GameObject(name);
            go.m_IsAsset = true;
            return go;
        }
    }
}
