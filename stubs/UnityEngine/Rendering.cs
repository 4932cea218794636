// Stand-in for the Unity engine: rendering state holders (Renderer, MeshRenderer, SpriteRenderer, Material,
// MaterialPropertyBlock, Shader, Texture, Sprite, Light). They keep what is set and give it back; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        Shader() { }
        /// <summary>
        /// Every name is found: a new shader of that name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        readonly HashSet<string> m_Keywords = new HashSet<string>();

        /// <summary>
        /// The shader argument is ignored and only _Color and _EmissionColor exist afterwards, so
        /// HasProperty is false for other names until SetColor adds them; a Unity material keeps
        /// its shader and has that shader's properties.
        /// </summary>
        public Material(Shader shader)
        {
            m_Colors["_Color"] = Color.white;
            m_Colors["_EmissionColor"] = Color.black;
        }
        public Material(Material source)
        {
            name = source.name;
            foreach (var p in source.m_Colors) m_Colors[p.Key] = p.Value;
            m_Keywords.UnionWith(source.m_Keywords);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public bool HasProperty(string name) => m_Colors.ContainsKey(name);
        public void SetColor(string name, Color value) => m_Colors[name] = value;
        public Color GetColor(string name) => m_Colors.TryGetValue(name, out var c) ? c : default;

        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();

        public void Clear() { m_Colors.Clear(); }
        public void SetColor(string name, Color value) => m_Colors[name] = value;

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            Clear();
            foreach (var p in other.m_Colors) m_Colors[p.Key] = p.Value;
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

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        /// <summary>
        /// This renderer's own material: the first read replaces the shared material by a copy, as
        /// Unity does.
        /// </summary>
        public Material material
        {
            get => m_Materials.Length > 0 ? Instance(0) : null;
            set { sharedMaterial = value; Own(0, value); }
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

        /// <summary>
        /// World bounds: centred on the transform, as large as its lossy scale.
        /// </summary>
        public Bounds bounds
        {
            // Unlike Unity, which uses the mesh or sprite extents, no geometry is read here: the
            // box is a unit cube scaled by the absolute lossy scale, and rotation is ignored.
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
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        Sprite m_Sprite;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
    }

    public class Texture : Object
    {
        internal Texture() { }
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// Width and height are dropped; a Unity texture keeps its size.
        /// </summary>
        public Texture2D(int width, int height) { }
    }

    public sealed class Sprite : Object
    {
        Sprite() { }

        /// <summary>
        /// Every argument is ignored and the sprite holds no texture, rect or pivot, unlike Unity's
        /// Sprite.Create.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite();
    }

    public class Light : Behaviour
    {
        float m_Intensity = 1f;
        Color m_Color = Color.white;

        public float intensity { get => m_Intensity; set => m_Intensity = value; }
        public Color color { get => m_Color; set => m_Color = value; }
    }
}
