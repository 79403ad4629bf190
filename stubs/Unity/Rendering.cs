// Stands in for Unity's rendering, audio and particle components (UnityEngine, UnityEngine.Rendering):
// Mesh, MeshFilter, Renderer, MeshRenderer, SkinnedMeshRenderer, Material, Shader, Texture2D with
// ImageConversion.LoadImage, Sprite, Camera, SystemInfo, Screen, AudioSource and ParticleSystem. They hold
// what is set; nothing is drawn or played.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21 }

    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine
{
    /// <summary>The arrays are copied in and out, as Unity does.</summary>
    public sealed class Mesh : Object
    {
        private Vector3[] m_vertices = new Vector3[0], m_normals = new Vector3[0];
        private Vector4[] m_tangents = new Vector4[0];
        private Vector2[] m_uv = new Vector2[0];
        private Color32[] m_colors32 = new Color32[0];
        private int[] m_triangles = new int[0];
        internal bool m_dynamic;

        private static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

        public Vector3[] vertices { get => Copy(m_vertices); set => m_vertices = Copy(value); }
        public Vector3[] normals { get => Copy(m_normals); set => m_normals = Copy(value); }
        public Vector4[] tangents { get => Copy(m_tangents); set => m_tangents = Copy(value); }
        public Vector2[] uv { get => Copy(m_uv); set => m_uv = Copy(value); }
        public Color32[] colors32 { get => Copy(m_colors32); set => m_colors32 = Copy(value); }
        public int vertexCount => m_vertices.Length;
        public Bounds bounds { get; set; }

        /// <summary>Indices are checked against the vertices already set; the bounds are recalculated.</summary>
        public int[] triangles
        {
            get => Copy(m_triangles);
            set
            {
                // A bad index throws here; Unity logs an error instead of throwing.
                foreach (int i in value)
                    if (i < 0 || i >= m_vertices.Length)
                        throw new ArgumentException("Mesh.triangles: some indices are referencing out of bounds vertices.");
                m_triangles = Copy(value);
                RecalculateBounds();
            }
        }

        /// <summary>Only marks the mesh for frequent updates.</summary>
        public void MarkDynamic() => m_dynamic = true;

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0)
            {
                bounds = default;
                return;
            }
            var b = new Bounds(m_vertices[0], Vector3.zero);
            foreach (Vector3 v in m_vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public class MeshFilter : Component
    {
        private bool m_instanced;

        public Mesh sharedMesh { get; set; }

        /// <summary>The filter's own copy of the shared mesh, made on first use.</summary>
        public Mesh mesh
        {
            get
            {
                // Instantiate names this copy with "(Clone)" here; Unity names the instanced mesh
                // with " Instance" after the original name.
                if (!m_instanced && sharedMesh != null) sharedMesh = Instantiate(sharedMesh);
                m_instanced = true;
                return sharedMesh;
            }
            set => sharedMesh = value;
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        /// <summary>No culling here: visible while enabled and active.</summary>
        public bool isVisible => enabled && !m_destroyed && gameObject.activeInHierarchy;

    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; }

        public Shader shader { get; set; }
    }

    /// <summary>Holds property ids and the global vectors set on them.</summary>
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        private static readonly Dictionary<int, Vector4> s_vectors = new Dictionary<int, Vector4>();

        /// <summary>
        /// Every name gives a new Shader here, and a different one on each call; Unity returns null
        /// for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            if (!s_ids.TryGetValue(name, out int id)) s_ids[name] = id = s_ids.Count + 1;
            return id;
        }

        public static void SetGlobalVector(int nameID, Vector4 value) => s_vectors[nameID] = value;
        public static void SetGlobalVector(string name, Vector4 value) => SetGlobalVector(PropertyToID(name), value);
        public static Vector4 GetGlobalVector(int nameID) => s_vectors.TryGetValue(nameID, out Vector4 v) ? v : Vector4.zero;
        public static Vector4 GetGlobalVector(string name) => GetGlobalVector(PropertyToID(name));
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public class Texture : Object
    {
        internal int m_width, m_height;

        public int width => m_width;
        public int height => m_height;
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        internal Color32[] m_pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_width = width;
            m_height = height;
            format = textureFormat;
            m_pixels = new Color32[width * height];
        }

        public TextureFormat format { get; internal set; }
        /// <summary>False once Apply was told to free the CPU copy.</summary>
        public bool isReadable { get; internal set; } = true;

        public void SetPixels32(Color32[] colors)
        {
            if (!isReadable) throw new InvalidOperationException("Texture '" + name + "' is not readable.");
            if (colors.Length != m_width * m_height) throw new ArgumentException("SetPixels32: array size does not match the texture.");
            m_pixels = (Color32[])colors.Clone();
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            if (makeNoLongerReadable) isReadable = false;
        }
    }

    public static class ImageConversion
    {
        /// <summary>
        /// Takes a PNG's size from its IHDR chunk and resizes the texture to it (the pixels are not
        /// decoded); false for anything that is not a PNG.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (data == null || data.Length < 24) return false;
            for (int i = 0; i < 8; i++)
                if (data[i] != signature[i]) return false;
            if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R') return false;

            int BigEndian(int at) => (data[at] << 24) | (data[at + 1] << 16) | (data[at + 2] << 8) | data[at + 3];
            tex.m_width = BigEndian(16);
            tex.m_height = BigEndian(20);
            tex.m_pixels = new Color32[tex.m_width * tex.m_height];
            tex.format = TextureFormat.RGBA32;
            tex.isReadable = !markNonReadable;
            return true;
        }
    }

    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        /// <summary>
        /// The pivot, pixels per unit, extrude and mesh type are taken and dropped here; Unity
        /// keeps the pivot and pixelsPerUnit readable on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0,
            SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
            => new Sprite
            {
                texture = texture, rect = rect, border = border
            };
    }

    public sealed class Camera : Behaviour
    {
        internal static readonly List<Camera> s_all = new List<Camera>();
        private static Camera s_main;

        /// <summary>The camera set here, else the first enabled, active one tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                if (s_main != null) return s_main;
                return s_all.Find(c => c.isActiveAndEnabled && c.gameObject.CompareTag("MainCamera"));
            }
            // Unity's Camera.main is read-only and has no setter like this one.
            set => s_main = value;
        }
    }

    public static class SystemInfo
    {
        /// <summary>A device is reported; set Null to stand for a headless server.</summary>
        public static GraphicsDeviceType graphicsDeviceType { get; set; } = GraphicsDeviceType.Direct3D11;
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed here; Unity reports the size of the actual window or display.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public sealed class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }

        /// <summary>
        /// The source stays playing here until Stop is called; in Unity, isPlaying turns false when
        /// the clip ends, or stays false if no clip is set.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    /// <summary>Weather particles; the game keeps what it gives them.</summary>
    public sealed class ParticleSystem : Component { }
}
