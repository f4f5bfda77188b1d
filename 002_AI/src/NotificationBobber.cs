/*
 * Animates a UI notification toward a screen point with LeanTween, scaling it at the same time
 * with tween settings taken from the inspector.
 */
using UnityEngine;

public class NotificationBobber : MonoBehaviour
{
    public UnityEngine.CanvasGroup canvasGroup { get { return GetComponent<CanvasGroup>(); } }

    private Camera cam { get { return NotificationManager.worldCamera; } }

    public TweenParams scaleOutTween;
    public TweenParams moveToCornerTween;

    public void MoveToAndScaleOut(Transform target, System.Action onComplete)
    {
        Vector3 viewportPt = cam.WorldToViewportPoint(target.position);
        // Viewport coordinates become pixel offsets, with x measured from the screen centre and y
        // from the top. For example, on a 1920x1080 screen the viewport point (0.25, 0.5) gives
        // (-480, -540).
        float x = Screen.width * viewportPt.x - Screen.width / 2f;
        float y = Screen.height * viewportPt.y - Screen.height;
        MoveTo(new Vector3(x, y, 0), onComplete);

        // The scale tween starts alongside the move, each with its own delay; onComplete is
        // attached only to the move.
        ScaleOut();
    }

    public void MoveTo(Vector3 destination, System.Action onComplete)
    {
        LeanTween.move((RectTransform)this.transform, destination, moveToCornerTween.duration).setEase(moveToCornerTween).setDelay(moveToCornerTween.delay).setOnComplete(onComplete);
    }

    public void ScaleOut()
    {
        LeanTween.scale(this.gameObject, scaleOutTween.toVec3, scaleOutTween.duration).setEase(scaleOutTween).setDelay(scaleOutTween.delay);
    }
}
