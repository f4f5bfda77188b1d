// Stand-in for Unity UI: Canvas, CanvasGroup, CanvasRenderer, UIVertex, RectTransformUtility (plain maths), RectOffset, driven-rect records.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public interface ICanvasRaycastFilter { bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera); }

    [RequireComponent(typeof(RectTransform)), DisallowMultipleComponent]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public bool pixelPerfect { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public int targetDisplay { get; set; }
        float m_ScaleFactor = 1f;
        public float scaleFactor { get => isRootCanvas ? m_ScaleFactor : rootCanvas.scaleFactor; set => m_ScaleFactor = value; }
        public bool isRootCanvas => ParentCanvas() == null;
        public Canvas rootCanvas { get { var c = this; for (var p = c.ParentCanvas(); p != null; p = p.ParentCanvas()) c = p; return c; } }
        /// <summary>
        /// renderOrder only echoes sortingOrder in this stub, whereas Unity reports the order in
        /// which the canvas is emitted for rendering.
        /// </summary>
        public int renderOrder => sortingOrder;
        /// <summary>
        /// This stub always gives the full screen, whatever the render mode or camera, while Unity
        /// gives a Screen Space - Camera canvas the pixel rect of its camera.
        /// </summary>
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
        Canvas ParentCanvas()
        {
            for (var t = transform.parent; t != null; t = t.parent)
            {
                var c = t.GetComponent<Canvas>();
                if (c != null) return c;
            }
            return null;
        }
        static readonly List<Canvas> s_Canvases = new List<Canvas>();
        static Canvas()
        {
            EngineHost.PostLateUpdate += () =>
            {
                s_Canvases.RemoveAll(c => c == null);
                foreach (var c in s_Canvases.ToArray()) c.FitScreen();
                willRenderCanvases?.Invoke();
            };
            EngineHost.Resetting += () => s_Canvases.Clear();
        }
        public Canvas() { s_Canvases.Add(this); }
        // A root overlay canvas covers the screen: centred on it, sized to it over the scale factor.
        internal void FitScreen()
        {
            if (renderMode != RenderMode.ScreenSpaceOverlay || !isRootCanvas || !(transform is RectTransform rt)) return;
            float s = scaleFactor <= 0 ? 1 : scaleFactor;
            rt.localScale = new Vector3(s, s, s);
            rt.sizeDelta = new Vector2(Screen.width / s, Screen.height / s);
            rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
        }
        public static event Action willRenderCanvases;
        public static void ForceUpdateCanvases() => willRenderCanvases?.Invoke();
    }

    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] bool m_BlocksRaycasts = true;
        [SerializeField] bool m_IgnoreParentGroups;
        public float alpha { get => m_Alpha; set { var v = Mathf.Clamp01(value); if (m_Alpha != v) { m_Alpha = v; Changed(); } } }
        public bool interactable { get => m_Interactable; set { if (m_Interactable != value) { m_Interactable = value; Changed(); } } }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set { if (m_BlocksRaycasts != value) { m_BlocksRaycasts = value; Changed(); } } }
        public bool ignoreParentGroups { get => m_IgnoreParentGroups; set { if (m_IgnoreParentGroups != value) { m_IgnoreParentGroups = value; Changed(); } } }
        void OnEnable() => Changed();
        void OnDisable() => Changed();
        // UI behaviours on this object and below hear of the change (OnCanvasGroupChanged).
        void Changed()
        {
            if (gameObject == null || !gameObject.activeInHierarchy) return;
            foreach (var b in GetComponentsInChildren<UnityEngine.EventSystems.UIBehaviour>()) b.CanvasGroupChanged();
        }
        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => blocksRaycasts;
    }

    public sealed class CanvasRenderer : Component
    {
        Color m_Color = Color.white;
        readonly List<Material> m_Materials = new List<Material>();
        public Mesh mesh { get; private set; }
        public Texture texture { get; private set; }
        public bool cull { get; set; }
        public int materialCount { get => m_Materials.Count; set { while (m_Materials.Count < value) m_Materials.Add(null); if (m_Materials.Count > value) m_Materials.RemoveRange(value, m_Materials.Count - value); } }
        public void SetColor(Color color) => m_Color = color;
        public Color GetColor() => m_Color;
        public void SetAlpha(float alpha) => m_Color.a = alpha;
        public float GetAlpha() => m_Color.a;
        // Own alpha times the alpha of every enclosing CanvasGroup up to one that ignores its parents.
        public float GetInheritedAlpha()
        {
            float a = m_Color.a;
            for (var t = transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g == null || !g.enabled) continue;
                a *= g.alpha;
                if (g.ignoreParentGroups) break;
            }
            return a;
        }
        public void SetMesh(Mesh m) => mesh = m;
        public void SetMaterial(Material material, int index) { if (materialCount <= index) materialCount = index + 1; m_Materials[index] = material; }
        public void SetMaterial(Material material, Texture tex) { SetMaterial(material, 0); texture = tex; }
        public Material GetMaterial(int index = 0) => index < m_Materials.Count ? m_Materials[index] : null;
        public void SetTexture(Texture tex) => texture = tex;
        public void Clear() { mesh = null; texture = null; m_Materials.Clear(); }
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector4 uv0, uv1, uv2, uv3;
        public static UIVertex simpleVert = new UIVertex { normal = Vector3.back, tangent = new Vector4(1, 0, 0, -1), color = new Color32(255, 255, 255, 255) };
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
            => cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);

        // Hits the rect's plane with the camera ray through the screen point (no camera: screen space = world space).
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Vector3 origin, dir;
            if (cam == null) { origin = new Vector3(screenPoint.x, screenPoint.y, -1000f); dir = Vector3.forward; }
            else { var ray = cam.ScreenPointToRay(screenPoint); origin = ray.origin; dir = ray.direction; }
            Vector3 normal = rect.rotation * Vector3.back;
            float denom = Vector3.Dot(dir, normal);
            if (Mathf.Abs(denom) < 1e-6f) return false;
            // A hit counts here even when dist is negative, that is, when the plane lies behind
            // the ray origin. Unity goes through Plane.Raycast, which reports a miss in that case.
            float dist = Vector3.Dot(rect.position - origin, normal) / denom;
            worldPoint = origin + dir * dist;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
            => ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local) && rect.rect.Contains(local);
    }
}

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        [SerializeField] int m_Left, m_Right, m_Top, m_Bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { m_Left = left; m_Right = right; m_Top = top; m_Bottom = bottom; }
        public int left { get => m_Left; set => m_Left = value; }
        public int right { get => m_Right; set => m_Right = value; }
        public int top { get => m_Top; set => m_Top = value; }
        public int bottom { get => m_Bottom; set => m_Bottom = value; }
        public int horizontal => m_Left + m_Right;
        public int vertical => m_Top + m_Bottom;
    }

    [Flags]
    public enum DrivenTransformProperties
    {
        None = 0, All = -1, AnchoredPositionX = 2, AnchoredPositionY = 4, AnchoredPositionZ = 8, Rotation = 16, ScaleX = 32, ScaleY = 64, ScaleZ = 128,
        AnchorMinX = 256, AnchorMinY = 512, AnchorMaxX = 1024, AnchorMaxY = 2048, SizeDeltaX = 4096, SizeDeltaY = 8192, PivotX = 16384, PivotY = 32768,
        AnchoredPosition = 6, AnchoredPosition3D = 14, Scale = 224, AnchorMin = 768, AnchorMax = 3072, Anchors = 3840, SizeDelta = 12288, Pivot = 49152
    }

    // Records which rect properties a layout drives (editor bookkeeping only).
    public struct DrivenRectTransformTracker
    {
        List<(Object driver, RectTransform rect, DrivenTransformProperties props)> m_Tracked;
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) => (m_Tracked ??= new List<(Object, RectTransform, DrivenTransformProperties)>()).Add((driver, rectTransform, drivenProperties));
        public void Clear() => m_Tracked?.Clear();
    }
}
