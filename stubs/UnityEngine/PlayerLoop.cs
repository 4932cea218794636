// Stand-in for the Unity engine: the frame loop (Start, FixedUpdate in 0.02 s steps with physics, mouse messages,
// Update, coroutines, LateUpdate, end-of-frame destroys), Time, coroutines and their yield instructions, and the
// [RuntimeInitializeOnLoadMethod] start. The Player and the tests drive it with PlayerLoop.Step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        internal static float s_DeltaTime, s_UnscaledDeltaTime, s_Time, s_UnscaledTime, s_FixedTime, s_TimeScale = 1f;
        internal static bool s_InFixedStep;
        public static float deltaTime => s_InFixedStep ? fixedDeltaTime : s_DeltaTime;
        public static float unscaledDeltaTime => s_UnscaledDeltaTime;
        public static float time => s_InFixedStep ? s_FixedTime : s_Time;
        public static float unscaledTime => s_UnscaledTime;
        /// <summary>
        /// This reads the simulated unscaled clock, so it moves only by the dt passed to Step. In
        /// Unity it is wall-clock time since startup and keeps moving even during a frame.
        /// </summary>
        public static float realtimeSinceStartup => s_UnscaledTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
        public static float timeScale { get => s_TimeScale; set => s_TimeScale = Mathf.Max(0f, value); }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_Until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_Until < 0f) m_Until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < m_Until) return true;
                m_Until = -1f;
                return false;
            }
        }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    /// <summary>
    /// A running coroutine: a stack of nested iterators and what the top one waits for.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour m_Owner;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        object m_Wait;
        float m_ResumeAt;
        int m_LastStepFrame = -1;
        internal bool m_Done;
        readonly List<Coroutine> m_Waiters = new List<Coroutine>();

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_Owner = owner; m_Stack.Push(routine); }

        internal void Stop()
        {
            if (m_Done) return;
            m_Done = true;
            m_Owner.m_Coroutines.Remove(this);
        }

        internal bool Ready()
        {
            if (m_Done || m_LastStepFrame == Time.frameCount) return false;
            switch (m_Wait)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time >= m_ResumeAt;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case Coroutine other: return other.m_Done;
                // Any other yielded value resumes on the next frame's coroutine pass after Update.
                // Unity resumes WaitForFixedUpdate after the physics step and WaitForEndOfFrame at
                // the end of the frame, but this switch does not tell them apart.
                default: return true;
            }
        }

        /// <summary>
        /// Runs the coroutine until it yields something to wait for, or ends.
        /// </summary>
        internal void Step()
        {
            m_LastStepFrame = Time.frameCount;
            while (!m_Done)
            {
                if (!m_Owner.IsLive) { Stop(); return; }
                var top = m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, m_Owner);
                    Stop();
                    break;
                }
                if (m_Done) return;
                if (!more)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0) { Stop(); break; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { m_Stack.Push(nested); continue; }
                m_Wait = y;
                if (y is WaitForSeconds w) m_ResumeAt = Time.time + w.m_Seconds;
                if (y is Coroutine other)
                {
                    if (other.m_Done) continue;
                    other.m_Waiters.Add(this);
                }
                return;
            }
            // Finished: whoever waits on this coroutine goes on at once.
            foreach (var w in m_Waiters.ToArray()) if (!w.m_Done && w.m_Wait == this) w.Step();
            m_Waiters.Clear();
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute() { }
    }

    /// <summary>
    /// The frame loop of the stand-in: what the Unity player does each frame.
    /// </summary>
    public static class PlayerLoop
    {
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly HashSet<MonoBehaviour> s_Registered = new HashSet<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> s_Destroys = new List<(Object, float)>();
        static float s_FixedAccumulator;

        /// <summary>
        /// Seconds per frame the Player runs at (1/60 s).
        /// </summary>
        public const float FrameTime = 1f / 60f;

        /// <summary>
        /// Set by Application.Quit.
        /// </summary>
        public static bool QuitRequested { get; internal set; }

        internal static void Register(MonoBehaviour mb) { if (s_Registered.Add(mb)) s_Behaviours.Add(mb); }
        internal static void AddCoroutine(Coroutine co) => s_Coroutines.Add(co);
        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj.m_DestroyPending && delay > 0f) return;
            obj.m_DestroyPending = true;
            s_Destroys.Add((obj, Time.time + delay));
        }

        /// <summary>
        /// Calls the game's [RuntimeInitializeOnLoadMethod] methods, as the player does at start.
        /// </summary>
        public static void RunStartMethods(Assembly game)
        {
            var methods = game.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.a != null)
                .ToList();
            // Every marked static method runs in the order reflection lists them, with no
            // load-type stages. Unity runs these methods in stages by load type, and by default
            // after the first scene has loaded.
            foreach (var (m, _) in methods) m.Invoke(null, null);
        }

        /// <summary>
        /// Runs one frame of dt seconds (unscaled).
        /// </summary>
        public static void Step(float dt = FrameTime)
        {
            Time.frameCount++;
            Time.s_UnscaledDeltaTime = dt;
            Time.s_DeltaTime = dt * Time.timeScale;
            Time.s_UnscaledTime += dt;
            Time.s_Time += Time.s_DeltaTime;

            InputSystem.InputSystem.Update();
            CallStarts();

            s_FixedAccumulator += Time.s_DeltaTime;
            // Catch-up has no cap here: one long dt runs as many fixed steps as fit. Unity stops
            // once Time.maximumDeltaTime worth of fixed steps has run in one frame.
            while (s_FixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                s_FixedAccumulator -= Time.fixedDeltaTime;
                Time.s_FixedTime += Time.fixedDeltaTime;
                Time.s_InFixedStep = true;
                try
                {
                    foreach (var mb in Live()) Messages.Send(mb, "FixedUpdate");
                    Physics.Simulate(Time.fixedDeltaTime);
                }
                finally { Time.s_InFixedStep = false; }
            }

            SendMouseEvents.DoSendMouseEvents();
            CallStarts();
            foreach (var mb in Live()) if (mb.m_Started) Messages.Send(mb, "Update");
            RunCoroutines();
            foreach (var mb in Live()) if (mb.m_Started) Messages.Send(mb, "LateUpdate");
            ProcessDestroys();
        }

        /// <summary>
        /// Runs frames for that many seconds.
        /// </summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime));
            for (int i = 0; i < frames; i++) Step();
        }

        static IEnumerable<MonoBehaviour> Live()
        {
            s_Behaviours.RemoveAll(mb => mb.m_Destroyed && s_Registered.Remove(mb));
            foreach (var mb in s_Behaviours.ToArray())
                if (!mb.m_Destroyed && mb.enabled && mb.IsLive) yield return mb;
        }

        static void CallStarts()
        {
            foreach (var mb in Live())
            {
                if (mb.m_Started) continue;
                mb.m_Started = true;
                Messages.Send(mb, "Start");
            }
        }

        static void RunCoroutines()
        {
            s_Coroutines.RemoveAll(c => c.m_Done);
            foreach (var co in s_Coroutines.ToArray())
                if (co.Ready()) co.Step();
        }

        static void ProcessDestroys()
        {
            var due = s_Destroys.Where(d => d.at <= Time.time + 1e-6f).ToList();
            foreach (var d in due)
            {
                s_Destroys.Remove(d);
                if (!d.obj.m_Destroyed) d.obj.DestroyNow();
            }
        }

        /// <summary>
        /// Destroys every object and starts the clock again, as a new run of the player would.
        /// </summary>
        public static void Reset()
        {
            foreach (var o in Object.s_All.ToArray())
                if (o is GameObject g && g.transform.parent == null && !g.m_Destroyed) g.DestroyNow();
            foreach (var o in Object.s_All.ToArray()) if (!o.m_Destroyed) o.DestroyNow();
            s_Behaviours.Clear(); s_Registered.Clear(); s_Coroutines.Clear(); s_Destroys.Clear();
            s_FixedAccumulator = 0f;
            Time.s_Time = Time.s_UnscaledTime = Time.s_FixedTime = 0f;
            Time.timeScale = 1f;
            Time.frameCount = 0;
            QuitRequested = false;
            ResetHooks?.Invoke();
        }

        /// <summary>
        /// Other parts of the stand-in clear their own state here (input devices, cursor, ...).
        /// </summary>
        internal static event Action ResetHooks;
    }
}
