// Stand-in for the Unity engine: the Input System package (devices fed by the Player, actions with bindings).
// The Player and the tests feed a Keyboard and a Mouse through InputFeed; what is fed takes effect at the next
// InputSystem.Update (the start of the next frame, called by PlayerLoop.Step), which sets the controls' per-frame
// state (wasPressedThisFrame, mouse delta and scroll) and then fires the enabled actions' started/performed/canceled.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        bool m_Down;
        int m_PressedIn = -1;
        public bool wasPressedThisFrame => m_PressedIn == InputSystem.s_UpdateCount;
        internal override Vector2 Read() => new Vector2(m_Down ? 1f : 0f, 0f);
        internal void Set(bool down)
        {
            if (m_Down == down) return;
            m_Down = down;
            if (down) m_PressedIn = InputSystem.s_UpdateCount;
        }
        internal void Clear() { m_Down = false; m_PressedIn = -1; }
    }

    public class Vector2Control : InputControl
    {
        internal Vector2 m_Value;
        public Vector2 ReadValue() => m_Value;
        internal override Vector2 Read() => m_Value;
        internal override bool isVector => true;
    }
}

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, A = 15, D, E, S, W,
        Escape = 60,
    }

    public enum InputActionType { Value, Button }

    /// <summary>
    /// A key, button, or two-axis value (a mouse's position, delta, scroll; a 2DVector composite).
    /// </summary>
    public abstract class InputControl
    {
        internal abstract Vector2 Read();
        internal virtual bool isVector => false;
    }

    public class Keyboard
    {
        public static Keyboard current => InputSystem.s_Keyboard;
        readonly Dictionary<Key, ButtonControl> m_Keys = new Dictionary<Key, ButtonControl>();
        internal Keyboard() { foreach (Key k in Enum.GetValues(typeof(Key))) if (k != Key.None) m_Keys[k] = new ButtonControl(); }
        public ButtonControl this[Key key] => m_Keys.TryGetValue(key, out var k) ? k : throw new ArgumentOutOfRangeException(nameof(key));
        internal void ResetState() { foreach (var k in m_Keys.Values) k.Clear(); }
    }

    public class Mouse
    {
        public static Mouse current => InputSystem.s_Mouse;
        public Vector2Control position { get; } = new Vector2Control { m_Value = Centre };
        public Vector2Control delta { get; } = new Vector2Control();
        public Vector2Control scroll { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl();
        internal Mouse() { }

        internal static Vector2 Centre => new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
        internal static Vector2 Clamp(Vector2 p) => new Vector2(Mathf.Clamp(p.x, 0f, Screen.width), Mathf.Clamp(p.y, 0f, Screen.height));
        internal void ResetState() { leftButton.Clear(); position.m_Value = Centre; delta.m_Value = scroll.m_Value = Vector2.zero; }
        /// <summary>
        /// "position", "delta", "scroll", "leftButton" (any case); else null.
        /// </summary>
        internal InputControl Lookup(string name) => name.ToLowerInvariant() switch
        {
            "position" => position, "delta" => delta, "scroll" => scroll,
            "leftbutton" => leftButton, _ => null,
        };
    }

    // ------------------------------------------------------------------ feeding and update

    /// <summary>
    /// How the Player and the tests feed the devices. What is fed takes effect at the next
    /// InputSystem.Update.
    /// </summary>
    public static class InputFeed
    {
        /// <summary>
        /// Presses or releases a key.
        /// </summary>
        public static void SetKey(Key key, bool down) { var k = Keyboard.current[key]; InputSystem.Queue(k, () => k.Set(down)); }

        /// <summary>
        /// Presses or releases a key by name ("w", "escape" ...; any case). False for an unknown
        /// name.
        /// </summary>
        public static bool SetKey(string keyName, bool down) { if (!TryParseKey(keyName, out var key)) return false; SetKey(key, down); return true; }

        static readonly Dictionary<string, Key> s_Aliases = new Dictionary<string, Key> { ["esc"] = Key.Escape };

        /// <summary>
        /// A Key name (any case), or esc.
        /// </summary>
        internal static bool TryParseKey(string keyName, out Key key)
        {
            string n = (keyName ?? "").Trim().ToLowerInvariant();
            if (s_Aliases.TryGetValue(n, out key)) return true;
            // Names only: no numbers, no "a,b" flag combinations.
            return n.Length > 0 && char.IsLetter(n[0]) && n.All(char.IsLetterOrDigit)
                && Enum.TryParse(n, true, out key) && key != Key.None && Enum.IsDefined(typeof(Key), key);
        }

        /// <summary>
        /// Moves the mouse: adds to the coming frame's delta and moves the position (clamped to the
        /// screen).
        /// </summary>
        public static void MoveMouse(Vector2 delta)
        {
            var m = Mouse.current;
            InputSystem.Queue(null, () => { m.delta.m_Value += delta; m.position.m_Value = Mouse.Clamp(m.position.m_Value + delta); });
        }

        /// <summary>
        /// Puts the pointer at a screen position (pixels, bottom-left origin; clamped to the
        /// screen). Adds no delta.
        /// </summary>
        public static void SetMousePosition(Vector2 position) => InputSystem.Queue(null, () => Mouse.current.position.m_Value = Mouse.Clamp(position));

        /// <summary>
        /// Presses or releases a mouse button: 0 left.
        /// </summary>
        public static void SetMouseButton(int button, bool down)
        {
            var m = Mouse.current;
            var b = button switch
            {
                0 => m.leftButton,
                _ => throw new ArgumentOutOfRangeException(nameof(button), button, "Mouse buttons are 0 (left)."),
            };
            InputSystem.Queue(b, () => b.Set(down));
        }

        /// <summary>
        /// Turns the wheel: adds to the coming frame's scroll (y positive = up).
        /// </summary>
        public static void Scroll(Vector2 delta) => InputSystem.Queue(null, () => Mouse.current.scroll.m_Value += delta);

        /// <summary>
        /// At once: drops what was fed and not yet applied, releases every key and button, centres
        /// the mouse.
        /// </summary>
        public static void Reset() { InputSystem.s_Pending.Clear(); InputSystem.s_Keyboard.ResetState(); InputSystem.s_Mouse.ResetState(); }
    }

    public static class InputSystem
    {
        internal static int s_UpdateCount;
        internal static readonly Keyboard s_Keyboard = new Keyboard();
        internal static readonly Mouse s_Mouse = new Mouse();
        internal static readonly List<(ButtonControl button, Action apply)> s_Pending = new List<(ButtonControl, Action)>();
        internal static readonly List<InputAction> s_Enabled = new List<InputAction>();

        static InputSystem() { PlayerLoop.ResetHooks += OnReset; }

        internal static void Queue(ButtonControl button, Action apply) => s_Pending.Add((button, apply));

        /// <summary>
        /// The start of a frame: applies what was fed since the last update, then fires the enabled
        /// actions' callbacks.
        /// </summary>
        public static void Update()
        {
            s_UpdateCount++;
            s_Mouse.delta.m_Value = s_Mouse.scroll.m_Value = Vector2.zero;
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
        }

        static void EvaluateActions() { foreach (var a in s_Enabled.ToArray()) if (a.m_Enabled) a.Evaluate(); }

        static void OnReset() { foreach (var a in s_Enabled.ToArray()) a.DisableSilently(); InputFeed.Reset(); }

        /// <summary>
        /// "&lt;Keyboard&gt;/w", "&lt;Keyboard&gt;/escape", "&lt;Mouse&gt;/delta",
        /// "&lt;Mouse&gt;/leftButton" ...; null for what the stand-in lacks (gamepads ...).
        /// </summary>
        internal static InputControl Resolve(string path)
        {
            int e = path?.IndexOf(">/") ?? -1;
            if (e < 1 || path[0] != '<') return null;
            string layout = path.Substring(1, e - 1).ToLowerInvariant(), control = path.Substring(e + 2).Trim('/');
            if (layout == "keyboard") return InputFeed.TryParseKey(control, out var k) ? s_Keyboard[k] : null;
            return layout == "mouse" ? s_Mouse.Lookup(control) : null;
        }
    }

    // ------------------------------------------------------------------ actions

    public sealed class InputAction
    {
        enum Phase { Disabled, Waiting, Started, Performed, Canceled }
        readonly List<InputControl> m_Bindings = new List<InputControl>(); // null for paths the stand-in can't resolve
        internal bool m_Enabled;
        bool m_Blocked, m_IsVec;
        Phase m_Phase; Vector2 m_Value;

        internal InputAction(string name, InputActionType type) { this.name = name; this.type = type; }
        public string name { get; }
        public InputActionType type { get; }

        public event Action<CallbackContext> started, performed, canceled;

        internal void Bind(InputControl control) { m_Bindings.Add(control); m_IsVec |= control != null && control.isVector; }

        public void Enable()
        {
            if (m_Enabled) return;
            m_Enabled = true; m_Phase = Phase.Waiting; m_Value = Vector2.zero;
            InputSystem.s_Enabled.Add(this);
            // A Value action looks at the controls' state at the next update; a Button already held waits for its release.
            m_Blocked = type == InputActionType.Button && Read(out _) > 0f;
        }

        /// <summary>
        /// Stops listening; an action in progress is canceled first (its canceled callbacks run).
        /// </summary>
        public void Disable()
        {
            if (!m_Enabled) return;
            bool active = m_Phase == Phase.Started || m_Phase == Phase.Performed;
            DisableSilently();
            if (active) Fire(Phase.Canceled, Phase.Disabled);
        }

        internal void DisableSilently()
        {
            m_Enabled = m_Blocked = false; m_Phase = Phase.Disabled; m_Value = Vector2.zero;
            InputSystem.s_Enabled.Remove(this);
        }

        /// <summary>
        /// The bound control (or composite) actuated the most: its magnitude, and its value.
        /// </summary>
        float Read(out Vector2 value)
        {
            value = Vector2.zero;
            foreach (var c in m_Bindings) { var v = c?.Read() ?? Vector2.zero; if (v.magnitude > value.magnitude) value = v; }
            return value.magnitude;
        }

        /// <summary>
        /// Called by InputSystem.Update: works out the phase changes since the last look and fires
        /// the callbacks.
        /// </summary>
        internal void Evaluate()
        {
            float mag = Read(out var v);
            bool changed = v.x != m_Value.x || v.y != m_Value.y;
            m_Value = v;
            const Phase W = Phase.Waiting, S = Phase.Started, P = Phase.Performed, C = Phase.Canceled;
            if (type == InputActionType.Button)
            {
                if (m_Blocked) { if (mag <= 0f) m_Blocked = false; return; }
                if (m_Phase == W && mag > 0f && !Fire(S, S)) return;
                if (m_Phase == S && mag >= 0.5f && !Fire(P, P)) return; // the default press point
                if ((m_Phase == S || m_Phase == P) && mag <= 0f) Fire(C, W);
            }
            else if (mag > 0f)
            {
                if (m_Phase == W) { if (Fire(S, S)) Fire(P, S); }
                else if (changed) Fire(P, S);
            }
            else if (m_Phase != W) Fire(C, W);
        }

        /// <summary>
        /// Runs one phase's callbacks (an exception is logged, as Unity does); false when a
        /// callback disabled or re-enabled the action.
        /// </summary>
        bool Fire(Phase ph, Phase after)
        {
            m_Phase = ph;
            var ctx = new CallbackContext(this, ph == Phase.Canceled ? Vector2.zero : m_Value, m_IsVec);
            var handlers = ph == Phase.Started ? started : ph == Phase.Performed ? performed : canceled;
            foreach (Action<CallbackContext> h in handlers?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                try { h(ctx); }
                catch (Exception e) { Debug.LogError($"{e.GetType().Name} while executing '{ph.ToString().ToLowerInvariant()}' callbacks of '{name}'"); Debug.LogException(e); }
            }
            if (m_Phase != ph) return false;
            m_Phase = after;
            return m_Enabled || after == Phase.Disabled;
        }

        public struct CallbackContext
        {
            readonly InputAction m_Action; readonly Vector2 m_Value; readonly bool m_IsVec;
            internal CallbackContext(InputAction action, Vector2 value, bool isVec) { m_Action = action; m_Value = value; m_IsVec = isVec; }

            /// <summary>
            /// Vector2 from a vector binding (mouse delta, 2DVector), float from a button; default
            /// when at rest.
            /// </summary>
            public TValue ReadValue<TValue>() where TValue : struct
            {
                if (m_Value.x == 0f && m_Value.y == 0f) return default;
                if (m_IsVec && typeof(TValue) == typeof(Vector2)) return (TValue)(object)m_Value;
                if (!m_IsVec && typeof(TValue) == typeof(float)) return (TValue)(object)m_Value.x;
                throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from action '{m_Action.name}' (its value type is '{(m_IsVec ? "Vector2" : "float")}')");
            }
        }
    }

    public sealed class InputActionMap
    {
        internal readonly List<InputAction> m_Actions = new List<InputAction>();
        public InputActionMap(string name = null) { this.name = name; }
        public string name { get; }
        public InputAction FindAction(string actionName) => m_Actions.FirstOrDefault(a => string.Equals(a.name, actionName, StringComparison.OrdinalIgnoreCase));
        public void Enable() { foreach (var a in m_Actions) a.Enable(); }
        public void Disable() { foreach (var a in m_Actions) a.Disable(); }
    }

    /// <summary>
    /// Building actions in code, as Unity's extension methods do.
    /// </summary>
    public static class InputActionSetupExtensions
    {
        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default, string binding = null)
        {
            if (string.IsNullOrEmpty(name) || map.FindAction(name) != null) throw new InvalidOperationException($"Cannot add action '{name}' to map '{map.name}': empty or duplicate name");
            var action = new InputAction(name, type);
            if (!string.IsNullOrEmpty(binding)) action.Bind(InputSystem.Resolve(binding));
            map.m_Actions.Add(action);
            return action;
        }

        /// <summary>
        /// Only "2DVector" (digital, diagonals normalized), with parts Up, Down, Left, Right.
        /// </summary>
        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite)
        {
            if (!string.Equals(composite, "2DVector", StringComparison.OrdinalIgnoreCase)) throw new NotSupportedException($"The stand-in has no '{composite}' composite");
            var c = new Vector2Composite(); action.Bind(c); return new CompositeSyntax(c);
        }

        public struct CompositeSyntax
        {
            readonly Vector2Composite m_Composite;
            internal CompositeSyntax(Vector2Composite composite) { m_Composite = composite; }
            public CompositeSyntax With(string name, string binding)
            {
                if (!new[] { "up", "down", "left", "right" }.Contains(name?.ToLowerInvariant())) throw new ArgumentException($"A 2DVector has no part '{name}'", nameof(name));
                m_Composite.m_Parts.Add((name.ToLowerInvariant(), InputSystem.Resolve(binding)));
                return this;
            }
        }
    }

    /// <summary>
    /// The 2DVector composite: each part is on when one of its controls is past the press point.
    /// </summary>
    sealed class Vector2Composite : InputControl
    {
        internal readonly List<(string part, InputControl control)> m_Parts = new List<(string, InputControl)>();
        internal override bool isVector => true;
        internal override Vector2 Read()
        {
            float On(string part) => m_Parts.Any(p => p.part == part && p.control != null && p.control.Read().magnitude >= 0.5f) ? 1f : 0f;
            var v = new Vector2(On("right") - On("left"), On("up") - On("down"));
            return v.x != 0f || v.y != 0f ? v.normalized : v;
        }
    }
}
