// Stand-in for UnityEngine.Time, Input (with stand-in-only setters for the host), KeyCode, Touch, PlayerPrefs, Random.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get { return time; } }
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            timeSinceLevelLoad += deltaTime;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = timeSinceLevelLoad = realtimeSinceStartup = 0f;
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
        public static bool anyKey { get { return held.Count > 0 || mouseHeld.Any(b => b); } }
        public static bool anyKeyDown { get { return down.Count > 0 || mouseDown.Any(b => b); } }
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static bool touchSupported { get { return true; } }
        public static int touchCount { get { return currentTouches.Length; } }
        public static Touch[] touches { get { return (Touch[])currentTouches.Clone(); } }
        public static Vector3 acceleration { get; private set; }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetMouseButton(int button) { return mouseHeld[button]; }
        public static bool GetMouseButtonDown(int button) { return mouseDown[button]; }
        public static bool GetMouseButtonUp(int button) { return mouseUp[button]; }
        public static Touch GetTouch(int index) { return currentTouches[index]; }
        public static float GetAxis(string axisName) { return 0f; }
        public static float GetAxisRaw(string axisName) { return 0f; }
        public static bool GetButtonDown(string buttonName) { return false; }

        // ---- stand-in only: the host presses keys, the mouse and touches; Down/Up and touches last one Step ----
        public static void SetKeyDown(KeyCode key) { held.Add(key); down.Add(key); }
        public static void SetKeyUp(KeyCode key) { held.Remove(key); up.Add(key); }
        public static void SetMousePosition(Vector3 position) { mousePosition = position; }
        public static void SetMouseButtonDown(int button) { mouseHeld[button] = true; mouseDown[button] = true; }
        public static void SetMouseButtonUp(int button) { mouseHeld[button] = false; mouseUp[button] = true; }
        public static void SetTouches(params Touch[] value) { currentTouches = value ?? new Touch[0]; }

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
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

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
        public static void Save() { }
    }

    public static class Random
    {
        static System.Random rng = new System.Random(0);
        static int currentSeed;

        public static int seed { get { return currentSeed; } set { InitState(value); } }
        public static void InitState(int value) { currentSeed = value; rng = new System.Random(value); }

        public static float value { get { return (float)rng.NextDouble(); } }
        public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
        public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
        public static Vector2 insideUnitCircle
        {
            get
            {
                float a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r);
            }
        }
        public static Vector3 insideUnitSphere { get { Vector2 c = insideUnitCircle; return new Vector3(c.x, c.y, Range(-1f, 1f) * Mathf.Sqrt(1f - c.sqrMagnitude)); } }
        public static Quaternion rotation { get { return Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f)); } }
    }
}
