// Stand-in for Unity UI: Image, RawImage and the legacy Text graphic (values kept, plain quads).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Type, fill settings and preserveAspect are stored, but the mesh is the base plain quad over
    /// the whole rect with 0..1 UVs, unlike Unity, which builds sliced, tiled and filled geometry
    /// from the sprite.
    /// </summary>
    public class Image : MaskableGraphic, ICanvasRaycastFilter, ILayoutElement
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
        public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }
        public enum OriginHorizontal { Left, Right }
        public enum OriginVertical { Bottom, Top }
        public enum Origin90 { BottomLeft, TopLeft, TopRight, BottomRight }
        public enum Origin180 { Bottom, Left, Top, Right }
        public enum Origin360 { Bottom, Right, Top, Left }

        [SerializeField] Sprite m_Sprite;
        [NonSerialized] Sprite m_OverrideSprite;
        [SerializeField] Type m_Type = Type.Simple;
        [SerializeField] bool m_PreserveAspect;
        [SerializeField] bool m_FillCenter = true;
        [SerializeField] FillMethod m_FillMethod = FillMethod.Radial360;
        [Range(0, 1), SerializeField] float m_FillAmount = 1f;
        [SerializeField] bool m_FillClockwise = true;
        [SerializeField] int m_FillOrigin;

        public Sprite sprite { get => m_Sprite; set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get => activeSprite; set { if (m_OverrideSprite == value) return; m_OverrideSprite = value; SetAllDirty(); } }
        Sprite activeSprite => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite;
        public Type type { get => m_Type; set { if (m_Type == value) return; m_Type = value; SetVerticesDirty(); } }
        public bool preserveAspect { get => m_PreserveAspect; set { if (m_PreserveAspect == value) return; m_PreserveAspect = value; SetVerticesDirty(); } }
        public bool fillCenter { get => m_FillCenter; set { if (m_FillCenter == value) return; m_FillCenter = value; SetVerticesDirty(); } }
        public FillMethod fillMethod { get => m_FillMethod; set { if (m_FillMethod == value) return; m_FillMethod = value; m_FillOrigin = 0; SetVerticesDirty(); } }
        public float fillAmount { get => m_FillAmount; set { var v = Mathf.Clamp01(value); if (m_FillAmount == v) return; m_FillAmount = v; SetVerticesDirty(); } }
        public bool fillClockwise { get => m_FillClockwise; set { if (m_FillClockwise == value) return; m_FillClockwise = value; SetVerticesDirty(); } }
        public int fillOrigin { get => m_FillOrigin; set { if (m_FillOrigin == value) return; m_FillOrigin = value; SetVerticesDirty(); } }
        public bool hasBorder => activeSprite != null && activeSprite.border.sqrMagnitude > 0f;
        public override Texture mainTexture => activeSprite != null ? activeSprite.texture : (material != null ? material.mainTexture : null);

        public override void SetNativeSize()
        {
            var s = activeSprite;
            if (s == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            // Uses the sprite's pixel rect as is, without Unity's division by pixelsPerUnit;
            // preferredWidth and preferredHeight below do the same.
            rectTransform.sizeDelta = s.rect.size;
            SetAllDirty();
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0;
        public virtual float preferredWidth => activeSprite != null ? activeSprite.rect.width : 0;
        public virtual float flexibleWidth => -1;
        public virtual float minHeight => 0;
        public virtual float preferredHeight => activeSprite != null ? activeSprite.rect.height : 0;
        public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => 0;

        public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) => true;
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);
        public Texture texture { get => m_Texture; set { if (m_Texture == value) return; m_Texture = value; SetVerticesDirty(); SetMaterialDirty(); } }
        public Rect uvRect { get => m_UVRect; set { if (m_UVRect == value) return; m_UVRect = value; SetVerticesDirty(); } }
        public override Texture mainTexture => m_Texture != null ? m_Texture : (material != null ? material.mainTexture : null);

        // Size = texture pixels times the uv rect's share.
        public override void SetNativeSize()
        {
            var tex = mainTexture;
            if (tex == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(Mathf.RoundToInt(tex.width * uvRect.width), Mathf.RoundToInt(tex.height * uvRect.height));
        }
    }

    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] bool m_RichText = true;
        [SerializeField] bool m_BestFit;
        [SerializeField] int m_MinSize = 10, m_MaxSize = 40;
        [SerializeField] float m_LineSpacing = 1f;
        public virtual string text { get => m_Text; set { var v = value ?? string.Empty; if (m_Text == v) return; m_Text = v; SetVerticesDirty(); SetLayoutDirty(); } }
        public int fontSize { get => m_FontSize; set { m_FontSize = value; SetVerticesDirty(); } }
        public bool supportRichText { get => m_RichText; set => m_RichText = value; }
        public bool resizeTextForBestFit { get => m_BestFit; set => m_BestFit = value; }
        public int resizeTextMinSize { get => m_MinSize; set => m_MinSize = value; }
        public int resizeTextMaxSize { get => m_MaxSize; set => m_MaxSize = value; }
        public float lineSpacing { get => m_LineSpacing; set => m_LineSpacing = value; }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0;
        /// <summary>
        /// Estimates half the font size per character, and line count times size times spacing for
        /// the height, whereas Unity measures the text with its font.
        /// </summary>
        public virtual float preferredWidth => m_Text.Length * m_FontSize * 0.5f;
        public virtual float flexibleWidth => -1;
        public virtual float minHeight => 0;
        public virtual float preferredHeight => (m_Text.Split('\n').Length) * m_FontSize * m_LineSpacing;
        public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => 0;
        /// <summary>
        /// Produces no vertices, so no text is ever drawn, unlike Unity, which builds a glyph mesh.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper toFill) => toFill.Clear();
    }
}
