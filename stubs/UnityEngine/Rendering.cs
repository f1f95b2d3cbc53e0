// Stand-in for the Unity engine: meshes, renderers, materials, textures, screen capture, the camera, particles,
// text meshes and animators. Nothing is drawn; each keeps the state the game reads back.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// Vertices, normals, texture coordinates and triangles; bounds follow the vertices.
    /// </summary>
    public class Mesh : Object
    {
        private Vector3[] verts = new Vector3[0];
        private Vector3[] normals = new Vector3[0];
        private Vector2[] uvs = new Vector2[0];
        private int[] triangles = new int[0];

        /// <summary>
        /// A copy of the vertices; setting replaces them.
        /// </summary>
        public Vector3[] vertices
        {
            get { return (Vector3[])verts.Clone(); }
            set { verts = (Vector3[])value.Clone(); }
        }

        public Bounds bounds => Bounds.Around(verts);

        public void SetVertices(List<Vector3> inVertices) => verts = inVertices.ToArray();

        public void SetNormals(List<Vector3> inNormals) => normals = inNormals.ToArray();

        public void SetUVs(int channel, List<Vector2> inUVs) => uvs = inUVs.ToArray();

        public void SetTriangles(List<int> inTriangles, int submesh) => triangles = inTriangles.ToArray();

        /// <summary>
        /// Each vertex's normal becomes the normalized sum of its triangles' face normals (area-weighted).
        /// </summary>
        public void RecalculateNormals()
        {
            normals = new Vector3[verts.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 a = verts[triangles[i + 1]] - verts[triangles[i]];
                Vector3 b = verts[triangles[i + 2]] - verts[triangles[i]];
                Vector3 face = Quaternion.Cross(a, b);
                for (int k = i; k < i + 3; k++)
                {
                    normals[triangles[k]] += face;
                }
            }
            for (int i = 0; i < normals.Length; i++)
            {
                normals[i] = normals[i].normalized;
            }
        }
    }

    /// <summary>
    /// Holds the mesh an object shows.
    /// </summary>
    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }

        public Mesh sharedMesh
        {
            get { return mesh; }
            set { mesh = value; }
        }
    }

    /// <summary>
    /// Shows an object's mesh with a material. material is this renderer's own copy of sharedMaterial, made on
    /// first use.
    /// </summary>
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;

        public Material sharedMaterial { get; set; }

        public Material material
        {
            get
            {
                if (sharedMaterial != null && sharedMaterial.owner != this)
                {
                    sharedMaterial = new Material(sharedMaterial) { owner = this };
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; }
        }

        /// <summary>
        /// The world box around the vertices of the object's mesh.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Mesh mesh = GetComponent<MeshFilter>()?.mesh;
                Vector3[] verts = mesh == null ? new Vector3[0] : mesh.vertices;
                if (verts.Length == 0)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                for (int i = 0; i < verts.Length; i++)
                {
                    verts[i] = transform.TransformPoint(verts[i]);
                }
                return Bounds.Around(verts);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    /// <summary>
    /// A surface's colour.
    /// </summary>
    public class Material : Object
    {
        internal Renderer owner;

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
        }

        public Color color { get; set; } = Color.white;
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public enum TextureFormat
    {
        ARGB32 = 5
    }

    /// <summary>
    /// An image; only its size is kept.
    /// </summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Takes the size of the PNG in data; false if data is not a PNG.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (data == null || data.Length < 24 || !data.AsSpan(0, 8).SequenceEqual(signature))
            {
                return false;
            }
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public static class Screen
    {
        public static int width => 1080;
        public static int height => 1920;
    }

    public static class ScreenCapture
    {
        /// <summary>
        /// Writes a blank (black) PNG of the screen's size at filename.
        /// </summary>
        public static void CaptureScreenshot(string filename)
        {
            int w = Screen.width, h = Screen.height;
            var raw = new byte[(w * 3 + 1) * h];
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true))
            {
                z.Write(raw, 0, raw.Length);
            }
            var header = new byte[13];
            BigEndian(header, 0, w);
            BigEndian(header, 4, h);
            header[8] = 8;
            header[9] = 2;
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            File.WriteAllBytes(filename, png.ToArray());
        }

        private static void Chunk(Stream png, string type, byte[] data)
        {
            var body = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++)
            {
                body[i] = (byte)type[i];
            }
            data.CopyTo(body, 4);
            var word = new byte[4];
            BigEndian(word, 0, data.Length);
            png.Write(word);
            png.Write(body);
            BigEndian(word, 0, (int)Crc32(body));
            png.Write(word);
        }

        private static uint Crc32(byte[] bytes)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return ~crc;
        }

        private static void BigEndian(byte[] into, int at, int value)
        {
            into[at] = (byte)(value >> 24);
            into[at + 1] = (byte)(value >> 16);
            into[at + 2] = (byte)(value >> 8);
            into[at + 3] = (byte)value;
        }
    }

    /// <summary>
    /// A perspective camera looking along its transform's forward axis.
    /// </summary>
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        /// <summary>
        /// The first active, enabled camera in play on an object tagged MainCamera.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.objects)
                {
                    Camera cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled && go.CompareTag("MainCamera") && Engine.Live(go))
                    {
                        return cam;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// (0,0) bottom left to (1,1) top right of the view; z is the depth in front of the camera.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = (float)Math.Tan(fieldOfView * Math.PI / 360.0) * p.z;
            float halfWidth = halfHeight * Screen.width / Screen.height;
            return new Vector3(0.5f + 0.5f * p.x / halfWidth, 0.5f + 0.5f * p.y / halfHeight, p.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }
    }

    /// <summary>
    /// A particle effect; it only keeps whether it was played and its start lifetime.
    /// </summary>
    public class ParticleSystem : Component
    {
        private float lifetime = 1f;

        public bool isPlaying { get; private set; }

        public MainModule main => new MainModule(this);

        public void Play()
        {
            isPlaying = true;
        }

        /// <summary>
        /// Reads and writes through to its particle system.
        /// </summary>
        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public float startLifetimeMultiplier
            {
                get { return system.lifetime; }
                set { system.lifetime = value; }
            }
        }
    }

    /// <summary>
    /// Text shown in the world.
    /// </summary>
    public class TextMesh : Component
    {
        public string text { get; set; } = "";
    }

    /// <summary>
    /// Plays named states; State is the one last played.
    /// </summary>
    public class Animator : Behaviour
    {
        public string State { get; private set; }

        public void Play(string stateName)
        {
            State = stateName;
        }
    }

    public class AnimationClip : Object
    {
    }
}
