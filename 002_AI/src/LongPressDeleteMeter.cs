/*
 * StartFill records the start time and shows an empty ring at the pointer, Update grows it each
 * frame, and EndFill hides and empties it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>The ring that fills under the finger while a long press is about to delete a block.</summary>
public class LongPressDeleteMeter : SingleMonoBehaviour<LongPressDeleteMeter>
{
    [SerializeField] private Image fillImage;

    private float startTime, duration;
    private bool filling;

    public void StartFill(float seconds)
    {
        startTime = Time.time;
        // The tiny floor keeps a zero or negative time from dividing by zero, so the ring fills
        // almost at once.
        duration = Mathf.Max(0.0001f, seconds);
        filling = true;
        if (fillImage != null) { fillImage.fillAmount = 0f; fillImage.gameObject.SetActive(true); }
        // This uses the mouse position in screen pixels.
        transform.position = Input.mousePosition;
    }

    public void EndFill()
    {
        filling = false;
        if (fillImage != null) { fillImage.fillAmount = 0f; fillImage.gameObject.SetActive(false); }
    }

    private void Update()
    {
        if (!filling || fillImage == null) return;
        // For example, a 2 second fill is 0.25 full after 0.5 seconds and stays at 1 after 2
        // seconds.
        fillImage.fillAmount = Mathf.Clamp01((Time.time - startTime) / duration);
    }
}
