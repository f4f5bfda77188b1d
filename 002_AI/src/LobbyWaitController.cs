/*
 * Shows an animated "waiting for host" message in the match HUD. While the component is enabled, a
 * coroutine rewrites the label every half second with zero to three trailing dots.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

sealed class LobbyWaitController : HUDBehaviour<LobbyWaitController>
{
    [System.Serializable]
    class Components
    {
        [SerializeField]
        internal GameObject container;
    }

    [SerializeField]
    TextMeshProUGUI waitLabel;

    [SerializeField]
    Components _components;

    /// <summary>
    /// The dots are appended to this base text on each tick.
    /// </summary>
    private string waitText = "waiting for host to start match";

    private float interval = .5f;

    /// <summary>
    /// Cycles through 0, 1, 2, 3 and back to 0; at 0 no dots are added.
    /// </summary>
    private int dotIndex;

    Coroutine textTimer;

    protected override GameObject container => _components.container;

    public void SetVisible(bool value)
    {
        // Only the serialized container is toggled; the text coroutine follows this component's
        // own enable state.
        container.SetActive(value);
    }

    private void OnEnable()
    {
        // Stopping any earlier routine first keeps a second copy from running after a re-enable.
        if (textTimer != null)
            StopCoroutine(textTimer);
        textTimer = StartCoroutine(TextTimerCoroutine());
    }

    private IEnumerator TextTimerCoroutine()
    {
        while (true)
        {
            SetWaitText();
            yield return new WaitForSeconds(interval);
        }
    }

    private void SetWaitText()
    {
        var dotString = "";
        switch (dotIndex)
        {
            case 1:
                dotString = ".";
                break;
            case 2:
                dotString = "..";
                break;
            case 3:
                dotString = "...";
                break;
        }
        // The index advances after its text is chosen. With an interval of 0.5 seconds, the
        // sequence of none, one, two and three dots repeats every 2 seconds.
        dotIndex++;
        if(dotIndex > 3)
        {
            dotIndex = 0;
        }

        waitLabel.SetText(waitText + dotString);
    }

    private void OnDisable()
    {
        if (textTimer != null)
            StopCoroutine(textTimer);
    }

    internal override void RefreshForContext() { }

    internal override void Refresh() { }
}
