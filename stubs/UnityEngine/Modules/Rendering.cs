// Stand-in for the Unity engine: shaders, materials and renderers that keep their values (nothing is drawn).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2, CustomProvided = 4 }
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
    public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }
    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }
    public enum CopyTextureSupport { None = 0, Basic = 1, Copy3D = 2, DifferentTypes = 4, TextureToRT = 8, RTToTexture = 16 }
    public sealed class SortingGroup : Behaviour
    {
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
    }
}

namespace UnityEngine
{
    public enum ShadowQuality { Disable, HardOnly, All }

    public struct SortingLayer
    {
        static readonly string[] names = { "Default" };
        public int id { get; private set; }
        public string name => IDToName(id);
        public int value => GetLayerValueFromID(id);
        public static SortingLayer[] layers => names.Select((n, i) => new SortingLayer { id = i }).ToArray();
        public static string IDToName(int id) => id >= 0 && id < names.Length ? names[id] : "<unknown layer>";
        public static int GetLayerValueFromID(int id) => id;
    }

    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }

    public sealed class ShaderVariantCollection : Object
    {
        public bool isWarmedUp { get; private set; }
        /// <summary>
        /// Only the flag is set here; Unity compiles the collection's shader variants when warming
        /// it up.
        /// </summary>
        public void WarmUp() => isWarmedUp = true;
    }
    public enum ShadowResolution { Low, Medium, High, VeryHigh }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly List<string> names = new List<string>();
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        public static int PropertyToID(string name)
        {
            lock (ids) { if (!ids.TryGetValue(name, out var id)) { id = names.Count; names.Add(name); ids[name] = id; } return id; }
        }
        internal static string IdToName(int id) { lock (ids) return id >= 0 && id < names.Count ? names[id] : null; }
        // Any shader name is found; the same name gives the same shader.
        public static Shader Find(string name) { if (!found.TryGetValue(name, out var s)) found[name] = s = new Shader { name = name }; return s; }
        public int renderQueue { get; set; } = 2000;
    }

    // Named values shared by Material and MaterialPropertyBlock.
    public class PropertySheet
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        protected T Get<T>(string n, T d) => values.TryGetValue(n, out var v) && v is T t ? t : d;
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetFloat(int nameID, float value) => SetFloat(Shader.IdToName(nameID), value);
        public float GetFloat(string name) => Get(name, 0f);
        public float GetFloat(int nameID) => GetFloat(Shader.IdToName(nameID));
        public void SetInt(string name, int value) => values[name] = (float)value;
        public void SetInt(int nameID, int value) => SetInt(Shader.IdToName(nameID), value);
        public int GetInt(string name) => (int)GetFloat(name);
        public int GetInt(int nameID) => GetInt(Shader.IdToName(nameID));
        public void SetColor(string name, Color value) => values[name] = value;
        public void SetColor(int nameID, Color value) => SetColor(Shader.IdToName(nameID), value);
        public Color GetColor(string name) => Get(name, default(Color));
        public Color GetColor(int nameID) => GetColor(Shader.IdToName(nameID));
        public void SetVector(string name, Vector4 value) => values[name] = value;
        public void SetVector(int nameID, Vector4 value) => SetVector(Shader.IdToName(nameID), value);
        public Vector4 GetVector(string name) => Get(name, default(Vector4));
        public Vector4 GetVector(int nameID) => GetVector(Shader.IdToName(nameID));
        public void SetVectorArray(string name, Vector4[] values) => this.values[name] = values.ToArray();
        public void SetVectorArray(int nameID, Vector4[] values) => SetVectorArray(Shader.IdToName(nameID), values);
        public void SetVectorArray(int nameID, List<Vector4> values) => SetVectorArray(Shader.IdToName(nameID), values.ToArray());
        public void SetTexture(string name, Texture value) => values[name] = value;
        public void SetTexture(int nameID, Texture value) => SetTexture(Shader.IdToName(nameID), value);
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public Texture GetTexture(int nameID) => GetTexture(Shader.IdToName(nameID));
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Sheet s = new Sheet();
        sealed class Sheet : PropertySheet { }
        public bool isEmpty => s.values.Count == 0;
        public void Clear() => s.values.Clear();
        public void SetFloat(string name, float value) => s.SetFloat(name, value);
        public void SetFloat(int nameID, float value) => s.SetFloat(nameID, value);
        public float GetFloat(int nameID) => s.GetFloat(nameID);
        public void SetColor(string name, Color value) => s.SetColor(name, value);
        public void SetColor(int nameID, Color value) => s.SetColor(nameID, value);
        public Color GetColor(int nameID) => s.GetColor(nameID);
        public void SetVector(string name, Vector4 value) => s.SetVector(name, value);
        public void SetVector(int nameID, Vector4 value) => s.SetVector(nameID, value);
        public Vector4 GetVector(int nameID) => s.GetVector(nameID);
        public void SetVectorArray(string name, Vector4[] values) => s.SetVectorArray(name, values);
        public void SetVectorArray(int nameID, Vector4[] values) => s.SetVectorArray(nameID, values);
        public void SetVectorArray(int nameID, List<Vector4> values) => s.SetVectorArray(nameID, values);
        public void SetTexture(int nameID, Texture value) => s.SetTexture(nameID, value);
        internal void CopyFrom(MaterialPropertyBlock o) { s.values.Clear(); foreach (var kv in o.s.values) s.values[kv.Key] = kv.Value; }
    }

    public class Material : Object
    {
        readonly Sheet sheet = new Sheet();
        sealed class Sheet : PropertySheet { }
        readonly HashSet<string> keywords = new HashSet<string>();
        int? queue;
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source) { name = source.name; CopyPropertiesFromMaterial(source); }
        internal override Object CloneObject() => new Material(this);

        public Shader shader { get; set; }
        public int renderQueue { get => queue ?? (shader != null ? shader.renderQueue : 2000); set => queue = value < 0 ? null : value; }
        public bool enableInstancing { get; set; }
        public string[] shaderKeywords { get => keywords.ToArray(); set { keywords.Clear(); foreach (var k in value ?? Array.Empty<string>()) keywords.Add(k); } }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        /// <summary>
        /// A stored all-zero _MainTex_ST reads back as scale (1,1) here, so setting the scale to
        /// (0,0) with a zero offset also reads as (1,1). Unity returns the stored zero scale.
        /// </summary>
        public Vector2 mainTextureScale { get { var v = sheet.GetVector("_MainTex_ST"); return v == Vector4.zero ? Vector2.one : new Vector2(v.x, v.y); } set { var o = mainTextureOffset; sheet.SetVector("_MainTex_ST", new Vector4(value.x, value.y, o.x, o.y)); } }
        public Vector2 mainTextureOffset { get { var v = sheet.GetVector("_MainTex_ST"); return new Vector2(v.z, v.w); } set { var s = mainTextureScale; sheet.SetVector("_MainTex_ST", new Vector4(s.x, s.y, value.x, value.y)); } }

        // A property is there once set on this material; every shader here has _Color and _MainTex.
        public bool HasProperty(string name) => name != null && (name == "_Color" || name == "_MainTex" || sheet.values.ContainsKey(name));
        public bool HasProperty(int nameID) => HasProperty(Shader.IdToName(nameID));
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        /// <summary>
        /// Every pass is reported as usable here and nothing is bound. In Unity, SetPass activates
        /// that shader pass for the immediate drawing that follows it.
        /// </summary>
        public bool SetPass(int pass) => true;
        public void CopyPropertiesFromMaterial(Material mat)
        {
            shader = mat.shader; queue = mat.queue; enableInstancing = mat.enableInstancing;
            sheet.values.Clear(); foreach (var kv in mat.sheet.values) sheet.values[kv.Key] = kv.Value;
            keywords.Clear(); keywords.UnionWith(mat.keywords);
        }
        public void SetFloat(string name, float value) => sheet.SetFloat(name, value);
        public void SetFloat(int nameID, float value) => sheet.SetFloat(nameID, value);
        public float GetFloat(string name) => sheet.GetFloat(name);
        public float GetFloat(int nameID) => sheet.GetFloat(nameID);
        public void SetInt(string name, int value) => sheet.SetInt(name, value);
        public void SetInt(int nameID, int value) => sheet.SetInt(nameID, value);
        public int GetInt(string name) => sheet.GetInt(name);
        public int GetInt(int nameID) => sheet.GetInt(nameID);
        public void SetColor(string name, Color value) => sheet.SetColor(name, value);
        public void SetColor(int nameID, Color value) => sheet.SetColor(nameID, value);
        public Color GetColor(string name) => sheet.GetColor(name);
        public Color GetColor(int nameID) => sheet.GetColor(nameID);
        public void SetVector(string name, Vector4 value) => sheet.SetVector(name, value);
        public void SetVector(int nameID, Vector4 value) => sheet.SetVector(nameID, value);
        public Vector4 GetVector(string name) => sheet.GetVector(name);
        public Vector4 GetVector(int nameID) => sheet.GetVector(nameID);
        public void SetTexture(string name, Texture value) => sheet.SetTexture(name, value);
        public void SetTexture(int nameID, Texture value) => sheet.SetTexture(nameID, value);
        public Texture GetTexture(string name) => sheet.GetTexture(name);
        public Texture GetTexture(int nameID) => sheet.GetTexture(nameID);
    }

    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        bool instanced;
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        internal override Object CloneObject()
        {
            var c = (Renderer)base.CloneObject(); c.mats = (Material[])mats.Clone(); c.instanced = false;
            c.block = new MaterialPropertyBlock(); c.block.CopyFrom(block); return c;
        }

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Here visibility follows only the enabled flag and whether the object is active in the
        /// hierarchy. Unity reports a renderer as visible only when some camera actually sees it.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public bool allowOcclusionWhenDynamic { get; set; } = true;
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }

        public Material sharedMaterial { get => mats.Length > 0 ? mats[0] : null; set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; } }
        public Material[] sharedMaterials { get => (Material[])mats.Clone(); set => mats = (Material[])(value ?? new Material[0]).Clone(); }
        // The first read of material(s) gives this renderer its own copies, as in Unity.
        public Material material { get => materials.FirstOrDefault(); set => sharedMaterial = value; }
        public Material[] materials
        {
            get { if (!instanced) { mats = mats.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray(); instanced = true; } return (Material[])mats.Clone(); }
            set { mats = (Material[])(value ?? new Material[0]).Clone(); instanced = true; }
        }
        public void GetSharedMaterials(List<Material> m) { m.Clear(); m.AddRange(mats); }
        public void SetPropertyBlock(MaterialPropertyBlock properties) { if (properties == null) block.Clear(); else block.CopyFrom(properties); }
        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.CopyFrom(block);
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);
        public Bounds bounds
        {
            get
            {
                var lb = LocalBounds; var m = transform.localToWorldMatrix; var e = lb.extents;
                var b = new Bounds(m.MultiplyPoint3x4(lb.center), Vector3.zero);
                for (int i = 0; i < 8; i++) b.Encapsulate(m.MultiplyPoint3x4(lb.center + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds LocalBounds { get { var f = GetComponent<MeshFilter>(); return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : default; } }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Bounds localBounds { get => local ?? (sharedMesh != null ? sharedMesh.bounds : default); set => local = value; }
        Bounds? local;
        internal override Bounds LocalBounds => localBounds;
    }

    public sealed class MeshFilter : Component
    {
        Mesh shared; bool own;
        public Mesh sharedMesh { get => shared; set { shared = value; own = false; } }
        // Reading mesh gives this filter its own copy, as in Unity.
        public Mesh mesh
        {
            get { if (!own && shared != null) { var m = new Mesh { name = shared.name + " Instance" }; m.CopyFrom(shared); shared = m; } own = true; return shared ??= new Mesh(); }
            set { shared = value; own = true; }
        }
        internal override Object CloneObject() { var c = (MeshFilter)base.CloneObject(); c.own = false; return c; }
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public int positionCount { get => points.Length; set => Array.Resize(ref points, Math.Max(0, value)); }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public Gradient colorGradient { get; set; } = new Gradient();
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];
        /// <summary>
        /// This replaces the whole point array, so positionCount becomes the length of the given
        /// array. Unity copies points into the existing positions and does not change
        /// positionCount.
        /// </summary>
        public void SetPositions(Vector3[] positions) { points = positions.ToArray(); }
        internal override Object CloneObject() { var c = (LineRenderer)base.CloneObject(); c.points = points.ToArray(); return c; }
        internal override Bounds LocalBounds
        {
            get
            {
                if (points.Length == 0) return default;
                var b = new Bounds(points[0], Vector3.zero); foreach (var p in points) b.Encapsulate(p);
                if (useWorldSpace) { var m = transform.worldToLocalMatrix; var lb = new Bounds(m.MultiplyPoint3x4(points[0]), Vector3.zero); foreach (var p in points) lb.Encapsulate(m.MultiplyPoint3x4(p)); return lb; }
                return b;
            }
        }
    }

    // Immediate drawing: nothing is drawn here.
    public static class Graphics
    {
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera = null, int submeshIndex = 0, MaterialPropertyBlock properties = null, bool castShadows = true, bool receiveShadows = true, bool useLightProbes = true) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera = null, int submeshIndex = 0, MaterialPropertyBlock properties = null, bool castShadows = true, bool receiveShadows = true, bool useLightProbes = true) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties = null, ShadowCastingMode castShadows = ShadowCastingMode.On, bool receiveShadows = true, int layer = 0, Camera camera = null) { }
        public static void Blit(Texture source, RenderTexture dest) => Copy(source, dest);
        /// <summary>
        /// The material and pass are ignored, so the source pixels are only copied, scaled to the
        /// destination. Unity renders the source through the material's shader.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) => Copy(source, dest);
        /// <summary>
        /// Here the pixels are scaled to fit a destination of a different size. Unity's CopyTexture
        /// needs matching sizes and does no scaling.
        /// </summary>
        public static void CopyTexture(Texture src, Texture dst) => Copy(src, dst);
        public static void SetRenderTarget(RenderTexture rt) => RenderTexture.active = rt;
        // Nearest-sample copy of the pixels, scaled to the destination size.
        static void Copy(Texture s, Texture d)
        {
            if (s == null || d == null || s.w == 0 || s.h == 0) return;
            for (int y = 0; y < d.h; y++) for (int x = 0; x < d.w; x++) d.px[y * d.w + x] = s.px[(y * s.h / d.h) * s.w + x * s.w / d.w];
        }
    }

    public static class GL
    {
        public const int QUADS = 7;

        /// <summary>
        /// Begin, End and the vertex calls record nothing here. In Unity they draw the submitted
        /// vertices when End is called.
        /// </summary>
        public static void Begin(int mode) { }
        public static void End() { }
        public static void LoadOrtho() { }
        public static void Vertex3(float x, float y, float z) { }
        public static void TexCoord(Vector3 v) { }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
        public static float shadowDistance { get; set; } = 150f;
        public static float lodBias { get; set; } = 1f;
    }
}
