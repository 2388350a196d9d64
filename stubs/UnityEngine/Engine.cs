// A stand-in for the Unity engine's small types and services that the scripts call: vectors, time,
// input, logging, PlayerPrefs (kept in a file), Resources and scene loading. Not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new(0, 0);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);

        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);

        public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);

        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);

        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z = 0)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public static Quaternion identity => default;
    }

    public enum KeyCode
    {
        A, D, F, P, S, W, UpArrow, DownArrow, LeftArrow, RightArrow
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => Host.Held.Contains(key) || Host.Pressed.Contains(key);

        public static bool GetKeyDown(KeyCode key) => Host.Pressed.Contains(key);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    /// <summary>
    /// Kept in the JSON file named by UNITY_PLAYERPREFS (PlayerPrefs.json in the working folder by
    /// default), read and written on each call so that a second start sees what the first stored.
    /// </summary>
    public static class PlayerPrefs
    {
        private static string FilePath => Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS") ?? "PlayerPrefs.json";

        public static string GetString(string key) => Load().GetValueOrDefault(key, "");

        public static bool HasKey(string key) => Load().ContainsKey(key);

        public static void SetString(string key, string value) => Change(prefs => prefs[key] = value);

        public static void DeleteKey(string key) => Change(prefs => prefs.Remove(key));

        public static void DeleteAll() => Change(prefs => prefs.Clear());

        private static Dictionary<string, string> Load()
        {
            return File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new();
        }

        private static void Change(Action<Dictionary<string, string>> change)
        {
            Dictionary<string, string> prefs = Load();
            change(prefs);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(prefs));
        }
    }

    /// <summary>
    /// Loads the files under Resources/{path} beside the program as prefabs named after the files.
    /// </summary>
    public static class Resources
    {
        public static T[] LoadAll<T>(string path) where T : Object
        {
            return Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", path))
                .Select(file => (T)(Object)new GameObject(Path.GetFileNameWithoutExtension(file), false))
                .ToArray();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// Takes effect at the end of the frame.
        /// </summary>
        public static void LoadScene(string sceneName) => Host.NextScene = sceneName;
    }
}
