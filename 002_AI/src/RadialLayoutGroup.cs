/*
 * Arranges active children around a circle, giving each child an equal arc that starts at the top
 * (90°) and proceeds clockwise. The layout is recalculated on enable and whenever Unity requests
 * layout input. It drives anchors, pivot and position of each positioned LayoutElement.
 * GeometricGraphic and Polygon elements are reshaped into a wedge matching their slot and sized to
 * the shorter side of this rect. Other elements are placed at a radius derived from inFill and
 * margin.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RadialLayoutGroup : LayoutGroup, IRadialLayout {
  [Range(0,100)]
  public float inFill;
  public float margin;

  protected override void OnEnable() {
    base.OnEnable();
    CalculateRadial();
  }
  public override void SetLayoutHorizontal () {}
  public override void SetLayoutVertical () {}

  public override void CalculateLayoutInputVertical () {
    CalculateRadial();
  }

  public override void CalculateLayoutInputHorizontal () {
    CalculateRadial();
  }

  public virtual void CalculateRadial () {
    // Releases previously driven properties before re-adding them. With no children the method
    // returns, leaving nothing driven.
    m_Tracker.Clear();
    if (transform.childCount == 0) return;
    List<RectTransform> childList = new List<RectTransform>();
    foreach (Transform child in transform) {
      bool includeChild = (child != transform && child.gameObject.activeSelf);
      LayoutElement le = child.gameObject.GetComponent<LayoutElement>();
      // ignoreLayout is honoured only on an enabled LayoutElement.
      if (le != null && le.enabled) {
        includeChild &= !le.ignoreLayout;
      }
      if (includeChild) {
        childList.Add((RectTransform)child);
      }
    }
    var width = rectTransform.rect.width * transform.localScale.x;
    var height = rectTransform.rect.height * transform.localScale.y;
    // The shorter scaled side sets both the wedge size and the placement radius.
    var min = width < height ? width : height;
    // Each child's slot in degrees; for example, 4 children give 90° each.
    var arcLength = 360f / childList.Count;
    var angle = 90f;
    foreach (RectTransform rect in childList) {
      if (rect.gameObject.activeSelf) {
        List<LayoutElement> les = new List<LayoutElement>();
        LayoutElement le = rect.GetComponent<LayoutElement>();
        // A child without its own LayoutElement is centred. Only LayoutElements on it or its
        // descendants are positioned.
        if (le == null) {
          rect.localPosition = Vector3.zero;
        } else {
          les.Add(le);
        }
        les.AddRange(rect.GetComponentsInChildren<LayoutElement>());
        foreach (LayoutElement le2 in les) {
          if (le2 != null && le2.ignoreLayout == false) {
            RectTransform rectTransform = le2.GetComponent<RectTransform>();
            m_Tracker.Add(this, rectTransform, DrivenTransformProperties.Anchors | DrivenTransformProperties.AnchoredPosition | DrivenTransformProperties.Pivot);
            rectTransform.anchorMin = rectTransform.anchorMax = rectTransform.pivot = new Vector2(0.5f, 0.5f);
            var dir = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad), 0f);
            var graphic = le2.GetComponent<GeometricGraphic>();
            var polygon = le2.GetComponent<Polygon>();
            if (graphic != null) {
              // With 4 children this gives fillPercent 25 and fillStartAngle -180 + 90 + 45 = -45,
              // centring the wedge on the slot direction.
              graphic.fillPercent = 100f * arcLength / 360f;
              graphic.fillStartAngle = -180 + angle + arcLength * 0.5f;
              graphic.borderWidth = inFill;
              graphic.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, min);
              graphic.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, min);
              rectTransform.localPosition = dir * min * margin;
            } else if (polygon != null) {
              // Rounds the side count to a multiple of the child count so each wedge gets whole
              // sides. For example, 10 sides with 3 children become 9.
              var sides = Mathf.RoundToInt((float)polygon.sides / childList.Count) * childList.Count;
              polygon.sides = sides;
              polygon.arcPercent = 100f * arcLength / 360f;
              polygon.startAngle = -180 + angle + arcLength * 0.5f;
              polygon.radiusPercent = inFill;
              polygon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, min);
              polygon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, min);
              rectTransform.localPosition = dir * min * margin;
            } else {
              var fill = 0.01f * inFill;
              // radius = fill·(1 − fill/2). For example, inFill 40 gives 0.4·0.8 = 0.32, so with
              // min 200 and margin 0 the child sits 64 units from the centre.
              var radius = fill * (1f - fill + fill * 0.5f);
              rectTransform.localPosition = dir * min * radius * (1f + margin);
            }
          }
        }
        // Decreasing the angle moves the next slot clockwise.
        angle -= arcLength;
      }
    }
  }
}
