// Stand-in for the Unity engine: Camera (a pinhole or orthographic camera on the 1920x1080 Screen, origin bottom-left)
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
        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f;
        [SerializeField] int m_CullingMask = -1;
        [SerializeField] float m_Depth;
        [NonSerialized] float m_Aspect = -1f;

        /// <summary>The first enabled camera tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in s_Enabled)
                    if (!c.m_Destroyed && c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }
        public static Camera[] allCameras => s_Enabled.FindAll(c => !c.m_Destroyed && c.isActiveAndEnabled).ToArray();
        public static int allCamerasCount => allCameras.Length;

        /// <summary>Vertical field of view in degrees.</summary>
        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = Mathf.Clamp(value, 1e-5f, 179f); }
        public float nearClipPlane { get => m_NearClipPlane; set => m_NearClipPlane = value; }
        public float farClipPlane { get => m_FarClipPlane; set => m_FarClipPlane = value; }
        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public int cullingMask { get => m_CullingMask; set => m_CullingMask = value; }
        public float depth { get => m_Depth; set => m_Depth = value; }
        public float aspect { get => m_Aspect > 0f ? m_Aspect : (float)pixelWidth / Mathf.Max(1, pixelHeight); set => m_Aspect = value; }
        public void ResetAspect() => m_Aspect = -1f;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public int scaledPixelWidth => pixelWidth;
        public int scaledPixelHeight => pixelHeight;
        public Rect pixelRect => new Rect(0f, 0f, pixelWidth, pixelHeight);

        internal override void OnEnabled() { if (!s_Enabled.Contains(this)) s_Enabled.Add(this); }
        internal override void OnDisabled() => s_Enabled.Remove(this);

        /// <summary>Half extents of the view at distance 1 (perspective) or of the view volume (orthographic).</summary>
        Vector2 HalfView => m_Orthographic
            ? new Vector2(m_OrthographicSize * aspect, m_OrthographicSize)
            : new Vector2(Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad) * aspect, Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad));

        // ---------------- viewport space (0..1, origin bottom-left; z = distance along forward) ----------------
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var t = transform;
            var local = Quaternion.Inverse(t.rotation) * (position - t.position);
            var h = HalfView;
            float z = local.z;
            if (m_Orthographic) return new Vector3(local.x / h.x * 0.5f + 0.5f, local.y / h.y * 0.5f + 0.5f, z);
            float zz = Mathf.Abs(z) < 1e-7f ? 1e-7f : z;
            return new Vector3(local.x / (zz * h.x) * 0.5f + 0.5f, local.y / (zz * h.y) * 0.5f + 0.5f, z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var t = transform;
            var h = HalfView;
            float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f;
            var local = m_Orthographic ? new Vector3(nx * h.x, ny * h.y, position.z) : new Vector3(nx * h.x * position.z, ny * h.y * position.z, position.z);
            return t.position + t.rotation * local;
        }

        /// <summary>The ray from the near clip plane through the viewport point.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            var t = transform;
            var h = HalfView;
            float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f;
            if (m_Orthographic)
                return new Ray(t.position + t.rotation * new Vector3(nx * h.x, ny * h.y, m_NearClipPlane), t.forward);
            var dir = t.rotation * new Vector3(nx * h.x, ny * h.y, 1f);
            return new Ray(t.position + dir * m_NearClipPlane, dir);
        }

        // ---------------- screen space (pixels, origin bottom-left; z = distance along forward) ----------------
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
    }

    /// <summary>The mouse messages Unity sends to colliders' scripts: OnMouseDown on the collider under the pointer.</summary>
    internal static class SendMouseEvents
    {
        internal static void DoSendMouseEvents()
        {
            var mouse = global::UnityEngine.InputSystem.Mouse.current;
            if (mouse == null || !mouse.leftButton.wasPressedThisFrame) return;
            var cam = Camera.main;
            if (cam == null) return;
            var ray = cam.ScreenPointToRay(mouse.position.ReadValue());
            // Triggers count as Physics.queriesHitTriggers says; the Ignore Raycast layer never gets mouse messages.
            if (Physics.Raycast(ray, out var hit, cam.farClipPlane - cam.nearClipPlane, cam.cullingMask & Physics.DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal))
                Physics.SendToScripts(hit.collider.gameObject, "OnMouseDown");
        }
    }
}
