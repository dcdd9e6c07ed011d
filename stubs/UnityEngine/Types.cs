// Stand-in for the game engine (UnityEngine): the value types, statics and components that the game's
// scripts use, with the members they call. Animations and sounds are printed, not played.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public override string ToString()
        {
            return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public static class Time
    {
        /// <summary>
        /// The real time of the last frame, in seconds.
        /// </summary>
        public static float deltaTime { get; internal set; }
    }

    public static class Mathf
    {
        public static int FloorToInt(float f)
        {
            return (int)Math.Floor(f);
        }
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        /// <summary>
        /// An integer from min up to, but not including, max.
        /// </summary>
        public static int Range(int min, int max)
        {
            return random.Next(min, max);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            RenderLog.Print(Convert.ToString(message));
        }

        internal static void LogException(Exception exception)
        {
            RenderLog.Print("Exception: " + exception);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions fields = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>
        /// Fills the public fields of a new T from the JSON object's members of the same names.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, fields);
        }
    }

    /// <summary>
    /// Kept in the file PlayerPrefs.json of the working folder, so that a second start sees what the first saved.
    /// </summary>
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.json";
        private static readonly Dictionary<string, string> prefs = File.Exists(FileName)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FileName))
            : new Dictionary<string, string>();

        public static int GetInt(string key, int defaultValue)
        {
            return prefs.TryGetValue(key, out string value) ? int.Parse(value) : defaultValue;
        }

        public static string GetString(string key, string defaultValue)
        {
            return prefs.TryGetValue(key, out string value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            SetString(key, value.ToString());
        }

        public static void SetString(string key, string value)
        {
            prefs[key] = value;
            File.WriteAllText(FileName, JsonSerializer.Serialize(prefs));
        }

        public static void DeleteAll()
        {
            prefs.Clear();
            File.WriteAllText(FileName, "{}");
        }
    }

    public enum KeyCode
    {
        Q = 113
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        /// <summary>
        /// For the host: the key is down in the next frame.
        /// </summary>
        public static void PressKey(KeyCode key)
        {
            keysDown.Add(key);
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Component
    {
        public AudioClip clip;

        public void Play()
        {
            RenderLog.Show(this, "plays " + clip?.name);
        }
    }

    public class Animator : Component
    {
        public void Play(string stateName)
        {
            RenderLog.Show(this, "plays " + stateName);
        }
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }
}
