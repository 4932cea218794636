// Stand-in for the Unity engine: Camera (a pinhole camera on the 1920x1080 Screen, origin bottom-left)
// and the mouse messages (OnMouseDown) sent each frame from Camera.main.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        static readonly List<Camera> s_Enabled = new List<Camera>();

        [SerializeField] float m_FieldOfView = 60f;
        [SerializeField] float m_NearClipPlane = 0.3f;
        [SerializeField] float m_FarClipPlane = 1000f;
        [SerializeField] int m_CullingMask = -1;
        [NonSerialized] float m_Aspect = -1f;

        /// <summary>
        /// The first enabled camera tagged "MainCamera", or null.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (var c in s_Enabled)
                    if (!c.m_Destroyed && c.isActiveAndEnabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        public float nearClipPlane { get => m_NearClipPlane; set => m_NearClipPlane = value; }
        public float farClipPlane { get => m_FarClipPlane; set => m_FarClipPlane = value; }
        public int cullingMask { get => m_CullingMask; set => m_CullingMask = value; }
        public float aspect { get => m_Aspect > 0f ? m_Aspect : (float)pixelWidth / Mathf.Max(1, pixelHeight); set => m_Aspect = value; }
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        internal override void OnEnabled() { if (!s_Enabled.Contains(this)) s_Enabled.Add(this); }
        internal override void OnDisabled() => s_Enabled.Remove(this);

        /// <summary>
        /// Half extents of the view at distance 1.
        /// </summary>
        Vector2 HalfView => new Vector2(Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad) * aspect, Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad));

        // ---------------- viewport space (0..1, origin bottom-left; z = distance along forward) ----------------
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var t = transform;
            var local = Quaternion.Inverse(t.rotation) * (position - t.position);
            var h = HalfView;
            float z = local.z;
            float safeZ = Mathf.Abs(z) < 1e-7f ? 1e-7f : z;
            return new Vector3(local.x / (safeZ * h.x) * 0.5f + 0.5f, local.y / (safeZ * h.y) * 0.5f + 0.5f, z);
        }

        /// <summary>
        /// The ray from the near clip plane through the viewport point.
        /// </summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            var t = transform;
            var h = HalfView;
            float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f;
            var dir = t.rotation * new Vector3(nx * h.x, ny * h.y, 1f);
            return new Ray(t.position + dir * m_NearClipPlane, dir);
        }

        // ---------------- screen space (pixels, origin bottom-left; z = distance along forward) ----------------
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
    }

    /// <summary>
    /// The mouse messages Unity sends to colliders' scripts: OnMouseDown on the collider under the
    /// pointer.
    /// </summary>
    internal static class SendMouseEvents
    {
        internal static void DoSendMouseEvents()
        {
            var mouse = global::UnityEngine.InputSystem.Mouse.current;
            if (mouse == null || !mouse.leftButton.wasPressedThisFrame) return;
            var cam = Camera.main;
            if (cam == null) return;
            var ray = cam.ScreenPointToRay(mouse.position.ReadValue());
            // The Ignore Raycast layer never gets mouse messages.
            if (Physics.Raycast(ray, out var hit, cam.farClipPlane - cam.nearClipPlane, cam.cullingMask & Physics.DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal))
                Physics.SendToScripts(hit.collider.gameObject, "OnMouseDown");
        }
    }
}
