using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// A clean world per test: no objects, clock at zero, PlayerPrefs in a fresh folder.
    /// </summary>
    public abstract class WorldTest : IDisposable
    {
        private readonly string prefsDir = Path.Combine(Path.GetTempPath(), "game-tests-prefs-" + Guid.NewGuid().ToString("N"));
        protected readonly List<(string text, LogType type)> Logs = new List<(string, LogType)>();

        protected WorldTest()
        {
            Environment.SetEnvironmentVariable("UNITY_PREFS_DIR", prefsDir);
            PlayerLoop.Reset();
            Application.logMessageReceived += OnLog;
        }

        private void OnLog(string text, string stackTrace, LogType type) => Logs.Add((text, type));

        /// <summary>
        /// Adds T to a new object with its serialized fields set before Awake, as a scene load
        /// does.
        /// </summary>
        protected static T Spawn<T>(string name, params (string field, object value)[] fields) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            var component = go.AddComponent<T>();
            foreach (var (field, value) in fields)
                SceneFile.Set(component, field, value);
            go.SetActive(true);
            return component;
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            PlayerLoop.Reset();
            try { Directory.Delete(prefsDir, true); } catch (IOException) { }
        }
    }
}
