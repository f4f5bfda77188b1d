/*
 * Extension helpers that read and write a RectTransform's layout fields: size through sizeDelta,
 * edge distances through offsetMin and offsetMax, anchors, pivot and anchored position. Setters
 * rebuild the whole Vector2 so only the named component changes, and the composite setters call
 * the single-edge ones. The reset family zeroes offsets, stretches anchors over the parent and
 * centres the pivot. The creation and reparenting helpers use it so that a new or moved element
 * exactly fills its parent.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EvviNex
{
    public static class RectTransformEx
    {
        public static RectTransform CreateNewRectTransformGameObject(string name, Transform parent)
        {
            // AddComponent<RectTransform> replaces the plain Transform the new GameObject starts
            // with. The reset runs after parenting, so the element ends up filling its parent
            // whatever world position SetParent kept.
            GameObject newGameObject = new GameObject(name);
            RectTransform newRectTransform = newGameObject.AddComponent<RectTransform>();
            newGameObject.transform.SetParent(parent);
            newRectTransform.ResetRectTransform();
            // NameToLayer returns -1 when no layer has the name held in UILayerName.
            newGameObject.layer = LayerMask.NameToLayer(UILayerName);
            return newRectTransform;
        }

        /// <summary>
        /// This field is read on every creation, so assigning it changes the layer of later
        /// elements only.
        /// </summary>
        public static string UILayerName = "UI";

        public static Canvas GetTopmostCanvas(this RectTransform rectTransform)
        {
            // The array starts with the receiver's own Canvas and walks upward, skipping inactive
            // canvases, so the last entry is the outermost active Canvas.
            Canvas[] canvases = rectTransform.GetComponentsInParent<Canvas>();
            if (canvases != null && canvases.Length > 0)
            {
                return canvases[canvases.Length - 1];
            }
            return null;
        }

        public static Vector2 GetScreenPosition(this RectTransform rectTransform, Camera camera = null)
        {
            // Converts the pivot's world position. With a null camera, as used for overlay
            // canvases, the world x and y are returned as the screen coordinates.
            return RectTransformUtility.WorldToScreenPoint(camera, rectTransform.position);
        }

        /// <summary>
        /// sizeDelta is the true width and height only when both anchors coincide. With anchors
        /// stretched 0..1 over a 400-wide parent, an x of -20 gives a 380-wide rect.
        /// </summary>
        public static Vector2 GetWidthAndHeight(this RectTransform rectTransform) { return rectTransform.sizeDelta; }
        public static float GetWidth(this RectTransform rectTransform) { return rectTransform.sizeDelta.x; }
        public static float GetHeight(this RectTransform rectTransform) { return rectTransform.sizeDelta.y; }

        /// <summary>
        /// Left and bottom come from offsetMin, and right and top from offsetMax, signed along the
        /// axes. An inspector Top of 10 is therefore stored as an offsetMax.y of -10.
        /// </summary>
        public static float GetLeft(this RectTransform rectTransform) { return rectTransform.offsetMin.x; }
        public static float GetRight(this RectTransform rectTransform) { return rectTransform.offsetMax.x; }
        public static float GetTop(this RectTransform rectTransform) { return rectTransform.offsetMax.y; }
        public static float GetBottom(this RectTransform rectTransform) { return rectTransform.offsetMin.y; }
        public static Vector2 GetRightTop(this RectTransform rectTransform) { return rectTransform.offsetMax; }
        public static Vector2 GetLeftBottom(this RectTransform rectTransform) { return rectTransform.offsetMin; }

        /// <summary>
        /// The anchored position is the pivot's offset from the anchor reference point.
        /// </summary>
        public static Vector2 GetPosXY(this RectTransform rectTransform) { return rectTransform.anchoredPosition; }
        public static float GetPosX(this RectTransform rectTransform) { return rectTransform.anchoredPosition.x; }
        public static float GetPosY(this RectTransform rectTransform) { return rectTransform.anchoredPosition.y; }

        public static void SetLeft(this RectTransform rectTransform, float newValue) { rectTransform.offsetMin = new Vector2(newValue, rectTransform.offsetMin.y); }
        public static void SetRight(this RectTransform rectTransform, float newValue) { rectTransform.offsetMax = new Vector2(newValue, rectTransform.offsetMax.y); }
        public static void SetTop(this RectTransform rectTransform, float newValue) { rectTransform.offsetMax = new Vector2(rectTransform.offsetMax.x, newValue); }
        public static void SetBottom(this RectTransform rectTransform, float newValue) { rectTransform.offsetMin = new Vector2(rectTransform.offsetMin.x, newValue); }
        public static void SetRightTop(this RectTransform rectTransform, Vector2 newValue) { rectTransform.offsetMax = newValue; }
        public static void SetLeftBottom(this RectTransform rectTransform, Vector2 newValue) { rectTransform.offsetMin = newValue; }

        /// <summary>
        /// The x component goes to the left edge and the y component to the right edge.
        /// </summary>
        public static void SetLeftRight(this RectTransform rectTransform, Vector2 newValue)
        {
            rectTransform.SetLeft(newValue.x);
            rectTransform.SetRight(newValue.y);
        }

        /// <summary>
        /// Using one value for both edges shifts the rect sideways rather than insetting it. A
        /// value of 10 gives offsetMin.x 10 and offsetMax.x 10, which keeps the width and moves the
        /// rect right by 10.
        /// </summary>
        public static void SetLeftRight(this RectTransform rectTransform, float newValue)
        {
            rectTransform.SetLeft(newValue);
            rectTransform.SetRight(newValue);
        }

        public static void SetOffsets(this RectTransform rectTransform, RectTransform otherRectTransform)
        {
            // Copies the other rect's four edge offsets in the left, top, right, bottom order that
            // the float overload expects.
            rectTransform.SetOffsets(otherRectTransform.GetLeft(), otherRectTransform.GetTop(), otherRectTransform.GetRight(), otherRectTransform.GetBottom());
        }

        public static void SetOffsets(this RectTransform rectTransform, float left, float top, float right, float bottom)
        {
            // Bottom pairs with left in offsetMin, and top pairs with right in offsetMax.
            rectTransform.offsetMin = new Vector2(left, bottom);
            rectTransform.offsetMax = new Vector2(right, top);
        }

        public static void SetOffsets(this RectTransform rectTransform, Vector2 offsetMin, Vector2 offsetMax)
        {
            rectTransform.offsetMin = offsetMin;
            rectTransform.offsetMax = offsetMax;
        }

        public static bool IsOffsetsZero(this RectTransform rectTransform)
        {
            // Each of the four offset components is compared with zero at this tolerance, so float
            // noise from layout math still counts as zero.
            float epsilon = 0.00001f;
            return MathEx.RoughlyEqual(rectTransform.offsetMin.x, 0, epsilon) && MathEx.RoughlyEqual(rectTransform.offsetMin.y, 0, epsilon) && MathEx.RoughlyEqual(rectTransform.offsetMax.x, 0, epsilon) && MathEx.RoughlyEqual(rectTransform.offsetMax.y, 0, epsilon);
        }

        public static void SetAnchorsX(this RectTransform rectTransform, float xMin, float xMax)
        {
            rectTransform.anchorMin = new Vector2(xMin, rectTransform.anchorMin.y);
            rectTransform.anchorMax = new Vector2(xMax, rectTransform.anchorMax.y);
        }

        public static void SetAnchorsY(this RectTransform rectTransform, float yMin, float yMax)
        {
            rectTransform.anchorMin = new Vector2(rectTransform.anchorMin.x, yMin);
            rectTransform.anchorMax = new Vector2(rectTransform.anchorMax.x, yMax);
        }

        /// <summary>
        /// One value is used for both axes, so 0 and 1 stretch the rect over the parent, and 0.5
        /// and 0.5 pin it to the parent's centre.
        /// </summary>
        public static void SetAnchorsXAndY(this RectTransform rectTransform, float xyMin, float xyMax)
        {
            rectTransform.anchorMin = new Vector2(xyMin, xyMin);
            rectTransform.anchorMax = new Vector2(xyMax, xyMax);
        }

        public static void SetAnchorsXAndY(this RectTransform rectTransform, float xyMinMax)
        {
            // Coinciding anchors make sizeDelta the literal size of the rect.
            rectTransform.anchorMin = new Vector2(xyMinMax, xyMinMax);
            rectTransform.anchorMax = new Vector2(xyMinMax, xyMinMax);
        }

        public static void SetAnchorsXAndY(this RectTransform rectTransform, Vector2 xyMin, Vector2 xyMax)
        {
            rectTransform.anchorMin = xyMin;
            rectTransform.anchorMax = xyMax;
        }

        public static void SetPivotX(this RectTransform rectTransform, float xPivot, bool keepOffsets = false)
        {
            // pivot is a struct copy, so the assignment below is needed for the change to take
            // effect.
            var pivot = rectTransform.pivot;
            pivot.x = xPivot;

            // The offsets are captured before the pivot changes. A script assignment to pivot
            // keeps anchoredPosition and sizeDelta, which moves the rect's edges. Writing the
            // saved offsets back puts the edges where they were.
            var offsetMin = rectTransform.offsetMin;
            var offsetMax = rectTransform.offsetMax;

            rectTransform.pivot = pivot;

            if (keepOffsets)
            {
                rectTransform.SetOffsets(offsetMin, offsetMax);
            }
        }

        public static void SetPivotY(this RectTransform rectTransform, float yPivot, bool keepOffsets = false)
        {
            var pivot = rectTransform.pivot;
            pivot.y = yPivot;

            var offsetMin = rectTransform.offsetMin;
            var offsetMax = rectTransform.offsetMax;

            rectTransform.pivot = pivot;

            if (keepOffsets)
            {
                rectTransform.SetOffsets(offsetMin, offsetMax);
            }
        }

        public static void SetPivot(this RectTransform rectTransform, float xyPivot, bool keepOffsets = false)
        {
            // Uses the same capture-and-restore steps as SetPivotX, applied to both axes at once.
            var offsetMin = rectTransform.offsetMin;
            var offsetMax = rectTransform.offsetMax;

            rectTransform.pivot = new Vector2(xyPivot, xyPivot);

            if (keepOffsets)
            {
                rectTransform.SetOffsets(offsetMin, offsetMax);
            }
        }

        public static void SetPivot(this RectTransform rectTransform, float xPivot, float yPivot, bool keepOffsets = false)
        {
            var offsetMin = rectTransform.offsetMin;
            var offsetMax = rectTransform.offsetMax;

            rectTransform.pivot = new Vector2(xPivot, yPivot);

            if (keepOffsets)
            {
                rectTransform.SetOffsets(offsetMin, offsetMax);
            }
        }

        public static void SetPivot(this RectTransform rectTransform, Vector2 newPivot, bool keepOffsets = false)
        {
            var offsetMin = rectTransform.offsetMin;
            var offsetMax = rectTransform.offsetMax;

            rectTransform.pivot = newPivot;

            if (keepOffsets)
            {
                rectTransform.SetOffsets(offsetMin, offsetMax);
            }
        }

        public static void SetRectTransform(this RectTransform rectTransform, RectTransform newRectTransform)
        {
            // Anchors and pivot are copied before offsets and size because those fields are
            // interpreted relative to them. Rotation, scale and parent are not copied.
            rectTransform.localPosition = newRectTransform.localPosition;
            rectTransform.anchoredPosition = newRectTransform.anchoredPosition;

            rectTransform.anchorMin = newRectTransform.anchorMin;
            rectTransform.anchorMax = newRectTransform.anchorMax;

            rectTransform.pivot = newRectTransform.pivot;

            rectTransform.offsetMin = newRectTransform.offsetMin;
            rectTransform.offsetMax = newRectTransform.offsetMax;

            rectTransform.sizeDelta = newRectTransform.sizeDelta;
        }
        public static void SetParentAndResetRectTransform(this RectTransform rectTransform, RectTransform newParent)
        {
            // Reparenting is skipped when the parent is already the target. Passing false keeps
            // local values, and the reset then overwrites them anyway.
            if (rectTransform.parent != newParent)
            {
                rectTransform.SetParent(newParent, false);
            }
            rectTransform.ResetRectTransform();
        }

        /// <summary>
        /// Runs the same steps for a parent held as a plain Transform. The compiler picks the
        /// RectTransform overload when the argument's static type is RectTransform.
        /// </summary>
        public static void SetParentAndResetRectTransform(this RectTransform rectTransform, Transform newParent)
        {
            if (rectTransform.parent != newParent)
            {
                rectTransform.SetParent(newParent, false);
            }
            rectTransform.ResetRectTransform();
        }
        public static void ResetOffsets(this RectTransform rectTransform)
        {
            rectTransform.offsetMin = Vector2.zero;
            rectTransform.offsetMax = Vector2.zero;
        }
        public static void ResetAnchors(this RectTransform rectTransform)
        {
            // Anchors from 0 to 1 stretch over the parent, so with zero offsets the rect fills it
            // exactly.
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
        }
        public static void ResetPivot(this RectTransform rectTransform)
        {
            rectTransform.pivot = MathEx.Vector2(0.5f);
        }
        public static void ResetRectTransform(this RectTransform rectTransform)
        {
            rectTransform.ResetLocal();
            // Zero offsets mean zero anchoredPosition and zero sizeDelta. Those stay zero when
            // anchors and pivot change afterwards, so the edges keep lying on the new anchors.
            rectTransform.ResetOffsets();
            rectTransform.ResetAnchors();
            rectTransform.ResetPivot();
        }

        public static void ResetRectTransformWithoutRotationAndScale(this RectTransform rectTransform)
        {
            // Differs from ResetRectTransform only in calling ResetLocalPosition in place of
            // ResetLocal.
            rectTransform.ResetLocalPosition();
            rectTransform.ResetOffsets();
            rectTransform.ResetAnchors();
            rectTransform.ResetPivot();
        }

        public static void ResetRectTransformKeepAnchors(this RectTransform rectTransform)
        {
            // With the anchors kept, zero offsets put the edges on the existing anchors, so a
            // point anchor yields a zero-size rect.
            rectTransform.ResetLocal();
            rectTransform.ResetOffsets();
            rectTransform.ResetPivot();
        }
        /// <summary>
        /// Under stretched anchors these values are added to the anchor span rather than being the
        /// final size.
        /// </summary>
        public static void SetWidth(this RectTransform rectTransform, float width) { rectTransform.sizeDelta = new Vector2(width, rectTransform.sizeDelta.y); }
        public static void SetHeight(this RectTransform rectTransform, float height) { rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, height); }

        public static void SetWidthAndHeight(this RectTransform rectTransform, Vector2 size) { rectTransform.sizeDelta = size; }
        public static void SetWidthAndHeight(this RectTransform rectTransform, float width, float height) { rectTransform.sizeDelta = new Vector2(width, height); }
        public static void SetWidthAndHeight(this RectTransform rectTransform, float size) { rectTransform.sizeDelta = new Vector2(size, size); }

        /// <summary>
        /// Assigning a Vector2 to localPosition sets z to 0. anchoredPosition is written last, so
        /// it decides where the pivot ends up relative to the anchors.
        /// </summary>
        public static void SetPosX(this RectTransform rectTransform, float posX) { rectTransform.localPosition = new Vector2(posX, rectTransform.localPosition.y); rectTransform.anchoredPosition = new Vector2(posX, rectTransform.anchoredPosition.y); }
        public static void SetPosY(this RectTransform rectTransform, float posY) { rectTransform.localPosition = new Vector2(rectTransform.localPosition.x, posY); rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, posY); }
        /// <summary>
        /// anchoredPosition takes the x and y of the localPosition just written, dropping z.
        /// </summary>
        public static void SetPosXY(this RectTransform rectTransform, float posX, float posY) { rectTransform.localPosition = new Vector2(posX, posY); rectTransform.anchoredPosition = rectTransform.localPosition; }
        public static void SetPosXY(this RectTransform rectTransform, Vector2 posXY) { rectTransform.localPosition = posXY; rectTransform.anchoredPosition = posXY; }


    }
}
