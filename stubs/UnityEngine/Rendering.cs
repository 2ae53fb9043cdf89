// Stand-in for Unity (UnityEngine, UnityEngine.Rendering): cameras, lights, textures, sprites, meshes and renderers; nothing is drawn. Not Unity's code.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox, Trilight, Flat, Custom }
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }
    public enum RenderTextureFormat { ARGB32, Default }
    public enum TextureFormat { RGB24, RGBA32, ARGB32 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum SpriteMeshType { FullRect, Tight }

    public sealed class Camera : Behaviour {
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor;
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f;
        public bool allowHDR = true, allowMSAA = true, useOcclusionCulling = true;
        public RenderTexture targetTexture;
        public void Render() { }
    }

    public sealed class Light : Behaviour {
        public LightType type = LightType.Point;
        public float intensity = 1f;
        public Color color = Color.white;
        public int cullingMask = -1;
        public LightShadows shadows;
    }

    public class Texture : Object {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode;
    }

    public sealed class Texture2D : Texture {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// The format and mip chain arguments are dropped; nothing of them is kept, unlike Unity.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
    }

    public sealed class RenderTexture : Texture {
        public int depth, antiAliasing = 1;
        public RenderTextureFormat format;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        /// <summary>
        /// Always reports success and allocates nothing; Release is likewise empty.
        /// </summary>
        public bool Create() => true;
        public void Release() { }
    }

    public static class ImageConversion {
        static readonly byte[] Png = { 137, 80, 78, 71, 13, 10, 26, 10 };

        /// Takes the size from a PNG's header; the pixels are not kept. False for bytes that are no PNG.
        public static bool LoadImage(this Texture2D tex, byte[] data) {
            // JPEG bytes return false here, whereas Unity's LoadImage also decodes JPEG.
            if (data == null || data.Length < 24 || !data.AsSpan(0, 8).SequenceEqual(Png)
                || data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R') return false;
            tex.width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
            tex.height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
            return true;
        }
    }

    public sealed class Sprite : Object {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// In pixels from the rect's corner, as Unity keeps it.
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }

        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f,
            uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default) =>
            new() { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit, border = border };
    }

    public class Material : Object { }

    public sealed class Font : Object { }

    /// The global shader values, stored and read back.
    public static class Shader {
        static readonly Dictionary<string, int> ids = new();
        static readonly Dictionary<int, Vector4> vectors = new();
        static readonly Dictionary<int, float> floats = new();

        public static int PropertyToID(string name) {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }

        public static void SetGlobalVector(int id, Vector4 value) => vectors[id] = value;
        public static Vector4 GetGlobalVector(int id) => vectors.GetValueOrDefault(id);
        public static void SetGlobalColor(int id, Color value) => vectors[id] = value;
        public static Color GetGlobalColor(int id) => vectors.GetValueOrDefault(id);
        public static void SetGlobalFloat(int id, float value) => floats[id] = value;
        public static float GetGlobalFloat(int id) => floats.GetValueOrDefault(id);
    }

    public static class RenderSettings {
        public static bool fog;
        public static AmbientMode ambientMode;
        public static Color ambientLight;
    }

    public struct LayerMask {
        /// Unity's built-in layer names; the others are unnamed.
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public static string LayerToName(int layer) => layer >= 0 && layer < names.Length ? names[layer] : "";
    }

    public struct LOD {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;
        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers) {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
        }
    }

    public sealed class LODGroup : Component {
        private LOD[] lods = Array.Empty<LOD>();
        public LOD[] GetLODs() => (LOD[])lods.Clone();
        public void SetLODs(LOD[] value) => lods = (LOD[])value.Clone();
    }

    public sealed class Mesh : Object {
        public Bounds bounds;
    }

    public sealed class MeshFilter : Component {
        public Mesh sharedMesh;
    }

    public class Renderer : Component {
        public bool enabled = true;
        public Material[] sharedMaterials = Array.Empty<Material>();
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;

        internal virtual Mesh Shape => null;

        /// The mesh's bounds carried through the transform: its eight corners, encapsulated.
        public Bounds bounds {
            get {
                var m = transform.localToWorldMatrix;
                var mesh = Shape;
                var box = new Bounds(m.GetColumn(3), Vector3.zero);
                if (mesh == null) return box;
                var b = mesh.bounds;
                for (int i = 0; i < 8; i++) {
                    var corner = b.center + Vector3.Scale(b.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    var p = m.MultiplyPoint3x4(corner);
                    if (i == 0) box = new Bounds(p, Vector3.zero);
                    else box.Encapsulate(p);
                }
                return box;
            }
        }
    }

    public sealed class MeshRenderer : Renderer {
        internal override Mesh Shape { get { var f = GetComponent<MeshFilter>(); return f != null ? f.sharedMesh : null; } }
    }

    public sealed class SkinnedMeshRenderer : Renderer {
        public Mesh sharedMesh;
        internal override Mesh Shape => sharedMesh;
    }
}
