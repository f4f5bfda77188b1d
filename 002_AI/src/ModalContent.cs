/*
 * A page shown inside the shared modal window. Push hands the page to the ModalWindow singleton,
 * which reparents it under itself, stacks it and calls FadeIn. Pop asks that window to pop, and
 * the window then calls Return on the top entry to send it back to its original parent and hide
 * it. FadeIn and FadeOut tween the optional CanvasGroup's alpha and toggle its input, then fire
 * the serialized on and off events.
 */
using System;
using UnityEngine;

public class ModalContent : MonoBehaviour
{
    public ModalWindowProperties Properties = new ModalWindowProperties();
    public float FadeInTime = 0.3f;
    public float FadeOutTime = 0.3f;

    private bool isShowing;
    public CanvasGroup cgroup;

    [SerializeField]
    private UnityEngine.Events.UnityEvent turnOnActions;
    [SerializeField]
    private UnityEngine.Events.UnityEvent turnOffActions;
    internal Transform originalParent;

    /// <summary>
    /// True while this content is anywhere in the modal stack, even when a newer entry covers it
    /// and it is inactive.
    /// </summary>
    internal bool isOpen
    {
        get { return SingleWindow<ModalWindow>.instance.contents.Contains(this); }
    }

    private void Awake()
    {
        // Captured before any push reparents it, so Return restores the layout parent.
        if (originalParent == null) originalParent = transform.parent;
    }

    public virtual void Push(bool hideTopBar = true, bool clearStack = false)
    {
        // Repeated here because Unity does not run Awake on an inactive object, so Push can come
        // first for content that starts hidden.
        if (originalParent == null) originalParent = transform.parent;
        SingleWindow<ModalWindow>.instance.Push(this, hideTopBar, clearStack);
        // Every push hides the bottom bar, so content that wants the bar has to show it again
        // after Push.
        SingleWindow<ModalWindow>.instance.ToggleBottomBar(false);
    }

    public virtual void Pop()
    {
        SingleWindow<ModalWindow>.instance.Pop();
    }

    public virtual void Return()
    {
        transform.SetParent(originalParent, false);
        gameObject.SetActive(false);
    }

    public void FadeOut(Action onCompleteAction = null)
    {
        // Without a CanvasGroup no tween runs, so onCompleteAction is never called, though the
        // flag and the serialized events still fire.
        if (cgroup)
        {
            cgroup.interactable = false;
            cgroup.blocksRaycasts = false;
            LeanTween.alphaCanvas(cgroup, 0f, FadeOutTime).setOnComplete(onCompleteAction);
        }

        isShowing = false;
        turnOffActions?.Invoke();
    }

    public void FadeIn(Action onCompleteAction = null)
    {
        if (cgroup)
        {
            cgroup.interactable = true;
            cgroup.blocksRaycasts = true;
            LeanTween.alphaCanvas(cgroup, 1f, FadeInTime).setOnComplete(onCompleteAction);
        }

        isShowing = true;
        turnOnActions?.Invoke();
    }
}
