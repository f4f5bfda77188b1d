// Stand-in for Unity UI: Graphic, MaskableGraphic, VertexHelper, mesh effects, canvas update registry and GraphicRaycaster.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);
        Transform transform { get; }
        void LayoutComplete();
        void GraphicUpdateComplete();
        bool IsDestroyed();
    }

    public interface IMeshModifier { void ModifyMesh(VertexHelper verts); }
    public interface IMaterialModifier { Material GetModifiedMaterial(Material baseMaterial); }
    public interface IMaskable { void RecalculateMasking(); }
    public interface IClippable { GameObject gameObject { get; } void RecalculateClipping(); RectTransform rectTransform { get; } }

    // Dirty elements wait here until Canvas.ForceUpdateCanvases (or PerformUpdate) rebuilds them.
    public class CanvasUpdateRegistry
    {
        static CanvasUpdateRegistry s_Instance;
        readonly List<ICanvasElement> m_Layout = new List<ICanvasElement>();
        readonly List<ICanvasElement> m_Graphic = new List<ICanvasElement>();
        protected CanvasUpdateRegistry() { Canvas.willRenderCanvases += PerformUpdate; EngineHost.Resetting += () => { m_Layout.Clear(); m_Graphic.Clear(); }; }
        public static CanvasUpdateRegistry instance => s_Instance ??= new CanvasUpdateRegistry();
        public static void RegisterCanvasElementForLayoutRebuild(ICanvasElement element) => TryRegisterCanvasElementForLayoutRebuild(element);
        public static bool TryRegisterCanvasElementForLayoutRebuild(ICanvasElement element) { if (instance.m_Layout.Contains(element)) return false; instance.m_Layout.Add(element); return true; }
        public static void RegisterCanvasElementForGraphicRebuild(ICanvasElement element) => TryRegisterCanvasElementForGraphicRebuild(element);
        public static bool TryRegisterCanvasElementForGraphicRebuild(ICanvasElement element) { if (instance.m_Graphic.Contains(element)) return false; instance.m_Graphic.Add(element); return true; }
        public static void UnRegisterCanvasElementForRebuild(ICanvasElement element) { instance.m_Layout.Remove(element); instance.m_Graphic.Remove(element); }
        /// <summary>
        /// Both checks always give false in this stub, even while PerformUpdate is running, whereas
        /// Unity returns true during its layout or graphic rebuild pass.
        /// </summary>
        public static bool IsRebuildingLayout() => false;
        public static bool IsRebuildingGraphics() => false;
        /// <summary>
        /// Here each element runs all of its stages before the next element starts, and the layout
        /// queue is not sorted, whereas Unity runs each stage over the whole queue before moving on
        /// to the next stage and sorts layout elements by hierarchy depth first.
        /// </summary>
        static void Run(List<ICanvasElement> list, CanvasUpdate from, CanvasUpdate to, bool layout)
        {
            var items = list.ToArray();
            list.Clear();
            foreach (var e in items)
            {
                if (e == null || e.IsDestroyed()) continue;
                try
                {
                    for (var u = from; u <= to; u++) e.Rebuild(u);
                    if (layout) e.LayoutComplete(); else e.GraphicUpdateComplete();
                }
                catch (Exception ex) { Debug.LogException(ex); }
            }
        }
        void PerformUpdate()
        {
            Run(m_Layout, CanvasUpdate.Prelayout, CanvasUpdate.PostLayout, true);
            Run(m_Graphic, CanvasUpdate.PreRender, CanvasUpdate.LatePreRender, false);
        }
    }

    public class VertexHelper : IDisposable
    {
        readonly List<UIVertex> m_Verts = new List<UIVertex>();
        readonly List<int> m_Indices = new List<int>();
        public VertexHelper() { }
        /// <summary>
        /// Normals and tangents get fixed values and uv1 stays zero instead of being copied from
        /// the mesh, unlike Unity, which reads those channels from it.
        /// </summary>
        public VertexHelper(Mesh m)
        {
            var pos = m.vertices; var cols = m.colors32; var uvs = m.uv; var tris = m.triangles;
            for (int i = 0; i < pos.Length; i++)
                m_Verts.Add(new UIVertex { position = pos[i], color = i < cols.Length ? cols[i] : new Color32(255, 255, 255, 255), uv0 = i < uvs.Length ? (Vector4)uvs[i] : Vector4.zero, normal = Vector3.back, tangent = new Vector4(1, 0, 0, -1) });
            m_Indices.AddRange(tris);
        }
        public int currentVertCount => m_Verts.Count;
        public int currentIndexCount => m_Indices.Count;
        public void Clear() { m_Verts.Clear(); m_Indices.Clear(); }
        public void Dispose() => Clear();
        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = m_Verts[i];
        public void SetUIVertex(UIVertex vertex, int i) => m_Verts[i] = vertex;
        public void AddVert(UIVertex v) => m_Verts.Add(v);
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0, Vector4 uv1, Vector3 normal, Vector4 tangent)
            => m_Verts.Add(new UIVertex { position = position, color = color, uv0 = uv0, uv1 = uv1, normal = normal, tangent = tangent });
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0) => AddVert(position, color, uv0, Vector4.zero, Vector3.back, new Vector4(1, 0, 0, -1));
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0) => AddVert(position, color, new Vector4(uv0.x, uv0.y, 0, 0));
        public void AddTriangle(int idx0, int idx1, int idx2) { m_Indices.Add(idx0); m_Indices.Add(idx1); m_Indices.Add(idx2); }
        public void AddUIVertexQuad(UIVertex[] verts)
        {
            int start = currentVertCount;
            for (int i = 0; i < 4; i++) AddVert(verts[i]);
            AddTriangle(start, start + 1, start + 2);
            AddTriangle(start + 2, start + 3, start);
        }
        /// <summary>
        /// Only uv0 is written to the mesh; Unity also fills the uv1 to uv3 channels.
        /// </summary>
        public void FillMesh(Mesh mesh)
        {
            mesh.Clear();
            if (m_Verts.Count >= 65000) throw new ArgumentException("Mesh can not have more than 65000 vertices");
            var pos = new Vector3[m_Verts.Count]; var cols = new Color32[m_Verts.Count]; var uvs = new Vector2[m_Verts.Count];
            var normals = new Vector3[m_Verts.Count]; var tangents = new Vector4[m_Verts.Count];
            for (int i = 0; i < m_Verts.Count; i++)
            {
                var v = m_Verts[i];
                pos[i] = v.position; cols[i] = v.color; uvs[i] = v.uv0; normals[i] = v.normal; tangents[i] = v.tangent;
            }
            mesh.vertices = pos; mesh.colors32 = cols; mesh.uv = uvs; mesh.normals = normals; mesh.tangents = tangents;
            mesh.triangles = m_Indices.ToArray();
            mesh.RecalculateBounds();
        }
    }

    [DisallowMultipleComponent, RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer)), ExecuteAlways]
    public abstract class Graphic : UIBehaviour, ICanvasElement
    {
        static Material s_DefaultUI;
        public static Material defaultGraphicMaterial => s_DefaultUI != null ? s_DefaultUI : (s_DefaultUI = new Material(Shader.Find("UI/Default")));
        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        protected bool m_VertsDirty, m_MaterialDirty, m_LayoutDirty;
        CanvasRenderer m_CanvasRenderer;
        RectTransform m_RectTransform;
        Canvas m_Canvas;
        Mesh m_CachedMesh;

        public virtual Color color { get => m_Color; set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public virtual Material defaultMaterial => defaultGraphicMaterial;
        public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial; set { if (m_Material == value) return; m_Material = value; SetMaterialDirty(); } }
        public virtual Material materialForRendering
        {
            get
            {
                var m = material;
                foreach (var c in GetComponents<Component>()) if (c is IMaterialModifier mod) m = mod.GetModifiedMaterial(m);
                return m;
            }
        }
        public virtual Texture mainTexture => material != null ? material.mainTexture : null;
        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null) m_CanvasRenderer = GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
                return m_CanvasRenderer;
            }
        }
        public RectTransform rectTransform => m_RectTransform != null ? m_RectTransform : (m_RectTransform = GetComponent<RectTransform>());
        public Canvas canvas => m_Canvas != null ? m_Canvas : (m_Canvas = GetComponentInParent<Canvas>());
        /// <summary>
        /// Counts transform ancestors, whereas Unity returns the canvas renderer's absolute render
        /// depth, which is -1 when the graphic is not drawn.
        /// </summary>
        public int depth { get { int d = 0; for (var t = transform; t != null; t = t.parent) d++; return d; } }

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        /// <summary>
        /// Only sets the flag; Unity also queues the layout for rebuild through LayoutRebuilder.
        /// </summary>
        public virtual void SetLayoutDirty() { m_LayoutDirty = true; }
        public virtual void SetVerticesDirty() { m_VertsDirty = true; CanvasUpdateRegistry.RegisterCanvasElementForGraphicRebuild(this); }
        public virtual void SetMaterialDirty() { m_MaterialDirty = true; CanvasUpdateRegistry.RegisterCanvasElementForGraphicRebuild(this); }

        protected override void OnEnable() { base.OnEnable(); m_Canvas = null; SetAllDirty(); }
        protected override void OnDisable() { CanvasUpdateRegistry.UnRegisterCanvasElementForRebuild(this); base.OnDisable(); }
        protected override void OnTransformParentChanged() { base.OnTransformParentChanged(); m_Canvas = null; SetAllDirty(); }
        protected override void OnRectTransformDimensionsChange() { SetVerticesDirty(); }
        protected override void OnDidApplyAnimationProperties() { SetAllDirty(); }

        public virtual void Rebuild(CanvasUpdate update)
        {
            if (update != CanvasUpdate.PreRender) return;
            if (m_VertsDirty) { UpdateGeometry(); m_VertsDirty = false; }
            if (m_MaterialDirty) { UpdateMaterial(); m_MaterialDirty = false; }
        }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }

        protected virtual void UpdateMaterial() { canvasRenderer.SetMaterial(materialForRendering, 0); canvasRenderer.SetTexture(mainTexture); }
        protected virtual void UpdateGeometry()
        {
            var vh = new VertexHelper();
            if (rectTransform != null && rectTransform.rect.width >= 0 && rectTransform.rect.height >= 0) OnPopulateMesh(vh);
            foreach (var c in GetComponents<Component>())
                if (c is IMeshModifier mod && (!(c is Behaviour b) || b.enabled)) mod.ModifyMesh(vh);
            m_CachedMesh ??= new Mesh();
            vh.FillMesh(m_CachedMesh);
            canvasRenderer.SetMesh(m_CachedMesh);
        }

        // A quad over the pixel-adjusted rect, in this graphic's colour.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect();
            var v = new Vector4(r.x, r.y, r.x + r.width, r.y + r.height);
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(v.x, v.y), c, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(v.x, v.w), c, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(v.z, v.w), c, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(v.z, v.y), c, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        /// <summary>
        /// The rect and the point come back unchanged; Unity snaps them to pixels when the canvas
        /// is pixel perfect.
        /// </summary>
        public Rect GetPixelAdjustedRect() => rectTransform != null ? rectTransform.rect : default;
        public Vector2 PixelAdjustPoint(Vector2 point) => point;
        public virtual void SetNativeSize() { }

        // Hit if every raycast filter from here up (CanvasGroups until one ignores its parents) lets it through.
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return false;
            bool ignoreGroups = false;
            for (var t = transform; t != null; t = t.parent)
            {
                foreach (var c in t.GetComponents<Component>())
                {
                    if (c is Behaviour b && !b.enabled) continue;
                    if (c is CanvasGroup g)
                    {
                        if (ignoreGroups) continue;
                        if (g.ignoreParentGroups) ignoreGroups = true;
                        if (!g.blocksRaycasts) return false;
                    }
                    else if (c is ICanvasRaycastFilter f && !f.IsRaycastLocationValid(sp, eventCamera)) return false;
                }
                if (t.GetComponent<Canvas>() is Canvas cv && cv.overrideSorting) break;
            }
            return true;
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        /// <summary>
        /// The colour is applied at once, ignoring duration and ignoreTimeScale, whereas Unity
        /// tweens it over the duration; CrossFadeAlpha below likewise sets alpha immediately.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            var cur = canvasRenderer.GetColor();
            if (useRGB) { cur.r = targetColor.r; cur.g = targetColor.g; cur.b = targetColor.b; }
            if (useAlpha) cur.a = targetColor.a;
            canvasRenderer.SetColor(cur);
        }
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);

        Transform ICanvasElement.transform => transform;
        bool ICanvasElement.IsDestroyed() => IsDestroyed();
    }

    public abstract class MaskableGraphic : Graphic, IClippable, IMaskable, IMaterialModifier
    {
        [Serializable] public class CullStateChangedEvent : UnityEvent<bool> { }
        [SerializeField] bool m_Maskable = true;
        [SerializeField] CullStateChangedEvent m_OnCullStateChanged = new CullStateChangedEvent();
        public CullStateChangedEvent onCullStateChanged { get => m_OnCullStateChanged; set => m_OnCullStateChanged = value; }
        public bool maskable { get => m_Maskable; set { if (m_Maskable == value) return; m_Maskable = value; SetMaterialDirty(); } }
        public bool isMaskingGraphic { get; set; }
        /// <summary>
        /// Masking and clipping do nothing in this stub: the material comes back unchanged, and
        /// Cull and SetClipRect ignore their arguments, whereas Unity swaps in a stencil material
        /// when masked, sets the renderer's cull flag, raises onCullStateChanged and enables rect
        /// clipping.
        /// </summary>
        public virtual Material GetModifiedMaterial(Material baseMaterial) => baseMaterial;
        public virtual void RecalculateClipping() { }
        public virtual void RecalculateMasking() { SetMaterialDirty(); }
        public virtual void Cull(Rect clipRect, bool validRect) { }
        public virtual void SetClipRect(Rect clipRect, bool validRect) { }
    }

    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        Graphic m_Graphic;
        protected Graphic graphic => m_Graphic != null ? m_Graphic : (m_Graphic = GetComponent<Graphic>());
        protected override void OnEnable() { base.OnEnable(); if (graphic != null) graphic.SetVerticesDirty(); }
        protected override void OnDisable() { if (graphic != null) graphic.SetVerticesDirty(); base.OnDisable(); }
        protected override void OnDidApplyAnimationProperties() { if (graphic != null) graphic.SetVerticesDirty(); }
        public virtual void ModifyMesh(Mesh mesh) { using (var vh = new VertexHelper(mesh)) { ModifyMesh(vh); vh.FillMesh(mesh); } }
        public abstract void ModifyMesh(VertexHelper vh);
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects { None = 0, TwoD = 1, ThreeD = 2, All = 3 }
        /// <summary>
        /// ignoreReversedGraphics and blockingObjects are only stored, and Raycast below applies
        /// neither, unlike Unity, which skips back-facing graphics and hits blocked by 2D or 3D
        /// objects.
        /// </summary>
        [SerializeField] bool m_IgnoreReversedGraphics = true;
        [SerializeField] BlockingObjects m_BlockingObjects = BlockingObjects.None;
        [SerializeField] protected LayerMask m_BlockingMask = -1;
        public bool ignoreReversedGraphics { get => m_IgnoreReversedGraphics; set => m_IgnoreReversedGraphics = value; }
        public BlockingObjects blockingObjects { get => m_BlockingObjects; set => m_BlockingObjects = value; }
        Canvas canvas => GetComponent<Canvas>();
        public override int sortOrderPriority => canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.sortingOrder : base.sortOrderPriority;
        public override Camera eventCamera => canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;

        // Every raycast-target graphic under this canvas whose rect holds the point; later in the hierarchy = on top.
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var cv = canvas;
            if (cv == null) return;
            cv.rootCanvas.FitScreen();
            var cam = eventCamera;
            var graphics = GetComponentsInChildren<Graphic>();
            for (int i = 0; i < graphics.Length; i++)
            {
                var g = graphics[i];
                if (!g.raycastTarget || !g.isActiveAndEnabled || g.canvasRenderer.cull) continue;
                if (g.canvas != cv) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, cam)) continue;
                if (!g.Raycast(eventData.position, cam)) continue;
                float dist = cam == null ? 0f : Vector3.Distance(cam.transform.position, g.transform.position);
                // Results stay in child order, with depth set to the index in
                // GetComponentsInChildren; Unity sorts hits by the graphics' render depth, deepest
                // first.
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = g.gameObject, module = this, distance = dist, index = resultAppendList.Count,
                    depth = i, sortingLayer = cv.sortingLayerID, sortingOrder = cv.sortingOrder,
                    screenPosition = eventData.position, worldPosition = g.transform.position, worldNormal = -g.transform.forward
                });
            }
        }
    }
}
