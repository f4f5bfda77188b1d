/*
 * Singleton tutorial pointer that fades in and then bobs back and forth. StartAnimation hides the
 * canvas group, waits 0.15 s, fades it in over 1.5 s and then starts an endless yoyo movement.
 * Each phase runs in its own TRoutine, and restarting one replaces whatever that routine was
 * already running. Hide stops only the movement routine before deactivating the object.
 */
using EvviNex;
using EvviNex.TRoutines;
using UnityEngine;

public class TutPointer : SingleMonoBehaviour<TutPointer>
{
    public bool IsPointingUp;
    public bool IsPointingLeft = true;

    [SerializeField]
    private RectTransform tutPointer;
    TRoutine pointerFadeInTRoutine = TRoutine.Null;
    TRoutine pointerMoveTRoutine = TRoutine.Null;

    /// <summary>
    /// Calls GetComponent on every access, so the CanvasGroup must be on the same GameObject.
    /// </summary>
    private CanvasGroup CanvasGroup => GetComponent<CanvasGroup>();

    //Public
    public void SetParent(Transform parent)
    {
        transform.SetParent(parent);

    }
    public void Show()
    {
        gameObject.SetActive(true);
        StartAnimation();
    }
    public void Hide()
    {
        pointerMoveTRoutine.Stop();
        gameObject.SetActive(false);
    }
    public void StartAnimation(System.Action onComplete = null)
    {
        gameObject.SetActive(true);
        CanvasHider.SetAlpha0(CanvasGroup);
        Sequence animationSequence = Sequence.Create()
            .Then(() => DisablePointer())
            .Wait(.15f)
            .Then(GetPointerAlphaFadeInTween())
            .Then(() => StartPointerMovement(true, 10f));

        pointerFadeInTRoutine = pointerFadeInTRoutine.Restart(animationSequence, false);
        if (onComplete != null)
        {
            // Attached after Restart, so the callback belongs to the newly started sequence.
            pointerFadeInTRoutine.OnComplete( () => onComplete());
        }
    }

    public void StartPointerMovement(bool isScreenspace, float movementOffset = .1f)
    {
        pointerMoveTRoutine = pointerMoveTRoutine.Restart(GetPointerMoveTween(isScreenspace, movementOffset), false);
    }

    //Internal
    private void DisablePointer()
    {
        CanvasHider.SetAlpha(CanvasGroup, false);
    }
    private Tween GetPointerAlphaFadeInTween()
    {
        CanvasGroup tmpCanvasGroup = CanvasGroup;
        return TRoutine.CreateAlphaFadeInTween(ref tmpCanvasGroup, ShowCanvasGroupBaseOnState, 1.5f);
    }
    private void ShowCanvasGroupBaseOnState()
    {
        CanvasHider.SetAlpha(CanvasGroup, true);
    }
    private Tween GetPointerMoveTween(bool isScreenspace, float movementOffset = .1f)
    {
        // Runs on every tween step. It moves the pointer and re-applies the visible canvas alpha.
        void Action(Vector2 f)
        {
            if (transform != null)
            {
                transform.SetLocalPositionXY(f);
            }
            ShowCanvasGroupBaseOnState();
        }

        // The start point is the position at the moment the tween is built, so restarting
        // mid-movement oscillates around the displaced position.
        Vector2 currentVector = transform.localPosition;
        Vector2 endVector = transform.localPosition;
        
        // Set x value
        if (IsPointingLeft)
        {
            endVector.x -= movementOffset;
        }
        else
        {
            endVector.x += movementOffset;
        }

        // Set y value
        if (isScreenspace)
        {
            // Example: at (100, 50), pointing left, screenspace mode and offset 10, the end point
            // is (90, 60).
            endVector.y += movementOffset;
        }
        else
        {
            endVector.y -= movementOffset;
        }

        Tween movementTween = Tween.Value(currentVector, endVector, Action, Vector2.Lerp);
        movementTween.YoyoLoop(false);
        movementTween.Ease(Curve.OSCILATE_EASE);

        return movementTween;
    }
}
