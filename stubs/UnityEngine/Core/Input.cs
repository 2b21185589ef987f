// Stand-in for UnityEngine (Unity engine): Input (key, mouse and axis state per frame, set by the host through the stand-in setters).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        static readonly List<KeyValuePair<KeyCode, bool>> s_Queue = new List<KeyValuePair<KeyCode, bool>>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        static Vector3 s_MousePosition;

        // ---- stand-in setters (the host) ----

        /// <summary>Stand-in only: the key goes down at the next frame (GetKeyDown true in that frame).</summary>
        public static void PressKey(KeyCode key) { s_Queue.Add(new KeyValuePair<KeyCode, bool>(key, true)); }

        /// <summary>Stand-in only: the key goes up at the next frame (or the frame after its queued press).</summary>
        public static void ReleaseKey(KeyCode key) { s_Queue.Add(new KeyValuePair<KeyCode, bool>(key, false)); }

        /// <summary>Stand-in only: the axis (e.g. "Mouse X", the mouse's move in this frame) reads value until set again.</summary>
        public static void SetAxis(string axisName, float value) { s_Axes[axisName] = value; }

        /// <summary>Stand-in only: Unity's key name ("e", "space", "left shift", "mouse 0", "[4]", "f8", ...) to its KeyCode.</summary>
        public static KeyCode KeyFromName(string name)
        {
            KeyCode k;
            if (TryKeyFromName(name, out k)) return k;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

        // called by Engine at the start of each frame: one change per key per frame, the rest waits
        internal static void BeginFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            if (s_Queue.Count == 0) return;
            var changed = new HashSet<KeyCode>();
            var rest = new List<KeyValuePair<KeyCode, bool>>();
            foreach (var e in s_Queue)
            {
                if (changed.Contains(e.Key)) { rest.Add(e); continue; }
                if (e.Value)
                {
                    if (s_Held.Add(e.Key)) { s_Down.Add(e.Key); changed.Add(e.Key); }
                }
                else
                {
                    if (s_Held.Remove(e.Key)) { s_Up.Add(e.Key); changed.Add(e.Key); }
                }
            }
            s_Queue.Clear();
            s_Queue.AddRange(rest);
        }

        internal static void Reset()
        {
            s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); s_Queue.Clear(); s_Axes.Clear();
            s_MousePosition = Vector3.zero;
        }

        // ---- Unity API ----

        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
        public static bool GetKey(string name) { return GetKey(KeyFromName(name)); }
        public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }
        public static bool GetKeyUp(string name) { return GetKeyUp(KeyFromName(name)); }

        public static bool GetMouseButton(int button) { return GetKey(MouseKey(button)); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(MouseKey(button)); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(MouseKey(button)); }

        public static float GetAxis(string axisName)
        {
            float v;
            if (s_Axes.TryGetValue(axisName, out v) && v != 0f) return v;
            switch (axisName)
            {
                // Horizontal and Vertical jump straight to -1, 0 or 1 from the held keys, as
                // Unity's GetAxisRaw does. Unity's GetAxis instead eases toward that value over
                // frames by the axis's sensitivity and gravity.
                case "Horizontal":
                    return (GetKey(KeyCode.D) || GetKey(KeyCode.RightArrow) ? 1f : 0f) - (GetKey(KeyCode.A) || GetKey(KeyCode.LeftArrow) ? 1f : 0f);
                case "Vertical":
                    return (GetKey(KeyCode.W) || GetKey(KeyCode.UpArrow) ? 1f : 0f) - (GetKey(KeyCode.S) || GetKey(KeyCode.DownArrow) ? 1f : 0f);
                // Mouse X, Mouse Y and Mouse ScrollWheel read only a value given to SetAxis,
                // because ButtonKeys has no keys for them, so they are 0 without one. Unity reads
                // them from the mouse's movement and wheel.
                case "Mouse X":
                case "Mouse Y":
                case "Mouse ScrollWheel":
                case "Jump":
                case "Fire1":
                case "Fire2":
                case "Fire3":
                case "Submit":
                case "Cancel":
                    return ButtonKeys(axisName, GetKey) ? 1f : 0f;
            }
            if (s_Axes.ContainsKey(axisName)) return 0f;
            throw new ArgumentException("Input Axis " + axisName + " is not setup.");
        }

        static KeyCode MouseKey(int button)
        {
            if (button < 0 || button > 6) throw new ArgumentException("Invalid mouse button index.");
            return KeyCode.Mouse0 + button;
        }

        static bool ButtonKeys(string name, Func<KeyCode, bool> test)
        {
            switch (name)
            {
                case "Jump": return test(KeyCode.Space);
                case "Fire1": return test(KeyCode.Mouse0) || test(KeyCode.LeftControl);
                case "Fire2": return test(KeyCode.Mouse1) || test(KeyCode.LeftAlt);
                case "Fire3": return test(KeyCode.Mouse2) || test(KeyCode.LeftShift);
                case "Submit": return test(KeyCode.Return) || test(KeyCode.KeypadEnter) || test(KeyCode.Space);
                case "Cancel": return test(KeyCode.Escape);
                case "Horizontal": return test(KeyCode.A) || test(KeyCode.D) || test(KeyCode.LeftArrow) || test(KeyCode.RightArrow);
                case "Vertical": return test(KeyCode.W) || test(KeyCode.S) || test(KeyCode.UpArrow) || test(KeyCode.DownArrow);
            }
            float v;
            if (s_Axes.TryGetValue(name, out v)) return v != 0f;
            return false;
        }

        static Dictionary<string, KeyCode> s_Names;

        static bool TryKeyFromName(string name, out KeyCode key)
        {
            if (s_Names == null)
            {
                var d = new Dictionary<string, KeyCode>();
                for (char c = 'a'; c <= 'z'; c++) d[c.ToString()] = KeyCode.A + (c - 'a');
                for (int i = 0; i <= 9; i++) { d[i.ToString()] = KeyCode.Alpha0 + i; d["[" + i + "]"] = KeyCode.Keypad0 + i; }
                for (int i = 1; i <= 15; i++) d["f" + i] = KeyCode.F1 + (i - 1);
                for (int i = 0; i <= 6; i++) d["mouse " + i] = KeyCode.Mouse0 + i;
                d["space"] = KeyCode.Space; d["return"] = KeyCode.Return; d["enter"] = KeyCode.KeypadEnter;
                d["escape"] = KeyCode.Escape; d["tab"] = KeyCode.Tab; d["backspace"] = KeyCode.Backspace;
                d["delete"] = KeyCode.Delete; d["insert"] = KeyCode.Insert; d["home"] = KeyCode.Home; d["end"] = KeyCode.End;
                d["page up"] = KeyCode.PageUp; d["page down"] = KeyCode.PageDown;
                d["up"] = KeyCode.UpArrow; d["down"] = KeyCode.DownArrow; d["left"] = KeyCode.LeftArrow; d["right"] = KeyCode.RightArrow;
                d["left shift"] = KeyCode.LeftShift; d["right shift"] = KeyCode.RightShift;
                d["left ctrl"] = KeyCode.LeftControl; d["right ctrl"] = KeyCode.RightControl;
                d["left alt"] = KeyCode.LeftAlt; d["right alt"] = KeyCode.RightAlt;
                d["left cmd"] = KeyCode.LeftCommand; d["right cmd"] = KeyCode.RightCommand;
                d["caps lock"] = KeyCode.CapsLock; d["numlock"] = KeyCode.Numlock; d["scroll lock"] = KeyCode.ScrollLock;
                d["pause"] = KeyCode.Pause; d["clear"] = KeyCode.Clear; d["help"] = KeyCode.Help; d["print screen"] = KeyCode.Print;
                d["menu"] = KeyCode.Menu; d["alt gr"] = KeyCode.AltGr;
                d["-"] = KeyCode.Minus; d["="] = KeyCode.Equals; d["["] = KeyCode.LeftBracket; d["]"] = KeyCode.RightBracket;
                d["\\"] = KeyCode.Backslash; d[";"] = KeyCode.Semicolon; d["'"] = KeyCode.Quote; d[","] = KeyCode.Comma;
                d["."] = KeyCode.Period; d["/"] = KeyCode.Slash; d["`"] = KeyCode.BackQuote;
                d["[.]"] = KeyCode.KeypadPeriod; d["[/]"] = KeyCode.KeypadDivide; d["[*]"] = KeyCode.KeypadMultiply;
                d["[-]"] = KeyCode.KeypadMinus; d["[+]"] = KeyCode.KeypadPlus; d["equals"] = KeyCode.KeypadEquals;
                s_Names = d;
            }
            return s_Names.TryGetValue(name == null ? "" : name.ToLowerInvariant(), out key);
        }
    }
}
