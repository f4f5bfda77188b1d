/*
 * Runs a one-shot prologue panel: its CanvasGroup fades in, waits, fades out, and then the
 * GameObject destroys itself. Awake hides the panel when gameMode is anything other than
 * GameMode.count. StartMatchPrologueIntroFadeInOut builds the timed alpha sequence and runs it on
 * alphaFadeOutTRoutine. Completion, stopping or an exception all lead to OnEndFade.
 */
using TMPro;
using EvviNex;
using EvviNex.TRoutines;
using EvviNex.UI;
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class MatchPrologueElement : BellaRenUIBaseBehaviour
{
    [SerializeField] private GameMode gameMode = GameMode.count;

    [SerializeField] private float fadeInTimeInSeconds  = 0.2f;
    [SerializeField] private float waitBeforeFadeOutTimeInSeconds = 4.0f;
    /// <summary>
    /// With these defaults the three durations add up to 4.5 seconds.
    /// </summary>
    [SerializeField] private float fadeOutTimeInSeconds = 0.3f;

    /// <summary>
    /// Starts as TRoutine.Null and is replaced by the routine that Restart returns on each start
    /// call.
    /// </summary>
    private TRoutine alphaFadeOutTRoutine = TRoutine.Null;

    [SerializeField] private TextMeshProUGUI text;

    public GameMode GameMode { get { return gameMode; } }

    public TextMeshProUGUI Text { get { return this.AddComponentIfNull<TextMeshProUGUI>(ref text); } }    

    protected override void Awake()
    {
        base.Awake();

        if(this.GameMode != GameMode.count)
        {
            UIEx.BoolToAlpha(CanvasGroup, false);
        }
    }

    public void StartMatchPrologueIntroFadeInOut()
    {
        CanvasGroup canvasGroup = CanvasGroup;

        // Alpha is zeroed first so the fade-in begins from invisible.
        UIEx.BoolToAlpha(canvasGroup, false);
        var sequence = TRoutine.CreateAlphaFadeInOutTweenSequence(ref canvasGroup, null, 
                                                                  fadeInTimeInSeconds, 
                                                                  fadeOutTimeInSeconds,
                                                                  waitBeforeFadeOutTimeInSeconds);

        alphaFadeOutTRoutine.Stop();

        // All three exits route to OnEndFade, so the panel is hidden and destroyed whether the
        // fade finishes, is stopped or throws.
        alphaFadeOutTRoutine = alphaFadeOutTRoutine.Restart(sequence)
                                                   .OnComplete (OnEndFade)
                                                   .OnStop     (OnEndFade)
                                                   .OnException(delegate(System.Exception exception) { OnEndFade(); });
    }

    void OnEndFade()
    {
        UIEx.BoolToAlpha(CanvasGroup, false);
        // Destroying makes each element single-use; another prologue needs a new instance.
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Left empty without calling base.OnDisable, so the base class's disable handling is skipped
    /// for this element.
    /// </summary>
    protected override void OnDisable()
    {
        //Do not toggle off
    }
}
