// Stand-in for the Unity engine (UnityEngine namespace): textures, sprites, materials, meshes, renderers,
// colliders and physics raycasts, lights, cameras, animators, audio and text meshes. Nothing is drawn or played.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FilterMode { Trilinear }

    public enum TextureWrapMode { Clamp }

    public enum TextureFormat { RGBA32 = 4 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; }
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;   // rows bottom-up, as the engine hands them out

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }

        /// <summary>
        /// The format and mipChain arguments are ignored in this stub, which always keeps Color32
        /// pixels and no mipmaps; Unity makes the texture in the given format, with mipmaps when
        /// asked.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        /// <summary>Decodes PNG or JPEG data into this texture, replacing its size and pixels.</summary>
        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult img;
            try
            {
                img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            if (img == null) return false;
            width = img.Width;
            height = img.Height;
            pixels = new Color32[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int s = ((height - 1 - y) * width + x) * 4;
                    pixels[y * width + x] = new Color32(img.Data[s], img.Data[s + 1], img.Data[s + 2], img.Data[s + 3]);
                }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            byte[] data = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[(height - 1 - y) * width + x];
                    int d = (y * width + x) * 4;
                    data[d] = c.r; data[d + 1] = c.g; data[d + 2] = c.b; data[d + 3] = c.a;
                }
            using (var ms = new System.IO.MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
                return ms.ToArray();
            }
        }

        public Color GetPixel(int x, int y)
        {
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }

        public Color[] GetPixels() { return pixels.Select(p => (Color)p).ToArray(); }

        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }

        public void SetPixels32(Color32[] colors) { pixels = (Color32[])colors.Clone(); }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The rect and pivot are ignored in this stub, so the sprite is the whole texture;
            // Unity cuts the sprite from that rect around that pivot.
            return new Sprite { texture = texture, name = texture == null ? "" : texture.name };
        }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader in this stub, unlike Unity, where Find returns null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Shader shader { get; set; }

        public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var kv in source.colors) colors[kv.Key] = kv.Value;
            foreach (var kv in source.textures) textures[kv.Key] = kv.Value;
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public void SetColor(string property, Color value) { colors[property] = value; }

        public Color GetColor(string property) { Color c; return colors.TryGetValue(property, out c) ? c : Color.white; }

        public void SetTexture(string property, Texture value) { textures[property] = value; }

        public Texture GetTexture(string property) { Texture t; return textures.TryGetValue(property, out t) ? t : null; }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];
        public int[] triangles = new int[0];
        public Bounds bounds;

        public int vertexCount { get { return vertices.Length; } }

        public void SetVertices(List<Vector3> v) { vertices = v.ToArray(); }
        public void SetNormals(List<Vector3> n) { normals = n.ToArray(); }
        /// <summary>
        /// Only channel 0 is kept in this stub; Unity stores the other channels as further UV sets.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> u) { if (channel == 0) uv = u.ToArray(); }
        public void SetColors(List<Color> c) { colors = c.ToArray(); }
        /// <summary>
        /// The submesh index is ignored in both overloads, so each call replaces the one triangle
        /// list; Unity keeps a list per submesh.
        /// </summary>
        public void SetTriangles(List<int> t, int submesh) { triangles = t.ToArray(); }
        public void SetTriangles(int[] t, int submesh) { triangles = (int[])t.Clone(); }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            Bounds b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }

        /// <summary>Per-vertex normals: the normalised sum of the face normals around each vertex.</summary>
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 a = vertices[triangles[i]], b = vertices[triangles[i + 1]], c = vertices[triangles[i + 2]];
                Vector3 face = Vector3.Cross(b - a, c - a);
                for (int k = 0; k < 3; k++) n[triangles[i + k]] += face;
            }
            normals = n.Select(v => v.normalized).ToArray();
        }

        /// <summary>
        /// Empty in this stub; Unity computes tangents from the normals and UVs.
        /// </summary>
        public void RecalculateTangents() { }

        // The primitives' geometry is a box of the primitive's extents (no renderer draws it).
        internal static Mesh Primitive(PrimitiveType type)
        {
            // A Sphere or Capsule also ends up with eight corners and twelve triangles here, while
            // Unity's primitives have their real shapes.
            Vector3 size = type == PrimitiveType.Quad ? new Vector3(1, 1, 0)
                : type == PrimitiveType.Plane ? new Vector3(10, 0, 10)
                : type == PrimitiveType.Cylinder || type == PrimitiveType.Capsule ? new Vector3(1, 2, 1)
                : Vector3.one;
            Mesh m = new Mesh { name = type.ToString() };
            var verts = new List<Vector3>();
            for (int i = 0; i < 8; i++)
                verts.Add(new Vector3(((i & 1) - 0.5f) * size.x, (((i >> 1) & 1) - 0.5f) * size.y, (((i >> 2) & 1) - 0.5f) * size.z));
            m.vertices = verts.ToArray();
            m.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            m.RecalculateBounds();
            m.RecalculateNormals();
            return m;
        }
    }

    public sealed class MeshFilter : Component
    {
        /// <summary>
        /// The mesh property below hands back this same object and not a copy, unlike Unity, where
        /// reading mesh duplicates the shared mesh for this filter.
        /// </summary>
        public Mesh sharedMesh;
        /// <summary>The filter's mesh; a new empty one when none is set yet.</summary>
        public Mesh mesh { get { if (sharedMesh == null) sharedMesh = new Mesh(); return sharedMesh; } set { sharedMesh = value; } }
    }

    public class Renderer : Behaviour
    {
        public Material sharedMaterial;
        bool ownMaterial;

        /// <summary>The renderer's own copy of its material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (!ownMaterial && sharedMaterial != null)
                {
                    sharedMaterial = new Material(sharedMaterial);
                    ownMaterial = true;
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; ownMaterial = true; }
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public class Collider : Behaviour
    {
        internal virtual Bounds LocalBounds
        {
            get
            {
                MeshFilter mf = GetComponent<MeshFilter>();
                return mf != null && mf.sharedMesh != null ? mf.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
            }
        }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        internal override Bounds LocalBounds { get { return new Bounds(center, size); } }
    }

    public sealed class SphereCollider : Collider { }

    public sealed class CapsuleCollider : Collider { }

    public sealed class MeshCollider : Collider { }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public static class Physics
    {
        /// <summary>Casts against the box colliders of active objects (other colliders by their mesh bounds).</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled) continue;
                Matrix4x4 toLocal = c.transform.worldToLocalMatrix;
                Ray local = new Ray(toLocal.MultiplyPoint3x4(ray.origin), toLocal.MultiplyVector(ray.direction));
                float d;
                if (!c.LocalBounds.IntersectRay(local, out d)) continue;
                Vector3 point = c.transform.TransformPoint(local.GetPoint(d));
                float dist = Vector3.Distance(ray.origin, point);
                if (dist > maxDistance || (found && dist >= hitInfo.distance)) continue;
                hitInfo = new RaycastHit { collider = c, point = point, distance = dist };
                found = true;
            }
            return found;
        }
    }

    public sealed class Light : Behaviour
    {
        public Color color = Color.white;
        public float range = 10;
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60;

        /// <summary>The enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); }
        }

        /// <summary>A world point in screen pixels through the camera's perspective; z is its distance ahead.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = transform.InverseTransformPoint(position);
            float f = Screen.height / 2f / Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            return new Vector3(Screen.width / 2f + f * p.x / p.z, Screen.height / 2f + f * p.y / p.z, p.z);
        }
    }

    public sealed class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        /// <summary>
        /// Any name is stored and read back in this stub, and no state machine reacts to it as one
        /// would in Unity.
        /// </summary>
        public void SetBool(string name, bool value) { bools[name] = value; }

        public bool GetBool(string name) { bool b; return bools.TryGetValue(name, out b) && b; }
    }

    public sealed class AudioClip : Object
    {
        float[] data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return (float)samples / frequency; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        /// <summary>Writes samples from offsetSamples on, wrapping round to the start of the clip.</summary>
        public bool SetData(float[] values, int offsetSamples)
        {
            for (int i = 0; i < values.Length; i++)
                data[(offsetSamples * channels + i) % data.Length] = values[i];
            return true;
        }

    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        float playStart = -1;
        int startSample;

        public bool isPlaying { get { return playStart >= 0 && clip != null && (loop || Elapsed < clip.samples); } }

        int Elapsed { get { return startSample + (int)((Time.time - playStart) * (clip == null ? 0 : clip.frequency)); } }

        /// <summary>The play position, advancing with the frame clock.</summary>
        public int timeSamples
        {
            get
            {
                if (playStart < 0 || clip == null) return startSample;
                int e = Elapsed;
                return loop ? e % clip.samples : Math.Min(e, clip.samples);
            }
            set { startSample = value; if (playStart >= 0) playStart = Time.time; }
        }

        public void Play() { playStart = Time.time; }
    }

    public sealed class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
    }

    /// <summary>
    /// Empty in this stub; none of Unity's camera members, such as Play or devices, exist, so no
    /// frames come from it.
    /// </summary>
    public sealed class WebCamTexture : Texture { }
}
