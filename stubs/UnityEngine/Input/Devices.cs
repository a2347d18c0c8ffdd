// Stand-in for Unity's Input System devices: keyboard and mouse controls fed by the Player's commands each frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        internal readonly List<InputControl> children = new();
        public string name { get; }
        public string displayName { get; }
        public InputControl parent { get; }
        public InputDevice device { get; }
        // Unity's form, e.g. "/Keyboard/e"; bindings use the layout form "<Keyboard>/e".
        public string path => parent == null ? "/" + name : parent.path + "/" + name;
        internal string layoutPath => parent == null ? "<" + name + ">" : parent.layoutPath + "/" + name;

        internal InputControl(string name, string displayName, InputControl parent)
        {
            this.name = name;
            this.displayName = displayName ?? name;
            this.parent = parent;
            device = parent?.device ?? this as InputDevice;
            parent?.children.Add(this);
        }

        // The value as a vector (an axis is (v, 0)); prev reads last frame's state.
        internal virtual Vector2 Raw(bool prev) => Vector2.zero;
        internal virtual void Step() { }

        internal IEnumerable<InputControl> All()
        {
            yield return this;
            foreach (var c in children)
                foreach (var d in c.All()) yield return d;
        }

        // Matches a control path like "<Keyboard>/e" or "<Mouse>/*" ("*" is any one level), case-insensitive;
        // with prefix the pattern may stop above the control ("<Mouse>/scroll" covers "<Mouse>/scroll/y").
        internal bool Matches(string pattern, bool prefix = false)
        {
            // Only literal names and a whole-level "*" are understood. Unity's paths also take
            // usage parts in braces and display-name parts such as "#(a)"; here such a part is
            // compared as plain text, so it matches no control.
            if (string.IsNullOrEmpty(pattern)) return false;
            var p = pattern.Split('/');
            var c = layoutPath.Split('/');
            if (p.Length > c.Length || (!prefix && p.Length != c.Length)) return false;
            for (int i = 0; i < p.Length; i++)
                if (p[i] != "*" && !string.Equals(p[i], c[i], StringComparison.OrdinalIgnoreCase)) return false;
            return true;
        }

        public override string ToString() => path;
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        internal InputControl(string name, string displayName, InputControl parent) : base(name, displayName, parent) { }
        public abstract TValue ReadValue();
    }

    public class InputDevice : InputControl
    {
        private static int s_nextId = 1;
        public int deviceId { get; } = s_nextId++;
        internal InputDevice(string name) : base(name, name, null) { }
        private Dictionary<string, ButtonControl> _buttons;

        internal ButtonControl Button(string name)
        {
            if (_buttons == null)
            {
                _buttons = new(StringComparer.OrdinalIgnoreCase);
                foreach (var c in All())
                    if (c is ButtonControl b) _buttons[b.name] = b;
            }
            return _buttons.GetValueOrDefault(name);
        }
    }

    public class Keyboard : InputDevice
    {
        // name=short display name; letters, digits and F-keys are added in the constructor.
        private const string Named =
            "space=Space|enter=Enter|tab=Tab|backquote=`|quote='|semicolon=;|comma=,|period=.|slash=/|backslash=\\|" +
            "leftBracket=[|rightBracket=]|minus=-|equals==|leftArrow=Left Arrow|rightArrow=Right Arrow|upArrow=Up Arrow|" +
            "downArrow=Down Arrow|leftShift=Left Shift|rightShift=Right Shift|leftCtrl=Left Ctrl|rightCtrl=Right Ctrl|" +
            "leftAlt=Left Alt|rightAlt=Right Alt|escape=Esc|backspace=Backspace|delete=Del|insert=Ins|home=Home|end=End|" +
            "pageUp=PgUp|pageDown=PgDn|capsLock=Caps Lock";

        /// <summary>
        /// Never null in this stub, unlike Unity, where Keyboard.current is null until a keyboard
        /// device exists, so any null check on it is never taken here.
        /// </summary>
        public static Keyboard current { get; } = new();

        /// <summary>
        /// Only the letters, digits, F1 to F12 and the keys in Named are created. Unity's keyboard
        /// also has numpad, print-screen and other keys; here those names give no control, so
        /// Button returns null and Resolve returns an empty array for them.
        /// </summary>
        private Keyboard() : base("Keyboard")
        {
            for (char ch = 'a'; ch <= 'z'; ch++) new ButtonControl(ch.ToString(), char.ToUpper(ch).ToString(), this);
            for (char ch = '0'; ch <= '9'; ch++) new ButtonControl(ch.ToString(), ch.ToString(), this);
            for (int i = 1; i <= 12; i++) new ButtonControl("f" + i, "F" + i, this);
            foreach (var entry in Named.Split('|'))
            {
                int eq = entry.IndexOf('=');
                new ButtonControl(entry[..eq], entry[(eq + 1)..], this);
            }
        }

        public ButtonControl escapeKey => Button("escape");
        public ButtonControl iKey => Button("i");
        public ButtonControl nKey => Button("n");
        public ButtonControl mKey => Button("m");
    }

    public class Mouse : InputDevice
    {
        /// <summary>
        /// Never null in this stub, unlike Unity, where Mouse.current is null when no mouse device
        /// exists.
        /// </summary>
        public static Mouse current { get; } = new();
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        public Vector2Control position { get; }
        public Vector2Control delta { get; }
        public Vector2Control scroll { get; }

        private Mouse() : base("Mouse")
        {
            leftButton = new ButtonControl("leftButton", "LMB", this);
            rightButton = new ButtonControl("rightButton", "RMB", this);
            middleButton = new ButtonControl("middleButton", "MMB", this);
            new ButtonControl("forwardButton", "Forward", this);
            new ButtonControl("backButton", "Back", this);
            position = new Vector2Control("position", "Position", this, false);
            delta = new Vector2Control("delta", "Mouse", this, true);
            scroll = new Vector2Control("scroll", "Scroll", this, true);
        }
    }

    // Set between frames by the Player's command runner; the state is taken at the start of each frame.
    internal static class InputFeed
    {
        internal static readonly InputDevice[] devices = { Keyboard.current, Mouse.current };

        // Control names as the Input System's ("e", "space", "escape", "leftShift", "leftButton"), or "left"/"right"/"middle".
        internal static bool SetButton(string controlName, bool down)
        {
            var b = Keyboard.current.Button(controlName)
                ?? Mouse.current.Button(controlName)
                ?? Mouse.current.Button(controlName + "Button");
            if (b == null) return false;
            b.pending = down ? 1 : 0;
            return true;
        }

        private static readonly Dictionary<string, InputControl[]> s_resolved = new();

        // Controls a binding path refers to (cached; paths are few).
        internal static InputControl[] Resolve(string path)
        {
            if (string.IsNullOrEmpty(path)) return Array.Empty<InputControl>();
            if (!s_resolved.TryGetValue(path, out var found))
                s_resolved[path] = found = devices.SelectMany(d => d.All()).Where(c => c.Matches(path)).ToArray();
            return found;
        }

        internal static void SetMousePosition(Vector2 p) => Mouse.current.position.Set(p, false);
        internal static void AddMouseDelta(Vector2 d) => Mouse.current.delta.Set(d, true);
        internal static void AddScroll(Vector2 s) => Mouse.current.scroll.Set(s, true);

#pragma warning disable CA2255 // the engine's own hook-up, as the team's rules ask
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            Engine.FrameStarted += OnFrameStarted;
            Engine.Resetting += OnReset;
        }
#pragma warning restore CA2255

        private static void OnReset()
        {
            foreach (var a in devices.SelectMany(d => d.All()).OfType<AxisControl>()) a.pending = a.now = a.prev = 0;
            InputActionRebindingExtensions.RebindingOperation.Reset();
        }

        private static void OnFrameStarted()
        {
            foreach (var d in devices)
                foreach (var c in d.All()) c.Step();
            InputActionRebindingExtensions.RebindingOperation.Poll();
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal float pending, now, prev;
        private readonly bool _perFrame; // deltas: pending accumulates and is used up by one frame

        internal AxisControl(string name, string displayName, InputControl parent, bool perFrame = false)
            : base(name, displayName, parent) => _perFrame = perFrame;

        /// <summary>
        /// Returns the stored state as it is. Unity's ReadValue first runs the control's
        /// processors, such as clamp, invert or scale, which this stub does not have.
        /// </summary>
        public override float ReadValue() => now;
        internal override Vector2 Raw(bool prev) => new Vector2(prev ? this.prev : now, 0);

        internal override void Step()
        {
            prev = now;
            now = pending;
            if (_perFrame) pending = 0;
        }
    }

    public class ButtonControl : AxisControl
    {
        internal ButtonControl(string name, string displayName, InputControl parent) : base(name, displayName, parent) { }
        public bool isPressed => now >= 0.5f;
        public bool wasPressedThisFrame => now >= 0.5f && prev < 0.5f;
        public bool wasReleasedThisFrame => now < 0.5f && prev >= 0.5f;
    }

    public class Vector2Control : InputControl<Vector2>
    {
        public AxisControl x { get; }
        public AxisControl y { get; }

        internal Vector2Control(string name, string displayName, InputControl parent, bool perFrame) : base(name, displayName, parent)
        {
            x = new AxisControl("x", displayName + " Left/Right", this, perFrame);
            y = new AxisControl("y", displayName + " Up/Down", this, perFrame);
        }

        public override Vector2 ReadValue() => new Vector2(x.now, y.now);
        internal override Vector2 Raw(bool prev) => prev ? new Vector2(x.prev, y.prev) : ReadValue();

        internal void Set(Vector2 v, bool add)
        {
            x.pending = add ? x.pending + v.x : v.x;
            y.pending = add ? y.pending + v.y : v.y;
        }
    }
}
