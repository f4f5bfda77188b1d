/*
 * Keeps a screen-space notification pinned over a world target as seen by NotificationManager's
 * camera. Each LateUpdate projects the target plus an offset into viewport space. Inside a
 * slightly enlarged screen area, the rect's anchors jump to that point at full size and alpha.
 * Outside it, with showOffScreen set, the marker slides to a clamped edge position at reduced
 * scale and fades when the target is behind the camera; otherwise it is hidden. Once the target
 * transform is gone, the manager is asked to delete the billboard.
 */
using EvviNex.TRoutines;
using UnityEngine;

public class NotificationBillboard : MonoBehaviour
{
    /// <summary>
    /// GetComponent runs on every access.
    /// </summary>
    public UnityEngine.CanvasGroup canvasGroup { get { return GetComponent<CanvasGroup>(); } }
    private RectTransform rectTrans { get { return transform as RectTransform; } }

    private RectTransform canvasTrans;

    private Transform playerTrans { get { return PlayerCharacter.localInstance.transform; } }
    private Camera cam { get { return NotificationManager.worldCamera; } }

    public bool showOffScreen = true;

    private Transform worldTarget;
    /// <summary>
    /// Added to the target's position before projection; the default lifts the marker 5 units above
    /// it.
    /// </summary>
    private Vector3 offset = new Vector3(0, 5, 0);

    private System.Func<bool> dismissCondition;

    private Vector3 smallScale = new Vector3(0.75f, 0.75f, 1f);
    /// <summary>
    /// Viewport margins: the on-screen test allows 3% past the sides and 5% past the top and
    /// bottom, and off-screen markers are clamped this far inside the edges.
    /// </summary>
    private float xBorder = 0.03f;
    private float yBorder = 0.05f;

    private bool inMenusTrigger = false;
    private bool nearTargetTrigger = false;
    private bool isNearTarget = false;

    /// <summary>
    /// This must be called before the first LateUpdate, because a null target makes LateUpdate
    /// delete the billboard.
    /// </summary>
    public void RegisterTarget(Transform _target, Vector3 _offset)
    {
        offset = _offset;
        worldTarget = _target;
    }

    private void LateUpdate()
    {
        // destroy when the target is gone
        if (CheckCondition())
        {
            SingleMonoBehaviour<NotificationManager>.instance.DeleteNotification(this);
            return;
        }

        if(worldTarget == null)
        {
            Debug.LogWarning("world target transform not serialized!");
            SingleMonoBehaviour<NotificationManager>.instance.DeleteNotification(this);
            return;
        }

        Vector3 viewportTargetPos = cam.WorldToViewportPoint(worldTarget.position + offset);

        // z > 0 means the point is in front of the camera. Points behind the camera can still
        // project inside the rectangle, so they are excluded here.
        if (viewportTargetPos.x > -xBorder && viewportTargetPos.x < 1 + xBorder && viewportTargetPos.y > -yBorder && viewportTargetPos.y < 1 + yBorder && viewportTargetPos.z > 0)
        {
            rectTrans.anchorMin = viewportTargetPos;
            rectTrans.anchorMax = viewportTargetPos;

            // Scale eases toward full size at a rate of 20 per second, scaled by frame time.
            rectTrans.localScale = Vector3.Lerp(rectTrans.localScale, Vector3.one, 20 * Time.deltaTime);
            CanvasHider.SetAlpha1(this.canvasGroup);

            return;
        }
        else if (showOffScreen)
        {
            Transform camTf = cam.transform;
            var locatorRelativeToCamPt = camTf.InverseTransformPoint(worldTarget.position + offset);
            bool behindPlayer = true;
            if (locatorRelativeToCamPt.z > 0)
                behindPlayer = false;

            // Forcing camera-space depth to at least 1 keeps the sideways and vertical offsets but
            // puts the point in front of the camera, so its projection gives the target's screen
            // direction. For example, local (-3, 0, -5) becomes (-3, 0, 1), lands far left and is
            // clamped to x = 0.03.
            locatorRelativeToCamPt.z = Mathf.Max(locatorRelativeToCamPt.z, 1f);
            var finalCamRelativePt = camTf.TransformPoint(locatorRelativeToCamPt);
            var vpPt = cam.WorldToViewportPoint(finalCamRelativePt);
            // vp clamped to edges
            vpPt = new Vector3(Mathf.Clamp(vpPt.x, xBorder, 1 - xBorder), Mathf.Clamp(vpPt.y, yBorder, 1 - yBorder), vpPt.z);

            if (behindPlayer) // set the alpha to < 1 depending on the distance from the center of the screen
            {
                // Behind the camera, the marker is held at mid-height and pushed to the nearer
                // side edge, unless it is within 0.01 of the centre.
                vpPt.y = 0.5f;
                if (vpPt.x < 0.49f)
                {
                    vpPt.x = xBorder;
                }
                else if (vpPt.x > 0.51f)
                {
                    vpPt.x = 1 - xBorder;
                }

                // Uses the current anchor rather than the new target point, so alpha follows the
                // sliding marker. An anchor at x = 0.03 gives 0.94, squared to about 0.88, while
                // an anchor at the centre is fully transparent.
                float alpha = Mathf.Abs(rectTrans.anchorMin.x - 0.5f) * 2; // between 0 and 1
                CanvasHider.SetAlpha(this.canvasGroup, alpha * alpha);
            }
            else // if in front, display at full alpha
            {
                CanvasHider.SetAlpha1(this.canvasGroup);
            }

            // Off-screen placement eases in at 10 per second times frame time instead of jumping;
            // the z of vpPt is dropped by the Vector2 conversion.
            rectTrans.anchorMin = Vector2.Lerp(rectTrans.anchorMin, vpPt, 10 * Time.deltaTime);
            rectTrans.anchorMax = Vector2.Lerp(rectTrans.anchorMax, vpPt, 10 * Time.deltaTime);

            rectTrans.localScale = Vector3.Lerp(rectTrans.localScale, smallScale, 20 * Time.deltaTime);

            return;
        }

        // Reached only when the target is off screen and showOffScreen is false.
        CanvasHider.SetAlpha0(this.canvasGroup);
    }

    bool CheckCondition()
    {
        if(worldTarget == null)
        {
            return true;
        }

        return false;
    }

    bool playerInMenus { get { return PlayerCharacter.localInstance == null ? false : PlayerCharacter.localInstance.inMenus; } }

    void CheckFadeTriggers()
    {
        if (nearTargetTrigger && !isNearTarget)
        {
            nearTargetTrigger = false;
            FadeIn();
        }
        else if (!nearTargetTrigger && isNearTarget)
        {
            nearTargetTrigger = true;
            FadeOut();
        }
        else if (!isNearTarget && inMenusTrigger && !playerInMenus)
        {
            inMenusTrigger = false;
            FadeIn();
        }
        else if (!inMenusTrigger && playerInMenus)
        {
            inMenusTrigger = true;
            FadeOut();
        }
    }

    float AngleDir(Vector3 fwd, Vector3 targetDir, Vector3 up)
    {
        Vector3 perp = Vector3.Cross(fwd, targetDir);
        float dir = Vector3.Dot(perp, up);

        return dir;
    }

    /// <summary>
    /// With immediate set, alpha changes at once. Otherwise a 0.25 s tween starts on a local copy
    /// of the CanvasGroup reference.
    /// </summary>
    public void FadeIn(bool immediate = false)
    {
        var cg = this.canvasGroup;
        if (immediate)
        {
            CanvasHider.SetAlpha1(this.canvasGroup);
        }
        else
        {
            TRoutine.StartAlphaFadeInTween(ref cg, 0.25f, null);
        }
    }

    public void FadeOut(bool immediate = false)
    {
        var cg = this.canvasGroup;
        if (immediate)
        {
            CanvasHider.SetAlpha0(this.canvasGroup);
        }
        else
        {
            TRoutine.StartAlphaFadeOutTween(ref cg, 0.25f, null);
        }
    }

    //Messages

    void Start()
    {
        // Starts invisible and fades in over 0.25 s; LateUpdate also writes alpha directly each
        // frame.
        CanvasHider.SetAlpha0(this.canvasGroup);
        canvasTrans = SingleMonoBehaviour<NotificationManager>.instance.rectTrans;

        FadeIn();
    }
}
