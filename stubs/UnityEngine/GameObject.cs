// Stand-in for the Unity engine: GameObject with its components, activation (Awake/OnEnable/OnDisable in Unity's
// order), component look-ups by type, interface and name, tags, and prefab assets (which get no messages).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
        [NonSerialized] internal bool m_ActiveSelf = true;
        [NonSerialized] internal bool m_Dormant;
        [NonSerialized] internal bool m_IsAsset;
        [NonSerialized] internal Transform m_Transform;

        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            foreach (var t in components) if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }

        internal GameObject(string name, bool rect)
        {
            this.name = name;
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
        }

        public Transform transform => m_Transform;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Prefab assets (and everything under them) are inert: no messages, not found by Find*.
        /// </summary>
        internal bool IsAsset => m_Transform.root.gameObject.m_IsAsset;
        internal bool IsLive => !m_Destroyed && !m_Dormant && !IsAsset && activeInHierarchy;

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool wasLive = IsLive;
            m_ActiveSelf = value;
            bool live = IsLive;
            if (live && !wasLive) Activate(this);
            else if (!live && wasLive) Deactivate(this, true);
        }

        /// <summary>
        /// Brings a cloned hierarchy to life once it is placed.
        /// </summary>
        internal void SetAliveRecursive()
        {
            foreach (var t in m_Transform.GetComponentsInChildren<Transform>(true)) t.gameObject.m_Dormant = false;
            if (IsLive) Activate(this);
        }

        internal static void Activate(GameObject go)
        {
            if (!go.m_ActiveSelf || go.m_Dormant) return;
            foreach (var c in go.m_Components.ToArray()) c.OnBecameLive();
            foreach (var child in go.m_Transform.ChildrenSnapshot()) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go, bool root = false)
        {
            if (!go.m_ActiveSelf && !root) return;
            foreach (var child in go.m_Transform.ChildrenSnapshot()) Deactivate(child.gameObject);
            foreach (var c in go.m_Components.ToArray()) c.OnBecameDead();
        }

        // ---------------- components ----------------
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => AddComponentInternal(type, true);

        internal Component AddComponentInternal(Type type, bool withRequired)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (type == typeof(RectTransform) && !(m_Transform is RectTransform)) m_Transform.BecomeRect();
                return m_Transform;
            }
            if (withRequired)
                foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                    if (req.m_Type0 != null && GetComponent(req.m_Type0) == null)
                        AddComponentInternal(req.m_Type0.IsAbstract ? DefaultFor(req.m_Type0) : req.m_Type0, true);
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (IsLive) c.OnBecameLive();
            return c;
        }

        static Type DefaultFor(Type abstractType) => abstractType == typeof(Collider) ? typeof(BoxCollider) : abstractType;

        internal void RemoveComponent(Component c) => m_Components.Remove(c);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (var c in m_Components) if (!c.m_Destroyed && c.GetType().Name == type) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in m_Components) if (!c.m_Destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            var own = GetComponent<T>();
            if (own != null) return own;
            foreach (var child in m_Transform.ChildrenSnapshot())
            {
                var found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(this, includeInactive, list);
            return list.ToArray();
        }
        static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            list.AddRange(go.GetComponents<T>());
            foreach (var child in go.m_Transform.ChildrenSnapshot()) CollectInChildren(child.gameObject, includeInactive, list);
        }
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = m_Transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        // ---------------- finding ----------------
        public static GameObject FindWithTag(string tag)
        {
            // A tag that no live object carries gives null in this stub, and so does a tag that
            // was never defined. Unity throws a UnityException for a tag that is not defined in
            // its tag manager.
            foreach (var o in SceneObjects(typeof(GameObject), false)) if (((GameObject)o).tag == tag) return (GameObject)o;
            return null;
        }
        public static GameObject Find(string name)
        {
            // This stub compares only the whole name, so a path such as "Parent/Child" finds
            // nothing. Unity walks down the hierarchy when the name contains a slash.
            foreach (var o in SceneObjects(typeof(GameObject), false)) if (o.name == name) return (GameObject)o;
            return null;
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            if (IsLive) Deactivate(this);
            foreach (var child in m_Transform.ChildrenSnapshot()) child.gameObject.DestroyNow();
            foreach (var c in m_Components.ToArray()) c.DestroyNow();
            m_Transform.SetParentInternal(null);
            base.DestroyNow();
        }
    }
}
