// Plain stand-in for the Unity engine's API (input, time, screen, application, logging, saved prefs), written from the game's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    // The engine's keyboard codes (Unity 4 layout); the numbers are stored in saves.
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Exclaim = 33,
        DoubleQuote = 34,
        Hash = 35,
        Dollar = 36,
        Ampersand = 38,
        Quote = 39,
        LeftParen = 40,
        RightParen = 41,
        Asterisk = 42,
        Plus = 43,
        Comma = 44,
        Minus = 45,
        Period = 46,
        Slash = 47,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        Colon = 58,
        Semicolon = 59,
        Less = 60,
        Equals = 61,
        Greater = 62,
        Question = 63,
        At = 64,
        LeftBracket = 91,
        Backslash = 92,
        RightBracket = 93,
        Caret = 94,
        Underscore = 95,
        BackQuote = 96,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        Delete = 127,
        Keypad0 = 256,
        Keypad1 = 257,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad4 = 260,
        Keypad5 = 261,
        Keypad6 = 262,
        Keypad7 = 263,
        Keypad8 = 264,
        Keypad9 = 265,
        KeypadPeriod = 266,
        KeypadDivide = 267,
        KeypadMultiply = 268,
        KeypadMinus = 269,
        KeypadPlus = 270,
        KeypadEnter = 271,
        KeypadEquals = 272,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290,
        F10 = 291,
        F11 = 292,
        F12 = 293,
        F13 = 294,
        F14 = 295,
        F15 = 296,
        Numlock = 300,
        CapsLock = 301,
        ScrollLock = 302,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        RightApple = 309,
        LeftApple = 310,
        LeftWindows = 311,
        RightWindows = 312,
        AltGr = 313,
        Help = 315,
        Print = 316,
        SysReq = 317,
        Break = 318,
        Menu = 319,
    }

    public enum TouchPhase
    {
    }

    public static class Input
    {
        private static HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static HashSet<KeyCode> previous = new HashSet<KeyCode>();

        // Called by the host once a frame with the keys held this frame.
        public static void SetFrameKeys(IEnumerable<KeyCode> keys)
        {
            previous = held;
            held = new HashSet<KeyCode>(keys);
        }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return held.Contains(key) && !previous.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return previous.Contains(key) && !held.Contains(key); }

        public static bool anyKeyDown
        {
            get
            {
                foreach (KeyCode key in held)
                {
                    if (!previous.Contains(key))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        // The engine's input-manager axes and buttons: this project defines none.
        public static bool GetButton(string buttonName) { return false; }
        /// <summary>
        /// Unity throws an ArgumentException for a button or axis name not set up in its input
        /// manager; these four stub methods take any name and always return false or 0.
        /// </summary>
        public static bool GetButtonDown(string buttonName) { return false; }
        public static bool GetButtonUp(string buttonName) { return false; }
        public static float GetAxis(string axisName) { return 0f; }
    }

    // Set by the host: its simulated clock.
    public static class Time
    {
        public static float deltaTime { get; set; }
        public static float realtimeSinceStartup { get; set; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool showCursor { get; set; }

        /// <summary>
        /// The fullscreen argument is ignored and width and height change at once here, whereas
        /// Unity applies a resolution switch only when the current frame has finished.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Application
    {
        private static string path;

        // The working directory.
        public static string dataPath
        {
            get
            {
                // Unity's dataPath is the game's data folder, not the working directory; here the
                // working directory is read once and then kept.
                if (path == null)
                {
                    path = Directory.GetCurrentDirectory();
                }
                return path;
            }
        }

        // Read by the host, which stops after this frame.
        public static bool isQuitting { get; private set; }

        public static void Quit()
        {
            isQuitting = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine(message); }
    }

    // Ints and floats by key, kept in PlayerPrefs.txt in Application.dataPath, one "key=int:value" or
    // "key=float:value" a line.
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;

        private static string FilePath { get { return Path.Combine(Application.dataPath, "PlayerPrefs.txt"); } }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                    {
                        foreach (string line in File.ReadAllLines(FilePath))
                        {
                            int equals = line.LastIndexOf('=');
                            int colon = line.IndexOf(':', equals + 1);
                            if (equals < 0 || colon < 0)
                            {
                                continue;
                            }
                            string key = line.Substring(0, equals);
                            string type = line.Substring(equals + 1, colon - equals - 1);
                            string text = line.Substring(colon + 1);
                            if (type == "int")
                            {
                                values[key] = int.Parse(text, CultureInfo.InvariantCulture);
                            }
                            else if (type == "float")
                            {
                                values[key] = float.Parse(text, CultureInfo.InvariantCulture);
                            }
                        }
                    }
                }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue)
        {
            object value;
            return Values.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            object value;
            return Values.TryGetValue(key, out value) && value is float ? (float)value : defaultValue;
        }

        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }

        /// <summary>
        /// The file is written only by this method; Unity also writes its preferences to disk when
        /// the application quits, and keeps them in platform storage rather than a text file.
        /// </summary>
        public static void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, object> pair in Values)
            {
                if (pair.Value is int)
                {
                    lines.Add(pair.Key + "=int:" + ((int)pair.Value).ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    lines.Add(pair.Key + "=float:" + ((float)pair.Value).ToString("R", CultureInfo.InvariantCulture));
                }
            }
            File.WriteAllLines(FilePath, lines);
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    // Named only by `using Random = UnityEngine.Random;`.
    public static class Random
    {
    }

    public class RenderTexture : Object
    {
    }
}
