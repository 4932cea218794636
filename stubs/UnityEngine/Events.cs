// Stand-in for the Unity engine: UnityEngine.Events (UnityAction delegates and UnityEvent with runtime listeners).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Runtime listeners only (nothing persistent). Invoke calls the listeners present when it starts, in the order
    /// they were added; one that throws is logged and the others still run.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] readonly List<Delegate> m_Listeners = new List<Delegate>();

        /// <summary>
        /// What Instantiate gives the clone: a new empty event of the same type (listeners are not
        /// copied).
        /// </summary>
        internal abstract UnityEventBase CloneForInstantiate();

        internal UnityEventBase NewOfSameType() => (UnityEventBase)Activator.CreateInstance(GetType(), true);

        internal void AddDelegate(Delegate call) { if (call != null) m_Listeners.Add(call); }
        internal void RemoveDelegate(Delegate call) { if (call != null) m_Listeners.RemoveAll(d => d.Equals(call)); }

        public void RemoveAllListeners() => m_Listeners.Clear();

        internal void InvokeAll(Action<Delegate> call)
        {
            foreach (var listener in m_Listeners.ToArray())
            {
                try { call(listener); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        public override string ToString() => $"{base.ToString()} {GetType().FullName}";
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent() { }
        internal override UnityEventBase CloneForInstantiate() => NewOfSameType();
        public void AddListener(UnityAction call) => AddDelegate(call);
        public void RemoveListener(UnityAction call) => RemoveDelegate(call);
        public void Invoke() => InvokeAll(d => ((UnityAction)d)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public UnityEvent() { }
        internal override UnityEventBase CloneForInstantiate() => NewOfSameType();
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);
        public void Invoke(T0 arg0) => InvokeAll(d => ((UnityAction<T0>)d)(arg0));
    }
}
