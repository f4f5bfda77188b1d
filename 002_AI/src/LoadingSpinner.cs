using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// A modal window that smoothly rotates indefinitely until told to stop.
/// Provides methods for accessing its GameObject as a singleton accessor, as well as
/// its loading status.
/// </summary>
public class LoadingSpinner : SingleMonoBehaviour<LoadingSpinner>
{
    [SerializeField] private RectTransform spinnerIcon;

    Coroutine spinnerRoutine = null;
    /// <summary>
    /// Each LoopSpinner start adds one. Starting again while spinning subtracts one first, so a
    /// restart leaves the count unchanged.
    /// </summary>
    int refCount = 0;

    Action onStart = null;

    public bool IsSpinning { get { return spinnerRoutine != null; } }

    public void StartSpinner(Func<bool> watchBool)
    {
        SnapToWindow();
        this.onStart?.Invoke();
        gameObject.SetActive(true);
        //Check if we're stopping anything
        if (spinnerRoutine != null)
        {
            refCount--;
            StopCoroutine(spinnerRoutine);
        }
        //Start Spinner
        spinnerRoutine = StartCoroutine(LoopSpinner(watchBool));
    }

    public void StartSpinner()
    {
        // The condition never becomes true, so only StopSpinner ends this spinner.
        StartSpinner(() => { return false; });
    }

    public void StopSpinner(bool forceStop = false)
    {
        refCount--;
        // Nested callers only hide the spinner when the last one stops, unless forceStop is set.
        if(refCount > 0 && !forceStop)
        {
            return;
        }
        if(spinnerRoutine != null)
            StopCoroutine(spinnerRoutine);
        refCount = 0;
        spinnerRoutine = null;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Sets an event to occur when we start spinning.
    /// It should be used with discretion.
    /// We don't want to suddenly be unsubscribing things that shouldn't be, so, it will be tidier
    /// to be like, "Only subscribe to this loading spinner if you want something to
    /// happen when it start"
    /// </summary>
    public void Subscribe(Action on_start)
    {
        // Removing before adding keeps a callback from being subscribed twice.
        this.onStart -= on_start;
        this.onStart += on_start;
    }

    private void SnapToWindow()
    {
        Window top_window = WindowManager.GetTopWindow();
        RectTransform rect_transform = transform as RectTransform;

        RectTransform parent_rectfm = null;

        // With no window open, the spinner attaches to the match HUD, or to the root if there is
        // none.
        if (top_window == null)
        {
            parent_rectfm = HUDMatch.instance != null ? HUDMatch.instance.transform as RectTransform : null;
            rect_transform.SetParent(parent_rectfm, false);
            return;
        }
        
        RectTransform window_rectfm = top_window.transform as RectTransform;

        // Copies the top window's layout so the overlay covers exactly the same area.
        rect_transform.SetParent(window_rectfm.parent, false);
        rect_transform.pivot = window_rectfm.pivot;
        rect_transform.anchorMin = window_rectfm.anchorMin;
        rect_transform.anchorMax = window_rectfm.anchorMax;
        rect_transform.anchoredPosition = window_rectfm.anchoredPosition;
        rect_transform.sizeDelta = window_rectfm.sizeDelta;
        rect_transform.localScale = window_rectfm.localScale;
    }

    /// <summary>
    /// Loops the spin until a boolean condition is met.
    /// </summary>
    /// <param name="watchBool"></param>
    /// <returns></returns>
    IEnumerator LoopSpinner(Func<bool> watchBool)
    {
        refCount++;
        while (!watchBool.Invoke())
        {
            // Rotates 60 degrees every 0.1 s, which is one full turn every 0.6 s.
            spinnerIcon.Rotate(0f, 0f, -60f);
            yield return new WaitForSeconds(0.1f);
        }
        // Waits a short beat after the condition is met so the spinner does not flash.
        yield return new WaitForSeconds(0.15f);
        StopSpinner();
    }

    #region Monobehaviours

    private void Update()
    {
        // Hides the spinner whenever the menu is off. OnDisable then force-stops it.
        if(!GameStateManager.instance.menuOn)
        {
            gameObject.SetActive(false);
        }
    }

    void Start()
    {
        gameObject.SetActive(false);
    }

    void OnEnable()
    {
        // Drawn last so it sits above its siblings.
        transform.SetAsLastSibling();
    }

    void OnDisable()
    {
        StopSpinner(true);
    }

    #endregion

}
