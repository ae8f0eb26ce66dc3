// Stand-in for the Unity engine's built-in components: camera, renderers, materials, textures,
// 2D colliders and raycasts, particle systems and text meshes. Nothing is drawn or simulated.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5;
        public float nearClipPlane = 0.3f;

        /// <summary>The first enabled camera on an active object.</summary>
        public static Camera main
        {
            get
            {
                // This stub ignores tags and returns the first enabled camera on an active object.
                // Unity returns the first enabled camera tagged MainCamera.
                foreach (var go in Engine.Objects)
                {
                    var cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled && go.activeInHierarchy) return cam;
                }
                return null;
            }
        }

        public Vector3 ViewportToWorldPoint(Vector3 viewport)
        {
            // This always maps as an orthographic camera with no rotation, even when orthographic
            // is false. Unity also handles perspective and rotated cameras.
            Vector3 pos = transform.position;
            float halfHeight = orthographicSize, halfWidth = orthographicSize * Screen.width / Screen.height;
            return new Vector3(pos.x + (viewport.x * 2 - 1) * halfWidth, pos.y + (viewport.y * 2 - 1) * halfHeight, pos.z + viewport.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 screen)
            => ViewportToWorldPoint(new Vector3(screen.x / Screen.width, screen.y / Screen.height, screen.z));
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material m_material;
        public Material material { get => m_material ?? (m_material = new Material((Shader)null)); set => m_material = value; }
        /// <summary>
        /// In this stub, material and sharedMaterial are one object. In Unity, reading material
        /// gives the renderer its own copy, while sharedMaterial stays shared.
        /// </summary>
        public Material sharedMaterial { get => material; set => material = value; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class MeshRenderer : Renderer { }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            if (!s_ids.TryGetValue(name, out int id)) s_ids[name] = id = s_ids.Count + 1;
            return id;
        }

        /// <summary>
        /// This gives a new shader for any name, where Unity returns null for a shader it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<int, Color> m_colors = new Dictionary<int, Color>();
        readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
        public Shader shader;

        public Material(Shader shader) { this.shader = shader; }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int id, Color value) => m_colors[id] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int id) => m_colors.TryGetValue(id, out var c) ? c : Color.white;
        public void SetFloat(int id, float value) => m_floats[id] = value;
        public float GetFloat(int id) => m_floats.TryGetValue(id, out var f) ? f : 0;
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public enum TextureFormat { RGB24, RGBA32, ARGB32 }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// The format and mipChain arguments are ignored in this stub.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        /// <summary>There is no renderer: the pixels stay blank.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }

        /// <summary>A valid PNG of the texture's size, every pixel black.</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            var row = new byte[1 + width * 3];
            for (int y = 0; y < height; y++) raw.Write(row, 0, row.Length);
            byte[] pixels = raw.ToArray();

            var zlib = new MemoryStream();
            zlib.WriteByte(0x78); zlib.WriteByte(0x01);
            using (var deflate = new DeflateStream(zlib, CompressionLevel.Fastest, true)) deflate.Write(pixels, 0, pixels.Length);
            uint a = 1, b = 0;
            foreach (byte p in pixels) { a = (a + p) % 65521; b = (b + a) % 65521; }
            WriteBigEndian(zlib, (b << 16) | a);

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new MemoryStream();
            WriteBigEndian(header, (uint)width);
            WriteBigEndian(header, (uint)height);
            header.Write(new byte[] { 8, 2, 0, 0, 0 }, 0, 5);
            WriteChunk(png, "IHDR", header.ToArray());
            WriteChunk(png, "IDAT", zlib.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteBigEndian(Stream s, uint v)
        {
            s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            WriteBigEndian(s, (uint)data.Length);
            var body = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) body[i] = (byte)type[i];
            Array.Copy(data, 0, body, 4, data.Length);
            s.Write(body, 0, body.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte x in body)
            {
                crc ^= x;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            WriteBigEndian(s, ~crc);
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// The rect and pivot arguments are ignored in this stub, unlike Unity, which crops the
        /// sprite to rect and places its pivot there.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;
    }

    /// <summary>An axis-aligned box (rotation is not applied), hit by Physics2D.Raycast.</summary>
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
    }

    public class Collision2D { }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public float distance;
        public Transform transform => collider != null ? collider.transform : null;
    }

    public static class LayerMask
    {
        static readonly Dictionary<string, int> s_layers = new Dictionary<string, int>();

        /// <summary>The layer table, filled by the scene (stand-in only).</summary>
        public static void DefineLayer(int layer, string name) => s_layers[name] = layer;

        public static int NameToLayer(string name) => s_layers.TryGetValue(name, out int layer) ? layer : -1;
    }

    public static class Physics2D
    {
        /// <summary>The nearest active, enabled box collider on a layer in the mask that the
        /// segment crosses; a hit with a null collider when there is none.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var best = new RaycastHit2D();
            float bestT = float.MaxValue;
            Vector2 dir = direction.normalized;
            foreach (var box in Engine.s_colliders)
            {
                if (!box.enabled || !box.gameObject.activeInHierarchy || (layerMask & (1 << box.gameObject.layer)) == 0) continue;
                Vector3 center = box.transform.TransformPoint(box.offset);
                Vector3 scale = box.transform.lossyScale;
                float hx = Math.Abs(box.size.x * scale.x) / 2, hy = Math.Abs(box.size.y * scale.y) / 2;
                if (!Segment(origin.x - center.x, dir.x, hx, distance, out float t0, out float t1)) continue;
                if (!Segment(origin.y - center.y, dir.y, hy, distance, out float u0, out float u1)) continue;
                float enter = Math.Max(t0, u0), exit = Math.Min(t1, u1);
                if (enter > exit || enter >= bestT) continue;
                bestT = enter;
                best = new RaycastHit2D { collider = box, point = origin + dir * enter, distance = enter };
            }
            return best;
        }

        /// <summary>The part [t0, t1] of the segment 0..length along one axis inside -half..half.</summary>
        static bool Segment(float start, float dir, float half, float length, out float t0, out float t1)
        {
            t0 = 0; t1 = length;
            if (Math.Abs(dir) < 1e-7f) return Math.Abs(start) <= half;
            float a = (-half - start) / dir, b = (half - start) / dir;
            t0 = Math.Max(0, Math.Min(a, b));
            t1 = Math.Min(length, Math.Max(a, b));
            return t0 <= t1;
        }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    /// <summary>Keeps its play state and module settings; no particles are simulated.</summary>
    public class ParticleSystem : Component
    {
        float m_velocityX, m_simulationSpeed = 1;
        bool m_emission = true;

        public bool isPlaying { get; private set; }
        public int particleCount => 0;
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        /// <summary>
        /// In this stub, withChildren and stopBehavior are ignored, and Clear does nothing because
        /// there are no particles. In Unity, these arguments choose whether child systems stop and
        /// whether live particles are cleared.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => isPlaying = false;
        public void Clear() { }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);

        public struct MainModule
        {
            readonly ParticleSystem m_system;
            internal MainModule(ParticleSystem system) { m_system = system; }
            public float simulationSpeed { get => m_system.m_simulationSpeed; set => m_system.m_simulationSpeed = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_system;
            internal EmissionModule(ParticleSystem system) { m_system = system; }
            public bool enabled { get => m_system.m_emission; set => m_system.m_emission = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem m_system;
            internal VelocityOverLifetimeModule(ParticleSystem system) { m_system = system; }
            public float xMultiplier { get => m_system.m_velocityX; set => m_system.m_velocityX = value; }
        }
    }

    public class TextMesh : Component
    {
        public string text = string.Empty;
        public Color color = Color.white;
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
