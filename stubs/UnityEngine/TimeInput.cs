// Stand-in for UnityEngine.Time, Input (with stand-in-only setters for the host), Touch, PlayerPrefs (in memory), Random (seedable).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            // Grows only by the stepped dt; Unity reads the real clock.
            realtimeSinceStartup += dt;
            // Not capped: Unity keeps deltaTime no larger than Time.maximumDeltaTime (a third of a
            // second by default), so a step of 1 gives deltaTime 1 here and about 0.33 in Unity.
            deltaTime = dt * timeScale;
            time += deltaTime;
            timeSinceLevelLoad += deltaTime;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledDeltaTime = timeSinceLevelLoad = realtimeSinceStartup = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly bool[] mouseHeld = new bool[3], mouseDown = new bool[3], mouseUp = new bool[3];
        static Touch[] currentTouches = new Touch[0];

        public static Vector3 mousePosition { get; private set; }
        public static int touchCount { get { return currentTouches.Length; } }
        public static Touch[] touches { get { return (Touch[])currentTouches.Clone(); } }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetMouseButton(int button) { return mouseHeld[button]; }
        public static bool GetMouseButtonDown(int button) { return mouseDown[button]; }
        public static bool GetMouseButtonUp(int button) { return mouseUp[button]; }
        public static Touch GetTouch(int index) { return currentTouches[index]; }

        // ---- stand-in only: the host presses keys, buttons and fingers and moves the mouse; Down/Up and touches last one Step ----
        public static void SetKeyUp(KeyCode key) { held.Remove(key); up.Add(key); }
        public static void SetMousePosition(Vector3 position) { mousePosition = position; }
        public static void SetKeyDown(KeyCode key) { held.Add(key); down.Add(key); }
        public static void SetMouseButtonDown(int button) { mouseHeld[button] = mouseDown[button] = true; }
        public static void SetMouseButtonUp(int button) { mouseHeld[button] = false; mouseUp[button] = true; }
        public static void SetTouches(params Touch[] touches) { currentTouches = touches; }

        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
            Array.Clear(mouseDown, 0, 3);
            Array.Clear(mouseUp, 0, 3);
            currentTouches = new Touch[0];
        }

        internal static void Reset()
        {
            EndFrame();
            held.Clear();
            Array.Clear(mouseHeld, 0, 3);
            mousePosition = Vector3.zero;
            currentTouches = new Touch[0];
        }
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase { Began, Ended }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue = 0) { return values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static void SetInt(string key, int value) { values[key] = value; }
        public static void SetFloat(string key, float value) { values[key] = value; }
        public static void SetString(string key, string value) { values[key] = value; }
        public static bool HasKey(string key) { return values.ContainsKey(key); }
        public static void DeleteKey(string key) { values.Remove(key); }
        public static void DeleteAll() { values.Clear(); }
        /// <summary>
        /// Does nothing: values live only in memory and are lost when the process ends, while Unity
        /// writes them to disk.
        /// </summary>
        public static void Save() { }
    }

    // A small xorshift generator: its state is the seed, so reading `seed` after draws gives a new value.
    public static class Random
    {
        static uint state = 0x9E3779B9u;

        public static int seed { get { return (int)state; } set { InitState(value); } }
        internal static void InitState(int value) { state = value == 0 ? 0x9E3779B9u : (uint)value; }

        static uint Next()
        {
            state ^= state << 13;
            state ^= state >> 17;
            state ^= state << 5;
            return state;
        }

        /// <summary>
        /// Takes the top 24 bits over 2^24, so the largest result is 16777215/16777216 and 1.0
        /// never comes out, while Unity's value can be 1.0.
        /// </summary>
        public static float value { get { return (Next() >> 8) / 16777216f; } }
        public static int Range(int min, int max) { return max <= min ? min : min + (int)(Next() % (uint)(max - min)); }
        public static float Range(float min, float max) { return min + value * (max - min); }
    }
}
