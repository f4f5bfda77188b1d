/*
 * A HUD value that is shown only in the game modes ticked in the inspector. SetValue writes the
 * number either as an ordinal or as a plain integer. In the plain case it can also tween the text
 * and icon color and count the text up from the last value it showed.
 */
using TMPro;
using u;
using EvviNex;
using UnityEngine;
using UnityEngine.UI;

public class StatsHudElement : MonoBehaviour
{
    [SerializeField] bool showInDeathmatch = false;
    [SerializeField] bool showInCTF = false;
    [SerializeField] bool showInQuirkball = false;
    [SerializeField] bool showInRampage = false;
    [SerializeField] bool showInRace = false;

    [SerializeField] TextMeshProUGUI text = null;
    [SerializeField] Graphic icon = null;
    private int totalVal;
    /// <summary>
    /// Last integer written by the text tween, and the starting value of the next tween; it starts
    /// at 0.
    /// </summary>
    private int cachedVal;

    [SerializeField] TweenParams colorTween = default;
    [SerializeField] TweenParams textTween = default;

    [SerializeField] bool _isOrdinal = false;

    /// <summary>
    /// Every flag also needs a ScoreManager instance, so without one the element is hidden.
    /// </summary>
    private bool isVisible =>
        (showInDeathmatch && ScoreManager.instance && ScoreManager.isDeathMatchAny) ||
        (showInCTF && ScoreManager.instance && ScoreManager.isCaptureTheFlagOrAiOrTutorial) ||
        (showInQuirkball && ScoreManager.instance && ScoreManager.isDaldatecBall) ||
        (showInRampage && ScoreManager.instance && ScoreManager.isRampage) ||
        (showInRace && ScoreManager.instance && ScoreManager.isRace);

    /// <summary>
    /// Visibility is checked only here and in UpdateVisibility, so a mode change made later needs
    /// an explicit call.
    /// </summary>
    private void OnEnable() {
        UpdateVisibility();
    }

    public void SetValue(int val) {
        totalVal = val;
        // Values below 1 are shown as 1, so 0 appears as 1 with its ordinal suffix. The ordinal
        // path skips both tweens and the layout rebuild.
        if (_isOrdinal) {
            val = Mathf.Max(val, 1);
            text.text = val + val.Ordinal();
            return;
        }

        if (colorTween.isEnabled) {
            AnimateColors();
        }

        // The tween counts from cachedVal to the new total. Without a text tween cachedVal is not
        // updated, so a later tween starts from an older value.
        if (textTween.isEnabled) {
            AnimateText();
        } else {
            text.text = totalVal.ToString();
        }

        LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
    }

    public void UpdateVisibility() {
        gameObject.SetActive(isVisible);
    }

    private void AnimateColors() {
        LeanTween.value(gameObject, SetColors, colorTween.fromColor, colorTween.toColor, colorTween.duration).setEase(colorTween).setDelay(colorTween.delay);
    }

    private void AnimateText() {
        LeanTween.value(gameObject, SetText, cachedVal, totalVal, textTween.duration).setEase(textTween).setDelay(textTween.delay);
    }

    private void SetColors(Color c) {
        text.faceColor = c;
        icon.color = c;
    }

    /// <summary>
    /// Floors each tween step; halfway from 10 to 25 the value 17.5 is shown as 17.
    /// </summary>
    private void SetText(float val) {
        int ival = val.FloorToInt();
        text.text = ival.ToString();
        cachedVal = ival;
    }
}
