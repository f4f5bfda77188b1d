using UnityEngine;
using TMPro;

/// <summary>
/// Counts down to endTime during the match intro and shows the whole seconds left as "00:SS".
/// </summary>
public class MatchIntroScreen : SingleMonoBehaviour<MatchIntroScreen>
{
    [SerializeField] TextMeshProUGUI timerText;
    
    float endTime = 0;

    //
    // Public Methods
    //
    public void SetTimer(float _endTime)
    {
        endTime = _endTime;
    }

    //
    // Messages
    //
    protected override void Awake()
    {
        // The screen starts hidden and is activated elsewhere; Update runs only while it is
        // active.
        base.Awake();

        // hide by default
        gameObject.SetActive(false);
    }

    // update timer and check to invincibility
    private void Update()
    {
        // Truncated to whole seconds, so with 4.7 s left it shows "00:04"; once endTime passes,
        // the value goes negative.
        int t = (int)(endTime - Time.time);
        // The work below runs once per change in whole seconds rather than every frame.
        if(t != lastT)
        {
            lastT = t;
            // do the following every second
            timerText.SetText("00:" + t.ToString("00"));
            // During the destruction state the local player's invulnerability is renewed each
            // second, so it lasts the whole countdown.
            if (GameStateManager.isStateDestruction)
            {
                PlayerCharacter.localInstance?.SetInvulnerable(6.0f, true);
            }
        }
    }

    int lastT = 0;
}
