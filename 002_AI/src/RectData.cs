/*
 * Holds inspector-set size values for a RectTransform and records its sizeDelta in Awake as
 * cachedWidth and cachedHeight.
 */
using UnityEngine;

public class RectData : MonoBehaviour {
  public float initialWidth, initialHeight, finalWidth, finalHeight, widthIncrement, heightIncrement;
  [HideInInspector]
  public float cachedWidth, cachedHeight;
  public RectTransform rectTransform => (RectTransform) transform;

  void Awake() {
    cachedWidth = rectTransform.sizeDelta.x;
    cachedHeight = rectTransform.sizeDelta.y;
  }
}
