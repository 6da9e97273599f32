// A plain stand-in for the Unity engine, written for this project: input set by the host, the
// clocks, the cursor, the screen and the log.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        A, D, E, Q, S, W, Space, Return, Escape
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> _up = new HashSet<KeyCode>();
        internal static readonly bool[] _buttonHeld = new bool[3];
        internal static readonly bool[] _buttonDown = new bool[3];
        internal static readonly bool[] _buttonUp = new bool[3];
        internal static Vector2 _mouseDelta;

        public static bool GetKey(KeyCode key) { return _held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return _up.Contains(key); }

        public static bool GetMouseButton(int button) { return _buttonHeld[button]; }
        public static bool GetMouseButtonDown(int button) { return _buttonDown[button]; }
        public static bool GetMouseButtonUp(int button) { return _buttonUp[button]; }

        /// <summary>
        /// Horizontal and Vertical are -1, 0 or 1 from the keys; the mouse axes are its move this
        /// frame.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return Axis(KeyCode.D, KeyCode.A);
                case "Vertical": return Axis(KeyCode.W, KeyCode.S);
                case "Mouse X": return _mouseDelta.x;
                case "Mouse Y": return _mouseDelta.y;
                default: throw new ArgumentException("Input Axis " + axisName + " is not set up.");
            }
        }

        private static float Axis(KeyCode plus, KeyCode minus)
        {
            return (GetKey(plus) ? 1f : 0f) - (GetKey(minus) ? 1f : 0f);
        }
    }

    public enum CursorLockMode
    {
        None, Locked, Confined
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    public static class Application
    {
        /// <summary>
        /// Ends the host's run after this frame.
        /// </summary>
        public static void Quit()
        {
            Host.QuitRequested = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Time
    {
        public static float time { get { return (float)Host.time; } }
        public static float deltaTime { get { return Host.FrameTime; } }
    }

    public static class AudioSettings
    {
        /// <summary>
        /// The audio clock runs with the frames.
        /// </summary>
        public static double dspTime { get { return Host.time; } }
    }
}
