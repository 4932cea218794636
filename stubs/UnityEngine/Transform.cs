// Stand-in for the Unity engine: Transform (hierarchy, local and world position/rotation/scale and the conversions
// between them) and RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform m_Parent;
        [NonSerialized] internal readonly List<Transform> m_Children = new List<Transform>();
        [NonSerialized] Vector3 m_LocalPosition;
        [NonSerialized] Quaternion m_LocalRotation = Quaternion.identity;
        [NonSerialized] Vector3 m_LocalScale = Vector3.one;

        internal Transform() { }

        public Transform parent { get => m_Parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
        public int childCount => m_Children.Count;
        public Transform GetChild(int index) => m_Children[index];
        internal Transform[] ChildrenSnapshot() => m_Children.ToArray();
        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();
        public int GetSiblingIndex() => m_Parent == null ? 0 : m_Parent.m_Children.IndexOf(this);
        public bool IsChildOf(Transform other)
        {
            for (var t = this; t != null; t = t.m_Parent) if (t == other) return true;
            return false;
        }
        public Transform Find(string n)
        {
            var parts = n.Split('/');
            var t = this;
            foreach (var p in parts)
            {
                Transform next = null;
                foreach (var c in t.m_Children) if (c.name == p) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_Parent) return;
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            bool wasLive = gameObject.IsLive;
            SetParentInternal(p);
            if (worldPositionStays)
            {
                m_LocalPosition = m_Parent == null ? pos : m_Parent.InverseTransformPoint(pos);
                m_LocalRotation = m_Parent == null ? rot : Quaternion.Inverse(m_Parent.rotation) * rot;
                var ps = m_Parent == null ? Vector3.one : m_Parent.lossyScale;
                m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            // Moving under an inactive (or active) parent changes activeInHierarchy, with its messages.
            bool live = gameObject.IsLive;
            if (live && !wasLive) GameObject.Activate(gameObject);
            else if (!live && wasLive) GameObject.Deactivate(gameObject);
        }
        static float Div(float a, float b) => Mathf.Abs(b) < 1e-8f ? a : a / b;

        internal void SetParentInternal(Transform p)
        {
            m_Parent?.m_Children.Remove(this);
            m_Parent = p;
            p?.m_Children.Add(this);
        }

        internal void SetLocalTRS(Vector3 p, Quaternion r, Vector3 s) { m_LocalPosition = p; m_LocalRotation = r; m_LocalScale = s; }

        /// <summary>
        /// AddComponent&lt;RectTransform&gt;: the object's Transform becomes a RectTransform in
        /// place.
        /// </summary>
        internal void BecomeRect()
        {
            var rect = new RectTransform();
            rect.m_GameObject = gameObject;
            rect.SetLocalTRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
            var p = m_Parent;
            int index = GetSiblingIndex();
            SetParentInternal(null);
            if (p != null) { p.m_Children.Insert(index, rect); rect.m_Parent = p; }
            foreach (var c in m_Children.ToArray()) c.SetParentInternal(rect);
            var go = gameObject;
            go.m_Components[go.m_Components.IndexOf(this)] = rect;
            go.m_Transform = rect;
            m_Destroyed = true;
        }

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value.normalized; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => m_LocalRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => m_LocalRotation = (m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value).normalized;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>
        /// A plain product of the local scales down the chain: unlike Unity, a rotated parent with
        /// non-uniform scale does not change it.
        /// </summary>
        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }

        /// <summary>
        /// Applies lossy scale, then world rotation, then position, instead of multiplying parent
        /// matrices, so under rotated parents with non-uniform scale no skew appears and points can
        /// differ from Unity's.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale;
            var v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
        }
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
    }

    public partial class RectTransform : Transform
    {
        internal RectTransform() { }
    }
}
