// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour with the lifecycle messages (Awake, OnEnable,
// Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy) called by name, as Unity does, and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;
        [NonSerialized] internal bool m_Awoken;
        [NonSerialized] internal bool m_EnableCalled;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject.transform;
        public override string name { get => m_GameObject != null ? m_GameObject.name : base.name; set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; } }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(string type) => m_GameObject.GetComponent(type);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => m_GameObject.GetComponentInParent<T>(includeInactive);

        internal bool IsLive => !m_Destroyed && m_GameObject != null && m_GameObject.IsLive;
        internal virtual bool IsEnabledForMessages => true;

        /// <summary>
        /// The object became active (or the component was added to an active object): Awake, then
        /// OnEnable.
        /// </summary>
        internal void OnBecameLive()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                OnAwake();
            }
            if (!m_Destroyed && IsLive && IsEnabledForMessages && !m_EnableCalled)
            {
                m_EnableCalled = true;
                OnEnabled();
            }
        }

        internal void OnBecameDead()
        {
            if (m_EnableCalled)
            {
                m_EnableCalled = false;
                OnDisabled();
            }
        }

        internal virtual void OnAwake() { }
        internal virtual void OnEnabled() { }
        internal virtual void OnDisabled() { }
        internal virtual void OnDestroyed() { }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            if (this is Transform) { base.DestroyNow(); return; }
            OnBecameDead();
            if (m_Awoken) OnDestroyed();
            m_GameObject?.RemoveComponent(this);
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (!IsLive || !m_Awoken) return;
                if (value && !m_EnableCalled) { m_EnableCalled = true; OnEnabled(); }
                else if (!value) OnBecameDead();
            }
        }
        public bool isActiveAndEnabled => m_Enabled && IsLive;
        internal override bool IsEnabledForMessages => m_Enabled;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_Started;
        [NonSerialized] internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        internal override void OnAwake() => Messages.Send(this, "Awake");
        internal override void OnEnabled() { PlayerLoop.Register(this); Messages.Send(this, "OnEnable"); }
        internal override void OnDisabled()
        {
            Messages.Send(this, "OnDisable");
            // Unity stops a behaviour's coroutines when its object is deactivated, not when the behaviour is disabled.
            if (!IsLive) StopAllCoroutines();
        }
        internal override void OnDestroyed() { StopAllCoroutines(); Messages.Send(this, "OnDestroy"); }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (!IsLive)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            m_Coroutines.Add(co);
            PlayerLoop.AddCoroutine(co);
            co.Step();
            return co;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopAllCoroutines() { foreach (var co in m_Coroutines.ToArray()) co.Stop(); }
    }

    /// <summary>
    /// Calls Unity's messages by name on a behaviour, whatever their access, as Unity does.
    /// </summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (s_Cache.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (candidate.Name == name && candidate.GetParameters().Length == argCount && !candidate.ContainsGenericParameters) { m = candidate; break; }
                if (m != null) break;
            }
            s_Cache[key] = m;
            return m;
        }

        internal static void Send(MonoBehaviour mb, string name, params object[] args)
        {
            var m = Find(mb.GetType(), name, args.Length);
            if (m == null) return;
            try
            {
                var result = m.Invoke(mb, args);
                // Any message that returns an IEnumerator runs as a coroutine in this stub, Awake
                // included. Unity runs only some messages as coroutines, such as Start, and logs
                // an error for an Awake that is a coroutine.
                if (result is IEnumerator routine && mb.IsLive) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException, mb); }
        }
    }
}
