// Stand-in for Unity UI: layout components and LayoutRebuilder (settings kept; only simple fitting maths runs).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }
    public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
    public interface ILayoutGroup : ILayoutController { }
    public interface ILayoutSelfController : ILayoutController { }
    public interface ILayoutIgnorer { bool ignoreLayout { get; } }

    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        [SerializeField] bool m_IgnoreLayout;
        [SerializeField] float m_MinWidth = -1, m_MinHeight = -1, m_PreferredWidth = -1, m_PreferredHeight = -1, m_FlexibleWidth = -1, m_FlexibleHeight = -1;
        [SerializeField] int m_LayoutPriority = 1;
        public virtual bool ignoreLayout { get => m_IgnoreLayout; set => m_IgnoreLayout = value; }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth { get => m_MinWidth; set => m_MinWidth = value; }
        public virtual float minHeight { get => m_MinHeight; set => m_MinHeight = value; }
        public virtual float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
        public virtual float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
        public virtual float flexibleWidth { get => m_FlexibleWidth; set => m_FlexibleWidth = value; }
        public virtual float flexibleHeight { get => m_FlexibleHeight; set => m_FlexibleHeight = value; }
        public virtual int layoutPriority { get => m_LayoutPriority; set => m_LayoutPriority = value; }
    }

    [DisallowMultipleComponent, ExecuteAlways, RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        protected DrivenRectTransformTracker m_Tracker;
        readonly List<RectTransform> m_RectChildren = new List<RectTransform>();
        public RectOffset padding { get => m_Padding; set => m_Padding = value; }
        protected RectTransform rectTransform => transform as RectTransform;
        protected List<RectTransform> rectChildren => m_RectChildren;

        // Active children not ignoring layout.
        public virtual void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            for (int i = 0; i < transform.childCount; i++)
            {
                var rt = transform.GetChild(i) as RectTransform;
                if (rt == null || !rt.gameObject.activeInHierarchy) continue;
                var ig = rt.GetComponent<ILayoutIgnorer>();
                if (ig == null || !ig.ignoreLayout) m_RectChildren.Add(rt);
            }
            m_Tracker.Clear();
        }
        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();
        /// <summary>
        /// Sizes here come from padding alone; Unity's horizontal, vertical and grid groups add
        /// their children's sizes and spacing on top of it.
        /// </summary>
        public virtual float minWidth => padding.horizontal;
        public virtual float preferredWidth => padding.horizontal;
        public virtual float flexibleWidth => -1;
        public virtual float minHeight => padding.vertical;
        public virtual float preferredHeight => padding.vertical;
        public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => 0;
        protected override void OnEnable() { base.OnEnable(); SetDirty(); }
        protected override void OnDisable() { m_Tracker.Clear(); base.OnDisable(); }
        protected void SetDirty() { if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true, m_ChildForceExpandHeight = true, m_ChildControlWidth = true, m_ChildControlHeight = true, m_ReverseArrangement;
        public float spacing { get => m_Spacing; set => m_Spacing = value; }
        public bool childForceExpandWidth { get => m_ChildForceExpandWidth; set => m_ChildForceExpandWidth = value; }
        public bool childForceExpandHeight { get => m_ChildForceExpandHeight; set => m_ChildForceExpandHeight = value; }
        public bool childControlWidth { get => m_ChildControlWidth; set => m_ChildControlWidth = value; }
        public bool childControlHeight { get => m_ChildControlHeight; set => m_ChildControlHeight = value; }
        public bool reverseArrangement { get => m_ReverseArrangement; set => m_ReverseArrangement = value; }
        /// <summary>
        /// Empty in this stub: Unity's horizontal and vertical groups gather child sizes here and
        /// place and size each child in the two SetLayout calls, while here no child is moved or
        /// resized.
        /// </summary>
        public override void CalculateLayoutInputVertical() { }
        public override void SetLayoutHorizontal() { }
        public override void SetLayoutVertical() { }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }
        [SerializeField] Corner m_StartCorner;
        [SerializeField] Axis m_StartAxis;
        [SerializeField] Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] Vector2 m_Spacing;
        [SerializeField] Constraint m_Constraint;
        [SerializeField] int m_ConstraintCount = 2;
        public Corner startCorner { get => m_StartCorner; set => m_StartCorner = value; }
        public Axis startAxis { get => m_StartAxis; set => m_StartAxis = value; }
        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
        public Vector2 spacing { get => m_Spacing; set => m_Spacing = value; }
        public Constraint constraint { get => m_Constraint; set => m_Constraint = value; }
        public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = Mathf.Max(1, value); }
        /// <summary>
        /// Empty here as well, so no child is put into a grid cell, unlike Unity, which sizes each
        /// child to cellSize and places it by corner, axis and constraint.
        /// </summary>
        public override void CalculateLayoutInputVertical() { }
        public override void SetLayoutHorizontal() { }
        public override void SetLayoutVertical() { }
    }

    [ExecuteAlways, RequireComponent(typeof(RectTransform)), DisallowMultipleComponent]
    public class AspectRatioFitter : UIBehaviour, ILayoutSelfController
    {
        public enum AspectMode { None = 0, WidthControlsHeight = 1, HeightControlsWidth = 2, FitInParent = 3, EnvelopeParent = 4 }
        [SerializeField] AspectMode m_AspectMode = AspectMode.None;
        [SerializeField] float m_AspectRatio = 1;
        public AspectMode aspectMode { get => m_AspectMode; set { m_AspectMode = value; UpdateRect(); } }
        public float aspectRatio { get => m_AspectRatio; set { m_AspectRatio = Mathf.Clamp(value, 0.001f, 1000f); UpdateRect(); } }
        /// <summary>
        /// The rect is refitted only on enable and when the mode or ratio is set; Unity also refits
        /// whenever its own size or its parent's size changes.
        /// </summary>
        protected override void OnEnable() { base.OnEnable(); UpdateRect(); }
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }

        // Sizes the rect from its aspect ratio (plain maths of the fitting modes).
        void UpdateRect()
        {
            var rt = transform as RectTransform;
            if (rt == null || !IsActive()) return;
            var size = rt.rect.size;
            switch (m_AspectMode)
            {
                case AspectMode.WidthControlsHeight: rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.x / m_AspectRatio); break;
                case AspectMode.HeightControlsWidth: rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.y * m_AspectRatio); break;
                case AspectMode.FitInParent:
                case AspectMode.EnvelopeParent:
                    var parent = rt.parent as RectTransform;
                    if (parent == null) break;
                    var ps = parent.rect.size;
                    var s = new Vector2(ps.y * m_AspectRatio, ps.y);
                    if ((ps.y * m_AspectRatio < ps.x) ^ (m_AspectMode == AspectMode.FitInParent)) s = new Vector2(ps.x, ps.x / m_AspectRatio);
                    rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.anchoredPosition = Vector2.zero;
                    rt.sizeDelta = s - ps;
                    break;
            }
        }
    }

    [RequireComponent(typeof(Canvas)), ExecuteAlways, DisallowMultipleComponent]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
        public enum Unit { Centimeters, Millimeters, Inches, Points, Picas }
        [SerializeField] ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] protected float m_ReferencePixelsPerUnit = 100, m_ScaleFactor = 1;
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [Range(0, 1), SerializeField] protected float m_MatchWidthOrHeight;
        public ScaleMode uiScaleMode { get => m_UiScaleMode; set => m_UiScaleMode = value; }
        public float referencePixelsPerUnit { get => m_ReferencePixelsPerUnit; set => m_ReferencePixelsPerUnit = value; }
        public float scaleFactor { get => m_ScaleFactor; set => m_ScaleFactor = Mathf.Max(0.01f, value); }
        public Vector2 referenceResolution { get => m_ReferenceResolution; set => m_ReferenceResolution = value; }
        public ScreenMatchMode screenMatchMode { get => m_ScreenMatchMode; set => m_ScreenMatchMode = value; }
        public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set => m_MatchWidthOrHeight = value; }
        protected virtual void Update() => Handle();

        // Sets the canvas scale factor the way each scale mode defines it.
        protected virtual void Handle()
        {
            var canvas = GetComponent<Canvas>();
            // World-space canvases are left untouched here, whereas Unity sets their dynamic
            // pixels per unit.
            if (canvas == null || !canvas.isRootCanvas || canvas.renderMode == RenderMode.WorldSpace) return;
            // ConstantPhysicalSize keeps the plain scale factor here; Unity derives the factor
            // from the screen's DPI and the chosen physical unit.
            float f = m_ScaleFactor;
            if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize && m_ReferenceResolution.x > 0 && m_ReferenceResolution.y > 0)
            {
                float w = Screen.width / m_ReferenceResolution.x, h = Screen.height / m_ReferenceResolution.y;
                f = m_ScreenMatchMode == ScreenMatchMode.Expand ? Mathf.Min(w, h)
                  : m_ScreenMatchMode == ScreenMatchMode.Shrink ? Mathf.Max(w, h)
                  : Mathf.Pow(2, Mathf.Lerp(Mathf.Log(w, 2), Mathf.Log(h, 2), m_MatchWidthOrHeight));
            }
            canvas.scaleFactor = f;
            canvas.referencePixelsPerUnit = m_ReferencePixelsPerUnit;
            canvas.FitScreen();
        }
    }

    // Runs the layout interfaces of a subtree: inputs bottom-up, then controllers top-down.
    public class LayoutRebuilder
    {
        /// <summary>
        /// Nothing is queued in this stub, unlike Unity, which rebuilds the marked layout at the
        /// next canvas update; layout here runs only through ForceRebuildLayoutImmediate.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect) { }
        static bool Live<T>(T c) => !(c is Behaviour b) || b.isActiveAndEnabled;

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            var elements = Array.FindAll(layoutRoot.GetComponentsInChildren<ILayoutElement>(), Live);
            var controllers = Array.FindAll(layoutRoot.GetComponentsInChildren<ILayoutController>(), Live);
            for (int i = elements.Length - 1; i >= 0; i--) elements[i].CalculateLayoutInputHorizontal();
            foreach (var c in controllers) c.SetLayoutHorizontal();
            for (int i = elements.Length - 1; i >= 0; i--) elements[i].CalculateLayoutInputVertical();
            foreach (var c in controllers) c.SetLayoutVertical();
        }
    }
}
