// Stand-in for the Unity UI add-ons the game imports: ExtensionsToggleGroup, RadialLayout, the UIGradient family, DragAndDropItem/Cell.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    // Keeps one toggle of its group on. Members are the game's ExtensionsToggle, reached through its public isOn.
    [DisallowMultipleComponent]
    public class ExtensionsToggleGroup : UIBehaviour
    {
        [SerializeField] bool m_AllowSwitchOff;
        readonly List<Selectable> m_Toggles = new List<Selectable>();
        public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }
        static bool IsOn(Selectable t) => ((dynamic)t).isOn;
        public void RegisterToggle(Selectable toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
        public void UnregisterToggle(Selectable toggle) => m_Toggles.Remove(toggle);
        public void NotifyToggleOn(Selectable toggle)
        {
            if (!m_Toggles.Contains(toggle)) throw new ArgumentException($"Toggle {toggle} is not part of ToggleGroup {this}");
            foreach (var t in m_Toggles.ToArray()) if (t != toggle) ((dynamic)t).isOn = false;
        }
        public bool AnyTogglesOn() => m_Toggles.Exists(IsOn);
        public IEnumerable<Selectable> ActiveToggles() => m_Toggles.FindAll(IsOn);
        public void SetAllTogglesOff()
        {
            bool old = m_AllowSwitchOff;
            m_AllowSwitchOff = true;
            foreach (var t in m_Toggles.ToArray()) ((dynamic)t).isOn = false;
            m_AllowSwitchOff = old;
        }
    }

    // 2x3 affine matrix for 2D points.
    public struct UIGradientMatrix2x3
    {
        public float m00, m01, m02, m10, m11, m12;
        public static Vector2 operator *(UIGradientMatrix2x3 m, Vector2 v) => new Vector2(m.m00 * v.x + m.m01 * v.y + m.m02, m.m10 * v.x + m.m11 * v.y + m.m12);
    }

    public static class UIGradientUtils
    {
        // Corners of a quad in UI vertex order (top-left, top-right, bottom-right, bottom-left), in 0..1.
        public static readonly Vector2[] VerticePositions = { new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 0) };
        public static Vector2 RotationDir(float angle) { float r = angle * Mathf.Deg2Rad; return new Vector2(Mathf.Cos(r), Mathf.Sin(r)); }
        // Maps a point of the rect to gradient space: centred, scaled to -0.5..0.5, turned by dir, shifted to 0..1 (y = gradient position).
        public static UIGradientMatrix2x3 LocalPositionMatrix(Rect rect, Vector2 dir)
        {
            float cos = dir.x, sin = dir.y, w = rect.width == 0 ? 1 : rect.width, h = rect.height == 0 ? 1 : rect.height;
            float cx = rect.center.x / w, cy = rect.center.y / h;
            return new UIGradientMatrix2x3
            {
                m00 = cos / w, m01 = sin / h, m02 = 0.5f - (cx * cos + cy * sin),
                m10 = -sin / w, m11 = cos / h, m12 = 0.5f - (-cx * sin + cy * cos)
            };
        }
    }
}

namespace UnityEngine.UI.Extensions
{
    // Places the active children on a circle of radius fDistance, from StartAngle across MinAngle..MaxAngle.
    public class RadialLayout : LayoutGroup
    {
        public float fDistance;
        [Range(0f, 360f)] public float MinAngle, MaxAngle = 360f, StartAngle;
        protected override void OnEnable() { base.OnEnable(); CalculateRadial(); }
        public override void SetLayoutHorizontal() { }
        public override void SetLayoutVertical() { }
        public override void CalculateLayoutInputVertical() => CalculateRadial();
        public override void CalculateLayoutInputHorizontal() => CalculateRadial();
        public void UpdateRadial(float distance) { fDistance = distance; CalculateRadial(); }

        void CalculateRadial()
        {
            var children = new List<RectTransform>();
            for (int i = 0; i < transform.childCount; i++)
            {
                var c = transform.GetChild(i) as RectTransform;
                if (c == null || !c.gameObject.activeSelf) continue;
                var le = c.GetComponent<LayoutElement>();
                if (le != null && le.enabled && le.ignoreLayout) continue;
                children.Add(c);
            }
            if (children.Count == 0) return;
            float step = (MaxAngle - MinAngle) / children.Count, angle = StartAngle;
            foreach (var c in children)
            {
                c.anchorMin = c.anchorMax = c.pivot = new Vector2(0.5f, 0.5f);
                c.localPosition = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad), 0) * fDistance;
                angle += step;
            }
        }
    }
}

// Two-colour gradient along m_angle over the graphic's rect (colour multiplies each vertex colour).
[AddComponentMenu("UI/Effects/Gradient")]
public class UIGradient : BaseMeshEffect
{
    public Color m_color1 = Color.white;
    public Color m_color2 = Color.white;
    [Range(-180f, 180f)] public float m_angle;
    public override void ModifyMesh(VertexHelper vh)
    {
        if (!enabled || graphic == null) return;
        var m = UIGradientUtils.LocalPositionMatrix(graphic.rectTransform.rect, UIGradientUtils.RotationDir(m_angle));
        var v = new UIVertex();
        for (int i = 0; i < vh.currentVertCount; i++)
        {
            vh.PopulateUIVertex(ref v, i);
            float t = (m * (Vector2)v.position).y;
            v.color *= Color.Lerp(m_color2, m_color1, t);
            vh.SetUIVertex(v, i);
        }
    }
}

// Four corner colours blended over the graphic's rect.
[AddComponentMenu("UI/Effects/4 Corners Gradient")]
public class UICornersGradient : BaseMeshEffect
{
    public Color m_topLeftColor = Color.white, m_topRightColor = Color.white, m_bottomRightColor = Color.white, m_bottomLeftColor = Color.white;
    public override void ModifyMesh(VertexHelper vh)
    {
        if (!enabled || graphic == null) return;
        var r = graphic.rectTransform.rect;
        var v = new UIVertex();
        for (int i = 0; i < vh.currentVertCount; i++)
        {
            vh.PopulateUIVertex(ref v, i);
            float x = r.width == 0 ? 0 : (v.position.x - r.xMin) / r.width, y = r.height == 0 ? 0 : (v.position.y - r.yMin) / r.height;
            v.color *= Color.Lerp(Color.Lerp(m_bottomLeftColor, m_bottomRightColor, x), Color.Lerp(m_topLeftColor, m_topRightColor, x), y);
            vh.SetUIVertex(v, i);
        }
    }
}

// An item dragged between DragAndDropCells; an icon follows the pointer while dragging.
public class DragAndDropItem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public delegate void DragEvent(DragAndDropItem item);
    public static event DragEvent OnItemDragStartEvent;
    public static event DragEvent OnItemDragEndEvent;
    public static bool dragEnabled = true;
    public static DragAndDropItem draggedItem;
    public static GameObject icon;
    public static DragAndDropCell sourceCell;

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!dragEnabled || !isActiveAndEnabled) return;
        sourceCell = GetComponentInParent<DragAndDropCell>();
        draggedItem = this;
        icon = new GameObject("DragIcon", typeof(RectTransform));
        var canvas = GetComponentInParent<Canvas>();
        if (canvas != null) icon.transform.SetParent(canvas.rootCanvas.transform, false);
        icon.transform.position = eventData.position;
        OnItemDragStartEvent?.Invoke(this);
    }

    public void OnDrag(PointerEventData data) { if (icon != null) icon.transform.position = data.position; }
    public void OnEndDrag(PointerEventData eventData) => ResetConditions();
    void OnDisable() { if (draggedItem == this) ResetConditions(); }

    void ResetConditions()
    {
        if (icon != null) Destroy(icon);
        icon = null;
        var item = draggedItem;
        draggedItem = null;
        sourceCell = null;
        if (item != null) OnItemDragEndEvent?.Invoke(item);
    }

    // Ends any drag in progress.
    public static void ForceCleanup() { if (draggedItem != null) draggedItem.ResetConditions(); else if (icon != null) { Destroy(icon); icon = null; } }
}

// A slot that takes a dropped DragAndDropItem as its child (swapping or copying per its type).
public class DragAndDropCell : MonoBehaviour, IDropHandler
{
    public enum CellType { Swap, DropOnly, DragOnly, UnlimitedSource, PartSlot }
    public CellType cellType = CellType.Swap;
    public DragAndDropItem GetItem() => GetComponentInChildren<DragAndDropItem>();

    public void OnDrop(PointerEventData data)
    {
        var item = DragAndDropItem.draggedItem;
        var source = DragAndDropItem.sourceCell;
        if (item == null || source == this || cellType == CellType.DragOnly) return;
        var mine = GetItem();
        if (source != null && source.cellType == CellType.UnlimitedSource) item = Instantiate(item.gameObject).GetComponent<DragAndDropItem>();
        else if (mine != null && cellType == CellType.Swap && source != null) mine.transform.SetParent(source.transform, false);
        else if (mine != null) Destroy(mine.gameObject);
        item.transform.SetParent(transform, false);
        item.transform.localPosition = Vector3.zero;
    }
}
