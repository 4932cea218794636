// Stand-in for the Unity engine: rendering state holders (Renderer, MeshRenderer, SpriteRenderer, MeshFilter, Material,
// MaterialPropertyBlock, Shader, Texture, Sprite, Light). They keep what is set and give it back; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        Shader() { }
        /// <summary>Every name is found: a new shader of that name.</summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        readonly HashSet<string> m_Keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
            m_Colors["_Color"] = Color.white;
            m_Colors["_EmissionColor"] = Color.black;
        }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var p in source.m_Colors) m_Colors[p.Key] = p.Value;
            foreach (var p in source.m_Floats) m_Floats[p.Key] = p.Value;
            m_Keywords.UnionWith(source.m_Keywords);
        }

        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public bool HasProperty(string name) => m_Colors.ContainsKey(name) || m_Floats.ContainsKey(name);
        public void SetColor(string name, Color value) => m_Colors[name] = value;
        public Color GetColor(string name) => m_Colors.TryGetValue(name, out var c) ? c : default;
        public void SetFloat(string name, float value) => m_Floats[name] = value;
        public float GetFloat(string name) => m_Floats.TryGetValue(name, out var f) ? f : 0f;
        public void SetInt(string name, int value) => m_Floats[name] = value;
        public int GetInt(string name) => (int)GetFloat(name);

        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        public bool isEmpty => m_Colors.Count == 0 && m_Floats.Count == 0;
        public void Clear() { m_Colors.Clear(); m_Floats.Clear(); }
        public void SetColor(string name, Color value) => m_Colors[name] = value;
        public Color GetColor(string name) => m_Colors.TryGetValue(name, out var c) ? c : default;
        public void SetFloat(string name, float value) => m_Floats[name] = value;
        public float GetFloat(string name) => m_Floats.TryGetValue(name, out var f) ? f : 0f;

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            Clear();
            foreach (var p in other.m_Colors) m_Colors[p.Key] = p.Value;
            foreach (var p in other.m_Floats) m_Floats[p.Key] = p.Value;
        }
    }

    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_Materials = new Material[0];
        // The copies this renderer made through `material`/`materials` (a clone makes its own on first access).
        [NonSerialized] Material[] m_Instances = new Material[0];
        [NonSerialized] MaterialPropertyBlock m_PropertyBlock;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isVisible => m_Enabled && IsLive;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }

        /// <summary>This renderer's own material: the first read replaces the shared material by a copy, as Unity does.</summary>
        public Material material
        {
            get => m_Materials.Length > 0 ? Instance(0) : null;
            set { sharedMaterial = value; Own(0, value); }
        }
        public Material[] materials
        {
            get
            {
                var result = new Material[m_Materials.Length];
                for (int i = 0; i < result.Length; i++) result[i] = Instance(i);
                return result;
            }
            set
            {
                sharedMaterials = value;
                for (int i = 0; i < m_Materials.Length; i++) Own(i, m_Materials[i]);
            }
        }

        Material Instance(int i)
        {
            var m = m_Materials[i];
            if (m == null || (i < m_Instances.Length && ReferenceEquals(m_Instances[i], m))) return m;
            var copy = new Material(m) { name = m.name + " (Instance)" };
            m_Materials[i] = copy;
            Own(i, copy);
            return copy;
        }

        void Own(int i, Material m)
        {
            if (m_Instances.Length <= i) Array.Resize(ref m_Instances, i + 1);
            m_Instances[i] = m;
        }

        /// <summary>World bounds: centred on the transform, as large as its lossy scale.</summary>
        public Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.Clear();
            if (m_PropertyBlock != null) properties.CopyFrom(m_PropertyBlock);
        }
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { m_PropertyBlock = null; return; }
            m_PropertyBlock ??= new MaterialPropertyBlock();
            m_PropertyBlock.CopyFrom(properties);
        }
        public bool HasPropertyBlock() => m_PropertyBlock != null && !m_PropertyBlock.isEmpty;
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        Sprite m_Sprite;
        Color m_Color = Color.white;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }
    }

    public class Mesh : Object
    {
        public Mesh() { }
        public Bounds bounds { get; set; }
    }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;
        [NonSerialized] Mesh m_Instance;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        /// <summary>This filter's own mesh: the first read replaces the shared mesh by a copy, as Unity does.</summary>
        public Mesh mesh
        {
            get
            {
                if (m_Mesh != null && !ReferenceEquals(m_Mesh, m_Instance))
                    m_Mesh = m_Instance = new Mesh { name = m_Mesh.name + " Instance", bounds = m_Mesh.bounds };
                return m_Mesh;
            }
            set => m_Mesh = m_Instance = value;
        }
    }

    public class Texture : Object
    {
        internal int m_Width, m_Height;
        internal Texture() { }
        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { m_Width = width; m_Height = height; }
    }

    public sealed class Sprite : Object
    {
        Sprite() { }
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>In pixels from the rect's corner, as Unity reports it.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        /// <summary>pivot is normalized (0..1) over the rect, as in Unity.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Rectangle = 3, Disc = 4 }
    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        LightType m_Type = LightType.Point;
        float m_Intensity = 1f;
        Color m_Color = Color.white;
        float m_Range = 10f;
        float m_SpotAngle = 30f;
        LightShadows m_Shadows = LightShadows.None;

        public LightType type { get => m_Type; set => m_Type = value; }
        public float intensity { get => m_Intensity; set => m_Intensity = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public float range { get => m_Range; set => m_Range = value; }
        public float spotAngle { get => m_SpotAngle; set => m_SpotAngle = value; }
        public LightShadows shadows { get => m_Shadows; set => m_Shadows = value; }
    }
}
