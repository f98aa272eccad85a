// Stand-in for Unity's static services: Time, Debug, Application, Input (+KeyCode with Unity's numbers),
// Cursor, Screen, and the Camera with a perspective projection. The host feeds them through EngineHost.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        public const float FrameStep = 1f / 60f;   // 60 frames per second of game time
        internal static double s_Time, s_UnscaledTime;

        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeSinceLevelLoad => (float)s_Time;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            // Every frame advances game time by the fixed 1/60 s step, unlike Unity, where
            // deltaTime is the measured duration of the last frame (still scaled by timeScale).
            unscaledDeltaTime = FrameStep;
            deltaTime = FrameStep * timeScale;
            s_Time += deltaTime;
            s_UnscaledTime += FrameStep;
        }

        internal static void Reset()
        {
            s_Time = s_UnscaledTime = 0;
            deltaTime = unscaledDeltaTime = 0;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);

        public static void LogException(Exception exception) =>
            Emit(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");

        private static void Write(LogType type, object message) =>
            Emit(type, message?.ToString() ?? "Null", new StackTrace(2, false).ToString());

        private static void Emit(LogType type, string condition, string stackTrace)
        {
            if (EngineHost.LogToConsole)
            {
                var line = "[" + type + "] " + condition;
                if (type == LogType.Log) Console.Out.WriteLine(line);
                else Console.Error.WriteLine(type == LogType.Exception ? line + "\n" + stackTrace : line);
            }
            Application.RaiseLog(condition, stackTrace, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static int targetFrameRate { get; set; } = -1;
        public static string persistentDataPath { get; internal set; } = "";
        internal static bool s_QuitRequested;

        /// <summary>
        /// Only raises a flag for the host to read, while Unity's Quit shuts the player down (and
        /// is ignored in the editor).
        /// </summary>
        public static void Quit() => s_QuitRequested = true;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            // A throwing handler must not recurse into the log.
            var handlers = logMessageReceived;
            if (handlers == null) return;
            foreach (LogCallback h in handlers.GetInvocationList())
            {
                try { h(condition, stackTrace, type); }
                catch (Exception e) { Console.Error.WriteLine("[Exception] in log handler: " + e); }
            }
        }

        internal static void ResetState()
        {
            logMessageReceived = null;
            s_QuitRequested = false;
            targetFrameRate = -1;
        }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> PendingDown = new HashSet<KeyCode>();
        private static HashSet<KeyCode> s_Down = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);

        // A press set between frames shows as Down during the next frame.
        internal static void Set(KeyCode key, bool down)
        {
            if (down && Held.Add(key)) PendingDown.Add(key);
            else if (!down) Held.Remove(key);
        }

        internal static void BeginFrame()
        {
            s_Down = new HashSet<KeyCode>(PendingDown);
            PendingDown.Clear();
        }

        internal static void Reset()
        {
            Held.Clear();
            PendingDown.Clear();
            s_Down.Clear();
            mousePosition = Vector3.zero;
        }
    }

    // Unity's numeric values: they are stored in save data.
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39,
        LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55,
        Alpha8 = 56, Alpha9 = 57, Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63,
        At = 64, LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108,
        M = 109, N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120,
        Y = 121, Z = 122, LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126, Delete = 127,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262,
        Keypad7 = 263, Keypad8 = 264, Keypad9 = 265, KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268,
        KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279,
        PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291,
        F11 = 292, F12 = 293, F13 = 294, F14 = 295, F15 = 296,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305,
        LeftControl = 306, RightAlt = 307, LeftAlt = 308, RightCommand = 309, LeftCommand = 310, LeftWindows = 311,
        RightWindows = 312, AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }

        // Nothing is drawn: the cursor's look is not kept.
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed list of four modes, unlike Unity, which reports the modes the connected display
        /// supports.
        /// </summary>
        private static readonly Resolution[] Resolutions =
        {
            new Resolution { width = 1280, height = 720 }, new Resolution { width = 1366, height = 768 },
            new Resolution { width = 1600, height = 900 }, new Resolution { width = 1920, height = 1080 }
        };

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        public static Resolution[] resolutions => (Resolution[])Resolutions.Clone();

        public static void SetResolution(int w, int h, bool full)
        {
            width = w;
            height = h;
            fullScreen = full;
        }

        internal static void Reset() => SetResolution(1920, 1080, true);
    }

    public class Camera : Behaviour
    {
        private static readonly List<Camera> All = new List<Camera>();

        public Camera() => All.Add(this);

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        private float? m_Aspect;
        public float aspect { get => m_Aspect ?? (float)pixelWidth / pixelHeight; set => m_Aspect = value; }
        /// <summary>
        /// Always the full screen size, unlike Unity, where pixelWidth and pixelHeight follow the
        /// camera's viewport rect.
        /// </summary>
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        // The enabled camera tagged "MainCamera", else the first enabled camera.
        public static Camera main
        {
            // When no enabled camera carries the MainCamera tag, this falls back to the first
            // enabled camera, whereas Unity returns null.
            get
            {
                All.RemoveAll(c => c.m_Destroyed);
                Camera first = null;
                foreach (var c in All)
                {
                    if (c.gameObject == null || c.gameObject.m_IsAsset || !c.isActiveAndEnabled) continue;
                    if (c.CompareTag("MainCamera")) return c;
                    first ??= c;
                }
                return first;
            }
        }

        // Half extents of the view at distance 1 (perspective) or in world units (orthographic).
        private Vector2 HalfExtents()
        {
            var h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        // Screen space: origin bottom-left in pixels, z = distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var e = HalfExtents();
            var d = orthographic ? 1f : local.z;
            var nx = local.x / (d * e.x);
            var ny = local.y / (d * e.y);
            return new Vector3((nx + 1f) * 0.5f * pixelWidth, (ny + 1f) * 0.5f * pixelHeight, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var e = HalfExtents();
            var d = orthographic ? 1f : position.z;
            var nx = position.x / pixelWidth * 2f - 1f;
            var ny = position.y / pixelHeight * 2f - 1f;
            var local = new Vector3(nx * d * e.x, ny * d * e.y, position.z);
            return transform.position + transform.rotation * local;
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            var near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            var far = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
            return new Ray(near, far - near);
        }
    }

    public struct Plane
    {
        public Vector3 normal { get; set; }
        public float distance { get; set; }

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            normal = inNormal.normalized;
            distance = -Vector3.Dot(normal, inPoint);
        }

        public bool Raycast(Ray ray, out float enter)
        {
            var vdot = Vector3.Dot(ray.direction, normal);
            var ndot = -Vector3.Dot(ray.origin, normal) - distance;
            if (Mathf.Abs(vdot) < 1e-6f)
            {
                enter = 0f;
                return false;
            }
            enter = ndot / vdot;
            return enter > 0f;
        }
    }
}
