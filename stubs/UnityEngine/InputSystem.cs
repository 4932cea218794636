// Stand-in for the Unity engine: the Input System package (devices fed by the Player, actions with bindings).
// The Player and the tests feed a Keyboard and a Mouse through InputFeed; what is fed takes effect at the next
// InputSystem.Update (the start of the next frame, called by PlayerLoop.Step), which sets the controls' per-frame
// state (wasPressedThisFrame, mouse delta and scroll) and then fires the enabled actions' started/performed/canceled.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal float m_Value;
        internal Func<float> m_Read; // set for controls that read another control's state
        public override float ReadValue() => m_Read != null ? m_Read() : m_Value;
    }

    public class ButtonControl : AxisControl
    {
        public static float s_GlobalDefaultButtonPressPoint = 0.5f;
        internal int m_PressedIn = -1, m_ReleasedIn = -1;
        internal List<ButtonControl> m_Dependents; // synthetic buttons (shift, anyKey, press) reading this one
        public float pressPoint = -1f;
        public float pressPointOrDefault => pressPoint > 0f ? pressPoint : s_GlobalDefaultButtonPressPoint;
        public bool isPressed => ReadValue() >= pressPointOrDefault;
        public bool wasPressedThisFrame => m_PressedIn == InputSystem.s_UpdateCount;
        public bool wasReleasedThisFrame => m_ReleasedIn == InputSystem.s_UpdateCount;
        public bool IsValueConsideredPressed(float value) => value >= pressPointOrDefault;

        internal void Set(bool down)
        {
            if (m_Read != null || isPressed == down) return;
            var before = m_Dependents?.Select(d => d.isPressed).ToArray();
            m_Value = down ? 1f : 0f;
            Mark(down);
            for (int i = 0; before != null && i < before.Length; i++)
                if (m_Dependents[i].isPressed != before[i]) m_Dependents[i].Mark(!before[i]);
        }
        internal void Mark(bool down) { if (down) m_PressedIn = InputSystem.s_UpdateCount; else m_ReleasedIn = InputSystem.s_UpdateCount; }
        internal void Clear() { if (m_Read == null) m_Value = 0f; m_PressedIn = m_ReleasedIn = -1; }
        internal static ButtonControl Synthetic(Func<float> read, params ButtonControl[] sources)
        {
            var b = new ButtonControl { m_Read = read };
            foreach (var s in sources) (s.m_Dependents ??= new List<ButtonControl>()).Add(b);
            return b;
        }
    }

    public class KeyControl : ButtonControl
    {
        public Key keyCode { get; internal set; }
        public int scanCode => (int)keyCode;
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 m_Value;
        public AxisControl x { get; }
        public AxisControl y { get; }
        public Vector2Control()
        {
            x = AddChild(new AxisControl { m_Read = () => m_Value.x }, "x");
            y = AddChild(new AxisControl { m_Read = () => m_Value.y }, "y");
        }
        public override Vector2 ReadValue() => m_Value;
        public override float EvaluateMagnitude() => m_Value.magnitude;
        internal override bool isVector => true;
        internal override Vector2 ReadVector() => m_Value;
    }

    /// <summary>A per-frame movement (mouse delta, scroll), with its four directions as axes.</summary>
    public class DeltaControl : Vector2Control
    {
        public AxisControl up { get; }
        public AxisControl down { get; }
        public AxisControl left { get; }
        public AxisControl right { get; }
        public DeltaControl()
        {
            up = AddChild(new AxisControl { m_Read = () => Mathf.Max(0f, m_Value.y) }, "up");
            down = AddChild(new AxisControl { m_Read = () => Mathf.Max(0f, -m_Value.y) }, "down");
            left = AddChild(new AxisControl { m_Read = () => Mathf.Max(0f, -m_Value.x) }, "left");
            right = AddChild(new AxisControl { m_Read = () => Mathf.Max(0f, m_Value.x) }, "right");
        }
    }
}

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals, A,
        B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7,
        Digit8, Digit9, Digit0, LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock, NumLock, PrintScreen,
        ScrollLock, Pause, NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals, Numpad0,
        Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftWindows = LeftMeta, LeftApple = LeftMeta, LeftCommand = LeftMeta, RightWindows = RightMeta, RightApple = RightMeta,
        RightCommand = RightMeta, AltGr = RightAlt,
    }

    public enum InputActionType { Value, Button, PassThrough }
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    // ------------------------------------------------------------------ controls and devices

    public abstract class InputControl
    {
        internal string m_Name;
        internal InputDevice m_Device;
        internal InputControl m_Parent;
        internal readonly List<InputControl> m_Children = new List<InputControl>();

        public string name => m_Name;
        public string displayName { get; internal set; }
        public string shortDisplayName => displayName;
        public string path => m_Parent == null ? "/" + m_Name : m_Parent.path + "/" + m_Name;
        public InputDevice device => m_Device;
        public InputControl parent => m_Parent;
        public IReadOnlyList<InputControl> children => m_Children;
        public bool synthetic { get; internal set; }
        public abstract Type valueType { get; }
        public abstract object ReadValueAsObject();
        public virtual float EvaluateMagnitude() => Math.Abs(ReadVector().x);
        public float magnitude => EvaluateMagnitude();
        public bool IsActuated(float threshold = 0f) { float m = EvaluateMagnitude(); return threshold == 0f ? m > 0f : m >= threshold; }
        public InputControl this[string path] => TryGetChildControl(path) ?? throw new KeyNotFoundException($"Cannot find control '{path}' as child of '{this}'");
        public InputControl TryGetChildControl(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            var dev = m_Device ?? this as InputDevice;
            return dev?.Lookup(ReferenceEquals(dev, this) ? path : RelativePath + "/" + path);
        }
        public TControl TryGetChildControl<TControl>(string path) where TControl : InputControl => TryGetChildControl(path) as TControl;
        public override string ToString() => $"{GetType().Name}:{path}";

        internal string RelativePath => m_Parent == null || m_Parent is InputDevice ? m_Name : m_Parent.RelativePath + "/" + m_Name;
        internal virtual bool isVector => false;
        internal abstract Vector2 ReadVector();
        internal T AddChild<T>(T child, string childName, string display = null) where T : InputControl
        {
            child.m_Name = childName;
            child.displayName = display ?? (childName.Length > 0 ? char.ToUpperInvariant(childName[0]) + childName.Substring(1) : childName);
            child.m_Parent = this;
            m_Children.Add(child);
            return child;
        }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
        public TValue value => ReadValue();
        public TValue ReadDefaultValue() => default;
        public override Type valueType => typeof(TValue);
        public override object ReadValueAsObject() => ReadValue();
        internal override Vector2 ReadVector() => ReadValue() is float f ? new Vector2(f, 0f) : Vector2.zero;
    }

    public abstract class InputDevice : InputControl
    {
        static int s_NextId = 1;
        readonly Dictionary<string, InputControl> m_ByPath = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);
        readonly List<InputControl> m_All = new List<InputControl>();
        internal int m_LastUpdate = -1;

        protected InputDevice(string deviceName) { m_Name = deviceName; displayName = deviceName; deviceId = s_NextId++; }
        public int deviceId { get; }
        public bool added => true;
        public bool enabled => true;
        public bool native => false;
        public bool wasUpdatedThisFrame => m_LastUpdate == InputSystem.s_UpdateCount;
        public double lastUpdateTime { get; internal set; }
        public IReadOnlyList<InputControl> allControls => m_All;
        public override Type valueType => typeof(byte[]);
        public override object ReadValueAsObject() => null;
        internal override Vector2 ReadVector() => Vector2.zero;
        public virtual void MakeCurrent() { }

        /// <summary>Adds a control (and its children) under the device.</summary>
        protected T Add<T>(T control, string controlName, string display = null) where T : InputControl
        {
            AddChild(control, controlName, display);
            Register(control);
            return control;
        }
        void Register(InputControl c)
        {
            c.m_Device = this;
            m_ByPath[c.RelativePath] = c;
            m_All.Add(c);
            foreach (var child in c.m_Children) Register(child);
        }
        internal virtual InputControl Lookup(string relativePath) => m_ByPath.TryGetValue(relativePath.Trim('/'), out var c) ? c : null;
        internal virtual void ResetState() { foreach (var c in m_All) if (c is ButtonControl b) b.Clear(); }
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current => InputSystem.s_Keyboard;
        public static IReadOnlyList<Keyboard> all => new[] { current };
        public const int KeyCount = (int)Key.F12;
        readonly KeyControl[] m_Keys = new KeyControl[KeyCount + 1];

        public Keyboard() : base("Keyboard")
        {
            foreach (Key k in Enum.GetValues(typeof(Key)))
            {
                if (k == Key.None || m_Keys[(int)k] != null) continue;
                string n = k == Key.LeftMeta ? "leftMeta" : k == Key.RightMeta ? "rightMeta" : k == Key.RightAlt ? "rightAlt" : k.ToString();
                n = char.ToLowerInvariant(n[0]) + n.Substring(1);
                m_Keys[(int)k] = Add(new KeyControl { keyCode = k }, n, Display(k));
            }
            var keys = m_Keys.Where(x => x != null).ToArray();
            anyKey = Add(ButtonControl.Synthetic(() => keys.Any(x => x.m_Value >= 0.5f) ? 1f : 0f, keys), "anyKey", "Any Key");
            shiftKey = Add(Either(Key.LeftShift, Key.RightShift), "shift", "Shift");
            ctrlKey = Add(Either(Key.LeftCtrl, Key.RightCtrl), "ctrl", "Control");
            altKey = Add(Either(Key.LeftAlt, Key.RightAlt), "alt", "Alt");
        }
        ButtonControl Either(Key a, Key b) { var ka = this[a]; var kb = this[b]; return ButtonControl.Synthetic(() => Mathf.Max(ka.m_Value, kb.m_Value), ka, kb); }
        static string Display(Key k)
        {
            string s = k.ToString();
            if (s.StartsWith("Digit")) return s.Substring(5);
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++) { if (i > 0 && char.IsUpper(s[i]) && !char.IsUpper(s[i - 1])) sb.Append(' '); sb.Append(s[i]); }
            return sb.ToString();
        }
        internal override InputControl Lookup(string relativePath)
            => base.Lookup(relativePath) ?? (Enum.TryParse(relativePath.Trim('/'), true, out Key k) && k != Key.None ? this[k] : null);

        public KeyControl this[Key key] => key > Key.None && (int)key <= KeyCount ? m_Keys[(int)key] : throw new ArgumentOutOfRangeException(nameof(key));
        public IReadOnlyList<KeyControl> allKeys => m_Keys.Where(k => k != null).ToArray();
        public ButtonControl anyKey { get; }
        public ButtonControl shiftKey { get; }
        public ButtonControl ctrlKey { get; }
        public ButtonControl altKey { get; }
        public event Action<char> onTextInput;
        public KeyControl spaceKey => this[Key.Space]; public KeyControl enterKey => this[Key.Enter]; public KeyControl tabKey => this[Key.Tab];
        public KeyControl backquoteKey => this[Key.Backquote]; public KeyControl quoteKey => this[Key.Quote];
        public KeyControl semicolonKey => this[Key.Semicolon]; public KeyControl commaKey => this[Key.Comma];
        public KeyControl periodKey => this[Key.Period]; public KeyControl slashKey => this[Key.Slash];
        public KeyControl backslashKey => this[Key.Backslash]; public KeyControl leftBracketKey => this[Key.LeftBracket];
        public KeyControl rightBracketKey => this[Key.RightBracket]; public KeyControl minusKey => this[Key.Minus];
        public KeyControl equalsKey => this[Key.Equals]; public KeyControl aKey => this[Key.A]; public KeyControl bKey => this[Key.B];
        public KeyControl cKey => this[Key.C]; public KeyControl dKey => this[Key.D]; public KeyControl eKey => this[Key.E];
        public KeyControl fKey => this[Key.F]; public KeyControl gKey => this[Key.G]; public KeyControl hKey => this[Key.H];
        public KeyControl iKey => this[Key.I]; public KeyControl jKey => this[Key.J]; public KeyControl kKey => this[Key.K];
        public KeyControl lKey => this[Key.L]; public KeyControl mKey => this[Key.M]; public KeyControl nKey => this[Key.N];
        public KeyControl oKey => this[Key.O]; public KeyControl pKey => this[Key.P]; public KeyControl qKey => this[Key.Q];
        public KeyControl rKey => this[Key.R]; public KeyControl sKey => this[Key.S]; public KeyControl tKey => this[Key.T];
        public KeyControl uKey => this[Key.U]; public KeyControl vKey => this[Key.V]; public KeyControl wKey => this[Key.W];
        public KeyControl xKey => this[Key.X]; public KeyControl yKey => this[Key.Y]; public KeyControl zKey => this[Key.Z];
        public KeyControl digit1Key => this[Key.Digit1]; public KeyControl digit2Key => this[Key.Digit2];
        public KeyControl digit3Key => this[Key.Digit3]; public KeyControl digit4Key => this[Key.Digit4];
        public KeyControl digit5Key => this[Key.Digit5]; public KeyControl digit6Key => this[Key.Digit6];
        public KeyControl digit7Key => this[Key.Digit7]; public KeyControl digit8Key => this[Key.Digit8];
        public KeyControl digit9Key => this[Key.Digit9]; public KeyControl digit0Key => this[Key.Digit0];
        public KeyControl leftShiftKey => this[Key.LeftShift]; public KeyControl rightShiftKey => this[Key.RightShift];
        public KeyControl leftAltKey => this[Key.LeftAlt]; public KeyControl rightAltKey => this[Key.RightAlt];
        public KeyControl leftCtrlKey => this[Key.LeftCtrl]; public KeyControl rightCtrlKey => this[Key.RightCtrl];
        public KeyControl leftMetaKey => this[Key.LeftMeta]; public KeyControl rightMetaKey => this[Key.RightMeta];
        public KeyControl contextMenuKey => this[Key.ContextMenu]; public KeyControl escapeKey => this[Key.Escape];
        public KeyControl leftArrowKey => this[Key.LeftArrow]; public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl upArrowKey => this[Key.UpArrow]; public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl backspaceKey => this[Key.Backspace]; public KeyControl pageDownKey => this[Key.PageDown];
        public KeyControl pageUpKey => this[Key.PageUp]; public KeyControl homeKey => this[Key.Home]; public KeyControl endKey => this[Key.End];
        public KeyControl insertKey => this[Key.Insert]; public KeyControl deleteKey => this[Key.Delete];
        public KeyControl capsLockKey => this[Key.CapsLock]; public KeyControl numLockKey => this[Key.NumLock];
        public KeyControl printScreenKey => this[Key.PrintScreen]; public KeyControl scrollLockKey => this[Key.ScrollLock];
        public KeyControl pauseKey => this[Key.Pause]; public KeyControl numpadEnterKey => this[Key.NumpadEnter];
        public KeyControl numpadDivideKey => this[Key.NumpadDivide]; public KeyControl numpadMultiplyKey => this[Key.NumpadMultiply];
        public KeyControl numpadPlusKey => this[Key.NumpadPlus]; public KeyControl numpadMinusKey => this[Key.NumpadMinus];
        public KeyControl numpadPeriodKey => this[Key.NumpadPeriod]; public KeyControl numpadEqualsKey => this[Key.NumpadEquals];
        public KeyControl numpad0Key => this[Key.Numpad0]; public KeyControl numpad1Key => this[Key.Numpad1];
        public KeyControl numpad2Key => this[Key.Numpad2]; public KeyControl numpad3Key => this[Key.Numpad3];
        public KeyControl numpad4Key => this[Key.Numpad4]; public KeyControl numpad5Key => this[Key.Numpad5];
        public KeyControl numpad6Key => this[Key.Numpad6]; public KeyControl numpad7Key => this[Key.Numpad7];
        public KeyControl numpad8Key => this[Key.Numpad8]; public KeyControl numpad9Key => this[Key.Numpad9]; public KeyControl f1Key => this[Key.F1];
        public KeyControl f2Key => this[Key.F2]; public KeyControl f3Key => this[Key.F3]; public KeyControl f4Key => this[Key.F4];
        public KeyControl f5Key => this[Key.F5]; public KeyControl f6Key => this[Key.F6]; public KeyControl f7Key => this[Key.F7];
        public KeyControl f8Key => this[Key.F8]; public KeyControl f9Key => this[Key.F9]; public KeyControl f10Key => this[Key.F10];
        public KeyControl f11Key => this[Key.F11]; public KeyControl f12Key => this[Key.F12]; public KeyControl leftWindowsKey => this[Key.LeftMeta];
        public KeyControl rightWindowsKey => this[Key.RightMeta]; public KeyControl leftAppleKey => this[Key.LeftMeta];
        public KeyControl rightAppleKey => this[Key.RightMeta]; public KeyControl leftCommandKey => this[Key.LeftMeta];
        public KeyControl rightCommandKey => this[Key.RightMeta];
    }

    public class Pointer : InputDevice
    {
        public static Pointer current => InputSystem.s_Mouse;
        public Vector2Control position { get; }
        public DeltaControl delta { get; }
        public ButtonControl press { get; protected set; }
        protected Pointer(string deviceName) : base(deviceName)
        {
            position = Add(new Vector2Control(), "position", "Position");
            delta = Add(new DeltaControl(), "delta", "Delta");
        }
    }

    public class Mouse : Pointer
    {
        public static new Mouse current => InputSystem.s_Mouse;
        public static IReadOnlyList<Mouse> all => new[] { current };
        public DeltaControl scroll { get; }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        public ButtonControl forwardButton { get; }
        public ButtonControl backButton { get; }

        public Mouse() : base("Mouse")
        {
            scroll = Add(new DeltaControl(), "scroll", "Scroll");
            leftButton = Add(new ButtonControl(), "leftButton", "Left Button");
            rightButton = Add(new ButtonControl(), "rightButton", "Right Button");
            middleButton = Add(new ButtonControl(), "middleButton", "Middle Button");
            forwardButton = Add(new ButtonControl(), "forwardButton", "Forward");
            backButton = Add(new ButtonControl(), "backButton", "Back");
            var left = leftButton;
            press = Add(ButtonControl.Synthetic(() => left.m_Value, left), "press", "Press");
            position.m_Value = Centre;
        }

        /// <summary>Moves the pointer at once (clamped to the screen).</summary>
        public void WarpCursorPosition(Vector2 position) => this.position.m_Value = Clamp(position);

        internal static Vector2 Centre => new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
        internal static Vector2 Clamp(Vector2 p) => new Vector2(Mathf.Clamp(p.x, 0f, Screen.width), Mathf.Clamp(p.y, 0f, Screen.height));
        internal override void ResetState()
        {
            base.ResetState();
            position.m_Value = Centre;
            delta.m_Value = scroll.m_Value = Vector2.zero;
        }
    }

    // ------------------------------------------------------------------ feeding and update

    /// <summary>How the Player and the tests feed the devices. What is fed takes effect at the next InputSystem.Update.</summary>
    public static class InputFeed
    {
        /// <summary>Presses or releases a key.</summary>
        public static void SetKey(Key key, bool down)
        {
            var k = Keyboard.current[key];
            InputSystem.Queue(k, () => { k.Set(down); InputSystem.s_Keyboard.m_LastUpdate = InputSystem.s_UpdateCount; });
        }

        /// <summary>Presses or releases a key by name ("w", "escape", "space", "leftShift", "up", "1" ...; any case). False for an unknown name.</summary>
        public static bool SetKey(string keyName, bool down)
        {
            if (!TryParseKey(keyName, out var key)) return false;
            SetKey(key, down);
            return true;
        }

        /// <summary>Reads a key name: a Key name or Unity's control name (any case), a digit, or esc/return/shift/ctrl/alt/up/down/left/right.</summary>
        public static bool TryParseKey(string keyName, out Key key)
        {
            key = Key.None;
            if (string.IsNullOrWhiteSpace(keyName)) return false;
            string n = keyName.Trim().ToLowerInvariant();
            if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') n = "digit" + n;
            switch (n)
            {
                case "esc": key = Key.Escape; return true;
                case "return": key = Key.Enter; return true;
                case "shift": key = Key.LeftShift; return true;
                case "ctrl": case "control": key = Key.LeftCtrl; return true;
                case "alt": key = Key.LeftAlt; return true;
                case "up": key = Key.UpArrow; return true;
                case "down": key = Key.DownArrow; return true;
                case "left": key = Key.LeftArrow; return true;
                case "right": key = Key.RightArrow; return true;
                case "del": key = Key.Delete; return true;
            }
            return Enum.TryParse(n, true, out key) && key != Key.None && Enum.IsDefined(typeof(Key), key) && !int.TryParse(n, out _);
        }

        /// <summary>Moves the mouse: adds to the coming frame's delta and moves the position (clamped to the screen).</summary>
        public static void MoveMouse(Vector2 delta)
        {
            var m = Mouse.current;
            InputSystem.Queue(null, () => { m.delta.m_Value += delta; m.position.m_Value = Mouse.Clamp(m.position.m_Value + delta); m.m_LastUpdate = InputSystem.s_UpdateCount; });
        }

        /// <summary>Puts the pointer at a screen position (pixels, bottom-left origin; clamped to the screen). Adds no delta.</summary>
        public static void SetMousePosition(Vector2 position)
        {
            var m = Mouse.current;
            InputSystem.Queue(null, () => { m.position.m_Value = Mouse.Clamp(position); m.m_LastUpdate = InputSystem.s_UpdateCount; });
        }

        /// <summary>Presses or releases a mouse button: 0 left, 1 right, 2 middle, 3 forward, 4 back.</summary>
        public static void SetMouseButton(int button, bool down)
        {
            var m = Mouse.current;
            var b = button switch
            {
                0 => m.leftButton, 1 => m.rightButton, 2 => m.middleButton, 3 => m.forwardButton, 4 => m.backButton,
                _ => throw new ArgumentOutOfRangeException(nameof(button), button, "Mouse buttons are 0 (left), 1 (right), 2 (middle), 3, 4."),
            };
            InputSystem.Queue(b, () => { b.Set(down); m.m_LastUpdate = InputSystem.s_UpdateCount; });
        }

        /// <summary>Turns the wheel: adds to the coming frame's scroll (y positive = up; Unity reports 120 per notch on Windows).</summary>
        public static void Scroll(Vector2 delta)
        {
            var m = Mouse.current;
            InputSystem.Queue(null, () => { m.scroll.m_Value += delta; m.m_LastUpdate = InputSystem.s_UpdateCount; });
        }

        /// <summary>At once: drops what was fed and not yet applied, releases every key and button, centres the mouse.</summary>
        public static void Reset()
        {
            InputSystem.s_Pending.Clear();
            InputSystem.s_Keyboard.ResetState();
            InputSystem.s_Mouse.ResetState();
        }
    }

    public static class InputSystem
    {
        internal static int s_UpdateCount;
        internal static readonly Keyboard s_Keyboard;
        internal static readonly Mouse s_Mouse;
        internal static readonly List<(ButtonControl button, Action apply)> s_Pending = new List<(ButtonControl, Action)>();
        internal static readonly List<InputAction> s_Enabled = new List<InputAction>();

        static InputSystem()
        {
            s_Keyboard = new Keyboard();
            s_Mouse = new Mouse();
            PlayerLoop.ResetHooks += OnReset;
        }

        public static string version => "1.11.2";
        public static IReadOnlyList<InputDevice> devices => new InputDevice[] { s_Keyboard, s_Mouse };
        public static event Action onBeforeUpdate;
        public static event Action onAfterUpdate;

        public static TDevice GetDevice<TDevice>() where TDevice : InputDevice => devices.OfType<TDevice>().FirstOrDefault();
        public static InputDevice GetDevice(string nameOrLayout) => devices.FirstOrDefault(d => string.Equals(d.name, nameOrLayout, StringComparison.OrdinalIgnoreCase));
        public static InputControl FindControl(string path) => Bindings.Resolve(path);
        public static List<InputAction> ListEnabledActions() => new List<InputAction>(s_Enabled);
        public static int ListEnabledActions(List<InputAction> actions) { actions.AddRange(s_Enabled); return s_Enabled.Count; }

        internal static void Queue(ButtonControl button, Action apply) => s_Pending.Add((button, apply));

        /// <summary>The start of a frame: applies what was fed since the last update, then fires the enabled actions' callbacks.</summary>
        public static void Update()
        {
            s_UpdateCount++;
            onBeforeUpdate?.Invoke();
            s_Mouse.delta.m_Value = Vector2.zero;
            s_Mouse.scroll.m_Value = Vector2.zero;
            var pending = s_Pending.ToArray();
            s_Pending.Clear();
            var touched = new HashSet<ButtonControl>();
            foreach (var (button, apply) in pending)
            {
                // A button going down and up within one frame: the actions see both changes, in order.
                if (button != null && !touched.Add(button)) { EvaluateActions(); touched.Clear(); touched.Add(button); }
                apply();
            }
            if (Cursor.lockState == CursorLockMode.Locked) s_Mouse.position.m_Value = Mouse.Centre;
            EvaluateActions();
            onAfterUpdate?.Invoke();
        }

        static void EvaluateActions()
        {
            foreach (var a in s_Enabled.ToArray()) if (a.enabled) a.Evaluate();
        }

        static void OnReset()
        {
            foreach (var a in s_Enabled.ToArray()) a.DisableSilently();
            s_Enabled.Clear();
            InputFeed.Reset();
        }
    }

    // ------------------------------------------------------------------ actions

    public struct InputBinding
    {
        public string name { get; set; }
        public string id { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string interactions { get; set; }
        public string processors { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public string effectivePath => overridePath ?? path;
        public InputBinding(string path, string action = null, string groups = null, string processors = null, string interactions = null, string name = null)
        {
            this.path = path; this.action = action; this.groups = groups; this.processors = processors; this.interactions = interactions; this.name = name;
            id = Guid.NewGuid().ToString(); overridePath = null; isComposite = isPartOfComposite = false;
        }
        public override string ToString() => (isPartOfComposite ? name + ":" : "") + effectivePath;
    }

    public interface IInputInteraction { }

    public sealed class InputAction : IDisposable
    {
        internal readonly List<InputBinding> m_Bindings = new List<InputBinding>();
        InputControl[] m_Resolved; // per binding, null when not resolved yet
        bool m_Enabled, m_Down, m_Blocked, m_IsVec;
        InputActionPhase m_Phase = InputActionPhase.Disabled;
        Vector2 m_Value;
        float m_Magnitude;
        InputControl m_ActiveControl;
        int m_PressedIn = -1, m_ReleasedIn = -1, m_PerformedIn = -1;
        double m_StartTime;

        public InputAction(string name = null, InputActionType type = default, string binding = null, string interactions = null,
            string processors = null, string expectedControlType = null)
        {
            this.name = name; this.type = type; this.interactions = interactions; this.processors = processors;
            this.expectedControlType = expectedControlType;
            if (!string.IsNullOrEmpty(binding)) this.AddBinding(binding);
        }

        public string name { get; }
        public InputActionType type { get; }
        public Guid id { get; internal set; } = Guid.NewGuid();
        public string expectedControlType { get; set; }
        public string interactions { get; }
        public string processors { get; }
        public bool wantsInitialStateCheck { get; set; }
        public InputActionMap actionMap { get; internal set; }
        public IReadOnlyList<InputBinding> bindings => m_Bindings;
        public IReadOnlyList<InputControl> controls { get { Resolve(); return m_Resolved.Where(c => c != null).Distinct().ToArray(); } }
        public InputControl activeControl => m_Enabled && m_Phase != InputActionPhase.Waiting ? m_ActiveControl : null;
        public InputActionPhase phase => m_Phase;
        public bool enabled => m_Enabled;
        public bool inProgress => m_Phase == InputActionPhase.Started || m_Phase == InputActionPhase.Performed;
        public bool triggered => WasPerformedThisFrame();

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void Enable()
        {
            if (m_Enabled) return;
            m_Enabled = true;
            InputSystem.s_Enabled.Add(this);
            m_Phase = InputActionPhase.Waiting;
            Compute(out var v, out _, out float mag, out _);
            m_Down = mag >= ButtonControl.s_GlobalDefaultButtonPressPoint;
            // Value actions (and those asking for it) look at the controls' current state at the next update.
            bool check = type == InputActionType.Value || wantsInitialStateCheck;
            m_Value = check ? Vector2.zero : v;
            m_Blocked = !check && type == InputActionType.Button && mag > 0f;
            if (check) m_Down = false;
        }

        /// <summary>Stops listening; an action in progress is canceled first (its canceled callbacks run).</summary>
        public void Disable()
        {
            if (!m_Enabled) return;
            bool active = inProgress;
            DisableSilently();
            if (active) Fire(InputActionPhase.Canceled, InputActionPhase.Disabled);
        }

        internal void DisableSilently()
        {
            m_Enabled = false;
            InputSystem.s_Enabled.Remove(this);
            m_Phase = InputActionPhase.Disabled;
            m_Value = Vector2.zero; m_Magnitude = 0f; m_Down = m_Blocked = false; m_ActiveControl = null;
        }

        public void Dispose() => Disable();
        public void Reset() { if (m_Enabled) { Disable(); Enable(); } }

        public TValue ReadValue<TValue>() where TValue : struct => m_Enabled ? Convert<TValue>(m_Value, m_IsVec, m_ActiveControl, this) : default;
        public object ReadValueAsObject() => !m_Enabled || m_Magnitude == 0f ? null : m_IsVec ? (object)m_Value : m_Value.x;
        public float GetControlMagnitude() => m_Enabled ? m_Magnitude : 0f;
        public bool IsPressed() => m_Enabled && m_Down;
        public bool IsInProgress() => inProgress;
        public bool WasPressedThisFrame() => m_Enabled && m_PressedIn == InputSystem.s_UpdateCount;
        public bool WasReleasedThisFrame() => m_ReleasedIn == InputSystem.s_UpdateCount;
        public bool WasPerformedThisFrame() => m_Enabled && m_PerformedIn == InputSystem.s_UpdateCount;

        public override string ToString()
        {
            string n = actionMap != null ? actionMap.name + "/" + name : name ?? "<Unnamed>";
            return m_Bindings.Count == 0 ? n : n + "[" + string.Join(",", m_Bindings.Where(b => !b.isComposite).Select(b => b.effectivePath)) + "]";
        }

        internal void BindingsChanged() => m_Resolved = null;

        void Resolve()
        {
            if (m_Resolved != null && m_Resolved.Length == m_Bindings.Count) return;
            m_Resolved = m_Bindings.Select(b => b.isComposite ? null : Bindings.Resolve(b.effectivePath)).ToArray();
        }

        /// <summary>The action's value now: the bound control (or composite) actuated the most.</summary>
        void Compute(out Vector2 value, out bool isVec, out float magnitude, out InputControl control)
        {
            Resolve();
            value = Vector2.zero; magnitude = 0f; control = null;
            isVec = expectedControlType == "Vector2" || expectedControlType == "Dpad";
            for (int i = 0; i < m_Bindings.Count; i++)
            {
                var b = m_Bindings[i];
                if (b.isPartOfComposite) continue;
                Vector2 v; bool vec; InputControl c;
                if (b.isComposite)
                {
                    int end = i + 1;
                    while (end < m_Bindings.Count && m_Bindings[end].isPartOfComposite) end++;
                    Bindings.Composite(b.effectivePath, m_Bindings.GetRange(i + 1, end - i - 1), m_Resolved.Skip(i + 1).Take(end - i - 1).ToArray(), out v, out vec, out c);
                }
                else
                {
                    c = m_Resolved[i];
                    if (c == null) continue;
                    v = c.ReadVector(); vec = c.isVector;
                }
                if (vec) isVec = true;
                v = Bindings.Process(b.processors, v, vec);
                float mag = vec ? v.magnitude : Math.Abs(v.x);
                if (mag > magnitude) { magnitude = mag; value = v; control = c; }
            }
            value = Bindings.Process(processors, value, isVec);
            magnitude = isVec ? value.magnitude : Math.Abs(value.x);
        }

        /// <summary>Called by InputSystem.Update: works out the phase changes since the last look and fires the callbacks.</summary>
        internal void Evaluate()
        {
            Compute(out var v, out bool vec, out float mag, out var ctrl);
            int upd = InputSystem.s_UpdateCount;
            bool down = mag >= ButtonControl.s_GlobalDefaultButtonPressPoint;
            if (down != m_Down) { if (down) m_PressedIn = upd; else m_ReleasedIn = upd; m_Down = down; }
            bool changed = v.x != m_Value.x || v.y != m_Value.y;
            m_Value = v; m_IsVec = vec; m_Magnitude = mag;
            if (mag > 0f) m_ActiveControl = ctrl;
            const InputActionPhase W = InputActionPhase.Waiting, S = InputActionPhase.Started, P = InputActionPhase.Performed, C = InputActionPhase.Canceled;
            switch (type)
            {
                case InputActionType.Button:
                    if (m_Blocked) { if (mag <= 0f) m_Blocked = false; return; }
                    if (m_Phase == W && mag > 0f && !Fire(S, S)) return;
                    if (m_Phase == S && down && !Fire(P, P)) return;
                    if ((m_Phase == S || m_Phase == P) && mag <= 0f) Fire(C, W);
                    break;
                case InputActionType.Value:
                    if (mag > 0f)
                    {
                        if (m_Phase == W) { if (Fire(S, S)) Fire(P, S); }
                        else if (changed) Fire(P, S);
                    }
                    else if (m_Phase != W) Fire(C, W);
                    break;
                default:
                    if (changed) Fire(P, P);
                    break;
            }
        }

        /// <summary>Runs one phase's callbacks; false when a callback disabled or reset the action.</summary>
        bool Fire(InputActionPhase ph, InputActionPhase after)
        {
            m_Phase = ph;
            if (ph == InputActionPhase.Started) m_StartTime = Time.realtimeSinceStartup;
            if (ph == InputActionPhase.Performed) m_PerformedIn = InputSystem.s_UpdateCount;
            var ctx = new CallbackContext(this, ph, ph == InputActionPhase.Canceled ? Vector2.zero : m_Value, m_IsVec, m_ActiveControl, m_StartTime);
            Invoke(ph == InputActionPhase.Started ? started : ph == InputActionPhase.Performed ? performed : canceled, ctx);
            Invoke(actionMap?.m_ActionTriggered, ctx);
            if (m_Phase != ph) return false;
            m_Phase = after;
            return m_Enabled || after == InputActionPhase.Disabled;
        }

        static void Invoke(Action<CallbackContext> handlers, CallbackContext ctx)
        {
            if (handlers == null) return;
            foreach (Action<CallbackContext> h in handlers.GetInvocationList())
            {
                try { h(ctx); }
                catch (Exception e)
                {
                    Debug.LogError($"{e.GetType().Name} while executing '{ctx.phase.ToString().ToLowerInvariant()}' callbacks of '{ctx.action}'");
                    Debug.LogException(e);
                }
            }
        }

        internal static TValue Convert<TValue>(Vector2 v, bool vec, InputControl control, InputAction action) where TValue : struct
        {
            if (v.x == 0f && v.y == 0f) return default;
            var t = typeof(TValue);
            if (vec && t == typeof(Vector2)) return (TValue)(object)v;
            if (!vec && t == typeof(float)) return (TValue)(object)v.x;
            if (!vec && t == typeof(double)) return (TValue)(object)(double)v.x;
            if (!vec && t == typeof(int)) return (TValue)(object)(int)v.x;
            throw new InvalidOperationException($"Cannot read value of type '{t.Name}' from control '{control?.path}' bound to action '{action}' " +
                $"(control is a '{control?.GetType().Name}' with value type '{(vec ? "Vector2" : "float")}')");
        }

        public struct CallbackContext
        {
            readonly InputAction m_Action;
            readonly InputActionPhase m_Phase;
            readonly Vector2 m_Value;
            readonly bool m_IsVec;
            readonly InputControl m_Control;
            readonly double m_Time, m_StartTime;

            internal CallbackContext(InputAction action, InputActionPhase phase, Vector2 value, bool isVec, InputControl control, double startTime)
            {
                m_Action = action; m_Phase = phase; m_Value = value; m_IsVec = isVec; m_Control = control;
                m_Time = Time.realtimeSinceStartup; m_StartTime = startTime;
            }

            public InputAction action => m_Action;
            public InputActionPhase phase => m_Phase;
            public bool started => m_Phase == InputActionPhase.Started;
            public bool performed => m_Phase == InputActionPhase.Performed;
            public bool canceled => m_Phase == InputActionPhase.Canceled;
            public InputControl control => m_Control;
            public IInputInteraction interaction => null;
            public double time => m_Time;
            public double startTime => m_StartTime;
            public double duration => m_Time - m_StartTime;
            public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(m_Value, m_IsVec, m_Control, m_Action);
            public object ReadValueAsObject() => m_Value.x == 0f && m_Value.y == 0f ? null : m_IsVec ? (object)m_Value : m_Value.x;
            public bool ReadValueAsButton() => (m_IsVec ? m_Value.magnitude : Math.Abs(m_Value.x)) >= ButtonControl.s_GlobalDefaultButtonPressPoint;
            public override string ToString() => $"{{ action={m_Action} phase={m_Phase} time={m_Time} control={m_Control} value={ReadValueAsObject()} }}";
        }
    }

    public sealed class InputActionMap : IEnumerable<InputAction>, IDisposable
    {
        internal readonly List<InputAction> m_Actions = new List<InputAction>();
        internal Action<InputAction.CallbackContext> m_ActionTriggered;

        public InputActionMap(string name = null) { this.name = name; }
        public string name { get; }
        public Guid id { get; internal set; } = Guid.NewGuid();
        public InputActionAsset asset { get; internal set; }
        public IReadOnlyList<InputAction> actions => m_Actions;
        public IReadOnlyList<InputBinding> bindings => m_Actions.SelectMany(a => a.m_Bindings).ToArray();
        public bool enabled => m_Actions.Any(a => a.enabled);
        /// <summary>Every callback of every action in the map.</summary>
        public event Action<InputAction.CallbackContext> actionTriggered { add => m_ActionTriggered += value; remove => m_ActionTriggered -= value; }

        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId) ?? throw new KeyNotFoundException($"Cannot find action '{actionNameOrId}' in '{this}'");
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            if (actionNameOrId == null) throw new ArgumentNullException(nameof(actionNameOrId));
            string n = actionNameOrId;
            int slash = n.IndexOf('/');
            if (slash >= 0)
            {
                if (!string.Equals(n.Substring(0, slash), name, StringComparison.OrdinalIgnoreCase)) n = null;
                else n = n.Substring(slash + 1);
            }
            var a = n == null ? null : m_Actions.FirstOrDefault(x => string.Equals(x.name, n, StringComparison.OrdinalIgnoreCase))
                ?? (Guid.TryParse(n, out var g) ? m_Actions.FirstOrDefault(x => x.id == g) : null);
            if (a == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in '{this}'", nameof(actionNameOrId));
            return a;
        }
        public bool Contains(InputAction action) => action != null && action.actionMap == this;
        public void Enable() { foreach (var a in m_Actions) a.Enable(); }
        public void Disable() { foreach (var a in m_Actions) a.Disable(); }
        public void Dispose() => Disable();
        public IEnumerator<InputAction> GetEnumerator() => m_Actions.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => asset != null ? asset.name + ":" + name : name ?? "<Unnamed Action Map>";
    }

    public class InputActionAsset : ScriptableObject, IEnumerable<InputAction>
    {
        internal readonly List<InputActionMap> m_Maps = new List<InputActionMap>();

        public IReadOnlyList<InputActionMap> actionMaps => m_Maps;
        public IReadOnlyList<InputBinding> bindings => m_Maps.SelectMany(m => m.bindings).ToArray();
        public bool enabled => m_Maps.Any(m => m.enabled);

        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId) ?? throw new KeyNotFoundException($"Cannot find action '{actionNameOrId}' in '{name}'");
        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            if (nameOrId == null) throw new ArgumentNullException(nameof(nameOrId));
            var m = m_Maps.FirstOrDefault(x => string.Equals(x.name, nameOrId, StringComparison.OrdinalIgnoreCase))
                ?? (Guid.TryParse(nameOrId, out var g) ? m_Maps.FirstOrDefault(x => x.id == g) : null);
            if (m == null && throwIfNotFound) throw new ArgumentException($"Cannot find action map '{nameOrId}' in '{name}'", nameof(nameOrId));
            return m;
        }
        /// <summary>"Map/Action", or an action name (first map that has it), or an id.</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            if (actionNameOrId == null) throw new ArgumentNullException(nameof(actionNameOrId));
            InputAction a = null;
            foreach (var m in m_Maps) if ((a = m.FindAction(actionNameOrId)) != null) break;
            if (a == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in '{name}'", nameof(actionNameOrId));
            return a;
        }
        public bool Contains(InputAction action) => action?.actionMap != null && action.actionMap.asset == this;
        public void Enable() { foreach (var m in m_Maps) m.Enable(); }
        public void Disable() { foreach (var m in m_Maps) m.Disable(); }
        public IEnumerator<InputAction> GetEnumerator() => m_Maps.SelectMany(m => m.m_Actions).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>Reads the .inputactions JSON (as the generated C# class embeds it).</summary>
        public static InputActionAsset FromJson(string json)
        {
            var asset = CreateInstance<InputActionAsset>();
            asset.LoadFromJson(json);
            return asset;
        }
        public void LoadFromJson(string json)
        {
            Disable();
            m_Maps.Clear();
            using var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            var root = doc.RootElement;
            name = Str(root, "name") ?? "";
            if (!root.TryGetProperty("maps", out var maps)) return;
            foreach (var m in maps.EnumerateArray())
            {
                var map = new InputActionMap(Str(m, "name"));
                if (Guid.TryParse(Str(m, "id"), out var mid)) map.id = mid;
                this.AddActionMap(map);
                if (m.TryGetProperty("actions", out var actions))
                    foreach (var a in actions.EnumerateArray())
                    {
                        Enum.TryParse(Str(a, "type") ?? "Value", true, out InputActionType type);
                        var action = map.AddAction(Str(a, "name"), type, null, Str(a, "interactions"), Str(a, "processors"), null, Str(a, "expectedControlType"));
                        if (Guid.TryParse(Str(a, "id"), out var aid)) action.id = aid;
                        action.wantsInitialStateCheck = a.TryGetProperty("initialStateCheck", out var isc) && isc.ValueKind == JsonValueKind.True;
                    }
                if (m.TryGetProperty("bindings", out var bindings))
                    foreach (var b in bindings.EnumerateArray())
                    {
                        var action = map.FindAction(Str(b, "action") ?? "");
                        if (action == null) continue;
                        action.m_Bindings.Add(new InputBinding(Str(b, "path"), action.name, Str(b, "groups"), Str(b, "processors"), Str(b, "interactions"), Str(b, "name"))
                        {
                            id = Str(b, "id") ?? Guid.NewGuid().ToString(),
                            isComposite = b.TryGetProperty("isComposite", out var ic) && ic.ValueKind == JsonValueKind.True,
                            isPartOfComposite = b.TryGetProperty("isPartOfComposite", out var ip) && ip.ValueKind == JsonValueKind.True,
                        });
                        action.BindingsChanged();
                    }
            }
        }
        static string Str(JsonElement e, string prop) => e.TryGetProperty(prop, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
    }

    /// <summary>Building actions in code, as Unity's extension methods do.</summary>
    public static class InputActionSetupExtensions
    {
        public static InputActionMap AddActionMap(this InputActionAsset asset, string name)
        {
            var map = new InputActionMap(name);
            asset.AddActionMap(map);
            return map;
        }
        public static void AddActionMap(this InputActionAsset asset, InputActionMap map)
        {
            if (map.asset != null) throw new InvalidOperationException($"Action map '{map}' is already part of an asset");
            if (asset.FindActionMap(map.name ?? "") != null) throw new InvalidOperationException($"An action map called '{map.name}' already exists in '{asset.name}'");
            map.asset = asset;
            asset.m_Maps.Add(map);
        }
        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default, string binding = null,
            string interactions = null, string processors = null, string groups = null, string expectedControlType = null)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Action must have a name", nameof(name));
            if (map.enabled) throw new InvalidOperationException($"Cannot add action '{name}' to map '{map}' while the map is enabled");
            if (map.FindAction(name) != null) throw new InvalidOperationException($"Cannot add action with duplicate name '{name}' to set '{map.name}'");
            var action = new InputAction(name, type, null, interactions, processors, expectedControlType) { actionMap = map };
            if (!string.IsNullOrEmpty(binding)) action.AddBinding(binding, groups: groups);
            map.m_Actions.Add(action);
            return action;
        }
        public static BindingSyntax AddBinding(this InputAction action, string path, string interactions = null, string processors = null, string groups = null)
        {
            action.m_Bindings.Add(new InputBinding(path, action.name, groups, processors, interactions));
            action.BindingsChanged();
            return new BindingSyntax(action, action.m_Bindings.Count - 1);
        }
        public static BindingSyntax AddBinding(this InputAction action, InputControl control) => action.AddBinding(control.path);
        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite, string interactions = null, string processors = null)
        {
            int paren = composite.IndexOf('(');
            action.m_Bindings.Add(new InputBinding(composite, action.name, null, processors, interactions, paren < 0 ? composite : composite.Substring(0, paren)) { isComposite = true });
            action.BindingsChanged();
            return new CompositeSyntax(action, action.m_Bindings.Count - 1);
        }

        public struct BindingSyntax
        {
            readonly InputAction m_Action;
            readonly int m_Index;
            internal BindingSyntax(InputAction action, int index) { m_Action = action; m_Index = index; }
            public bool valid => m_Action != null && m_Index >= 0 && m_Index < m_Action.m_Bindings.Count;
            public InputBinding binding => m_Action.m_Bindings[m_Index];
            BindingSyntax Change(Func<InputBinding, InputBinding> f) { m_Action.m_Bindings[m_Index] = f(m_Action.m_Bindings[m_Index]); m_Action.BindingsChanged(); return this; }
            public BindingSyntax WithName(string name) => Change(b => { b.name = name; return b; });
            public BindingSyntax WithPath(string path) => Change(b => { b.path = path; return b; });
            public BindingSyntax WithGroup(string group) => WithGroups(group);
            public BindingSyntax WithGroups(string groups) => Change(b => { b.groups = string.IsNullOrEmpty(b.groups) ? groups : b.groups + ";" + groups; return b; });
            public BindingSyntax WithProcessor(string processor) => WithProcessors(processor);
            public BindingSyntax WithProcessors(string processors) => Change(b => { b.processors = string.IsNullOrEmpty(b.processors) ? processors : b.processors + "," + processors; return b; });
            public BindingSyntax WithInteraction(string interaction) => WithInteractions(interaction);
            public BindingSyntax WithInteractions(string interactions) => Change(b => { b.interactions = string.IsNullOrEmpty(b.interactions) ? interactions : b.interactions + "," + interactions; return b; });
        }

        public struct CompositeSyntax
        {
            readonly InputAction m_Action;
            readonly int m_Index;
            internal CompositeSyntax(InputAction action, int index) { m_Action = action; m_Index = index; }
            public bool valid => m_Action != null;
            /// <summary>Adds a part ("Up", "Down", "Left", "Right"; "Negative"/"Positive"; "Modifier"/"Binding") bound to a path.</summary>
            public CompositeSyntax With(string name, string binding, string groups = null, string processors = null)
            {
                var list = m_Action.m_Bindings;
                int at = m_Index + 1;
                while (at < list.Count && list[at].isPartOfComposite) at++;
                list.Insert(at, new InputBinding(binding, m_Action.name, groups, processors, null, name) { isPartOfComposite = true });
                m_Action.BindingsChanged();
                return this;
            }
        }
    }

    /// <summary>Binding paths, composites and processors.</summary>
    static class Bindings
    {
        /// <summary>"&lt;Keyboard&gt;/w", "&lt;Mouse&gt;/scroll/y", "/Mouse/delta" ... to the control; null for devices the stand-in lacks (gamepads ...).</summary>
        internal static InputControl Resolve(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return null;
            path = path.Trim();
            string layout, rest;
            if (path.StartsWith("<"))
            {
                int e = path.IndexOf('>');
                if (e < 0) return null;
                layout = path.Substring(1, e - 1); rest = path.Substring(e + 1);
            }
            else if (path.StartsWith("/"))
            {
                int s = path.IndexOf('/', 1);
                layout = s < 0 ? path.Substring(1) : path.Substring(1, s - 1); rest = s < 0 ? "" : path.Substring(s);
            }
            else return null;
            int brace = layout.IndexOf('{');
            if (brace >= 0) layout = layout.Substring(0, brace);
            InputDevice dev = layout.ToLowerInvariant() switch
            {
                "keyboard" => InputSystem.s_Keyboard,
                "mouse" or "pointer" => InputSystem.s_Mouse,
                _ => null,
            };
            rest = rest.Trim('/');
            if (dev == null || rest.Length == 0) return null;
            return dev.Lookup(rest);
        }

        static (string name, Dictionary<string, string> args) Parse(string s)
        {
            var args = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            int p = s.IndexOf('(');
            if (p < 0) return (s.Trim(), args);
            foreach (var kv in s.Substring(p + 1).TrimEnd(')', ' ').Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = kv.Split('=', 2);
                args[parts[0].Trim()] = parts.Length > 1 ? parts[1].Trim() : "";
            }
            return (s.Substring(0, p).Trim(), args);
        }

        static float Num(Dictionary<string, string> args, string key, float def)
        {
            if (!args.TryGetValue(key, out var s)) return def;
            if (bool.TryParse(s, out var b)) return b ? 1f : 0f;
            return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : def;
        }

        /// <summary>Applies a processor list such as "scaleVector2(x=0.1,y=0.1),invertVector2(invertX=false)".</summary>
        internal static Vector2 Process(string processors, Vector2 v, bool vec)
        {
            if (string.IsNullOrWhiteSpace(processors)) return v;
            int depth = 0, start = 0;
            for (int i = 0; i <= processors.Length; i++)
            {
                char ch = i < processors.Length ? processors[i] : ',';
                if (ch == '(') depth++;
                else if (ch == ')') depth--;
                else if (ch == ',' && depth == 0)
                {
                    v = Apply(processors.Substring(start, i - start), v, vec);
                    start = i + 1;
                }
            }
            return v;
        }

        static Vector2 Apply(string processor, Vector2 v, bool vec)
        {
            var (name, a) = Parse(processor);
            switch (name.ToLowerInvariant())
            {
                case "scale": return v * Num(a, "factor", 1f);
                case "scalevector2": return new Vector2(v.x * Num(a, "x", 1f), v.y * Num(a, "y", 1f));
                case "invert": return -v;
                case "invertvector2": return new Vector2(Num(a, "invertX", 1f) != 0f ? -v.x : v.x, Num(a, "invertY", 1f) != 0f ? -v.y : v.y);
                case "normalizevector2": return v.normalized;
                case "clamp": return new Vector2(Mathf.Clamp(v.x, Num(a, "min", 0f), Num(a, "max", 0f)), v.y);
                default: return v; // deadzones and the like do nothing to keys and a mouse
            }
        }

        /// <summary>2DVector / Dpad (Up, Down, Left, Right), 1DAxis (Negative, Positive), OneModifier / ButtonWithOneModifier.</summary>
        internal static void Composite(string composite, List<InputBinding> parts, InputControl[] controls, out Vector2 value, out bool isVec, out InputControl control)
        {
            var (name, args) = Parse(composite ?? "");
            value = Vector2.zero; isVec = false; control = null;
            float best = 0f;
            InputControl bestControl = null;
            float Part(string part, bool digital, out InputControl c)
            {
                float m = 0f; c = null;
                for (int i = 0; i < parts.Count; i++)
                {
                    if (!string.Equals(parts[i].name, part, StringComparison.OrdinalIgnoreCase) || controls[i] == null) continue;
                    float x = Process(parts[i].processors, controls[i].ReadVector(), controls[i].isVector).magnitude;
                    if (digital) x = x >= ButtonControl.s_GlobalDefaultButtonPressPoint ? 1f : 0f;
                    if (x > m) { m = x; c = controls[i]; }
                }
                if (m > best) { best = m; bestControl = c; }
                return m;
            }
            switch (name.ToLowerInvariant())
            {
                case "2dvector":
                case "dpad":
                {
                    int mode = (int)Num(args, "mode", 0f); // 0 digital normalized, 1 digital, 2 analog
                    bool digital = mode != 2;
                    isVec = true;
                    value = new Vector2(Part("right", digital, out _) - Part("left", digital, out _), Part("up", digital, out _) - Part("down", digital, out _));
                    if (mode == 0 && value.sqrMagnitude > 0f) value = value.normalized;
                    break;
                }
                case "1daxis":
                case "axis":
                {
                    float min = Num(args, "minValue", -1f), max = Num(args, "maxValue", 1f);
                    float pos = Part("positive", false, out _), neg = Part("negative", false, out _);
                    value = new Vector2(pos > 0f && neg > 0f ? 0f : pos > 0f ? max * pos : neg > 0f ? min * neg : 0f, 0f);
                    break;
                }
                case "onemodifier":
                case "buttonwithonemodifier":
                {
                    if (Part("modifier", true, out _) <= 0f) break;
                    for (int i = 0; i < parts.Count; i++)
                    {
                        var n = parts[i].name;
                        if (controls[i] == null || !(string.Equals(n, "binding", StringComparison.OrdinalIgnoreCase) || string.Equals(n, "button", StringComparison.OrdinalIgnoreCase))) continue;
                        var v = Process(parts[i].processors, controls[i].ReadVector(), controls[i].isVector);
                        if (controls[i].isVector) isVec = true;
                        if (v.sqrMagnitude > value.sqrMagnitude) { value = v; bestControl = controls[i]; }
                    }
                    break;
                }
            }
            control = bestControl;
        }
    }
}
