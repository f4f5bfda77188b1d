/*
 * Captures a RectTransform's anchors, anchored position and corner values into a serializable
 * struct, and later writes them back onto a RectTransform.
 */
using UnityEngine;
namespace EvviNex{
    [System.Serializable] public struct RectTransformData {
        Vector2 anchorMin;
        Vector2 anchorMax;
        Vector2 leftBottom;
        Vector2 rightTop;
        Vector2 anchoredPosition;
        /// <summary>
        /// Copies the values once, so later changes to the RectTransform do not show in this
        /// struct.
        /// </summary>
        public RectTransformData(RectTransform rectTransform){
            anchorMin = rectTransform.anchorMin;
            anchorMax = rectTransform.anchorMax;
            leftBottom = rectTransform.GetLeftBottom();
            rightTop = rectTransform.GetRightTop();
            anchoredPosition = rectTransform.anchoredPosition;
        }

        public void SetRectTransfomWithData(RectTransform rectTransform){
            rectTransform.SetLeftBottom(leftBottom);
            rectTransform.SetRightTop(rightTop);
            rectTransform.anchorMin = anchorMin;
            rectTransform.anchorMax = anchorMax;
            // Assigned last, so the stored anchored position wins over any change the earlier
            // setters made.
            rectTransform.anchoredPosition = anchoredPosition;
        }
    }
}
