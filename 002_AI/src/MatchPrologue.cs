/*
 * Hosts the match-start UI. One countdown text element is created lazily under the parent, sized
 * to it and placed at the prefab's own position. StartTextCountdown shows it blank and white, and
 * UpdateTextCountdown sets its text, color and size per tick. StartMatchPrologueIntro hides the
 * countdown and spawns every prologue prefab whose GameMode matches, each laid out the same way
 * and then starting its fade in and out.
 */
using EvviNex;
using UnityEngine;

public class MatchPrologue : SingleMonoBehaviour<MatchPrologue>
{
	[SerializeField] private RectTransform matchPrologueElementParentRectTransform = null;
	[SerializeField] private MatchPrologueElement matchPrologueCountdownElementPrefab = null;
	private MatchPrologueElement matchPrologueCountdownElementObject = null;
    [SerializeField] MatchPrologueElement[] matchPrologueElementPrefabs = null;
    public bool isPrologue = false;

    protected override void Awake()
	{
		base.Awake();

		GetComponent<RectTransform>().ResetRectTransform();

		SetupTextCountdown();
	}

	private void SetupTextCountdown()
	{
		// The null check makes setup idempotent, so StartTextCountdown can call it again without
		// creating a second countdown.
		if( matchPrologueCountdownElementObject == null ) {
			matchPrologueCountdownElementObject = Instantiate<MatchPrologueElement>(matchPrologueCountdownElementPrefab, matchPrologueElementParentRectTransform);
			// The position is read from the prefab before the reset, then reapplied after the
			// anchors are centered and the size matches the parent.
			Vector2 originalXAndY = matchPrologueCountdownElementPrefab.RectTransform.GetPosXY();
			matchPrologueCountdownElementObject.RectTransform.ResetRectTransform();
            matchPrologueCountdownElementObject.RectTransform.SetAnchorsXAndY(0.5f);
            matchPrologueCountdownElementObject.RectTransform.SetWidthAndHeight(matchPrologueElementParentRectTransform.GetWidthAndHeight());
			matchPrologueCountdownElementObject.RectTransform.SetPosXY(originalXAndY);
		}
	}

	public void StartTextCountdown()
	{
		SetupTextCountdown();
		matchPrologueCountdownElementObject.Text.color = Color.white;
		matchPrologueCountdownElementObject.Text.SetText("");
		matchPrologueCountdownElementObject.CanvasGroup.SetAlpha(true);
	}

	public void UpdateTextCountdown(string newText, Color color, float fontSize = 96)
	{
		matchPrologueCountdownElementObject.Text.color = color;
		// fontSizeMax is set too, so if auto-sizing is on it cannot grow past the requested size.
		matchPrologueCountdownElementObject.Text.fontSizeMax = fontSize;
        matchPrologueCountdownElementObject.Text.fontSize = fontSize;
        matchPrologueCountdownElementObject.Text.SetText(newText);
	}

	public void StartMatchPrologueIntro(GameMode gameMode)
	{
		matchPrologueCountdownElementObject.CanvasGroup.SetAlpha(false);

		if( matchPrologueElementPrefabs.IsGreaterThanZero() ) {
			// Zero, one or several matching prefabs may be spawned; the instances are not kept by
			// this class.
			matchPrologueElementPrefabs.ForEach(element => { if( element.GameMode == gameMode ) InstantiateAndStartMatchPrologueElement(element); });
		}
	}


	private void InstantiateAndStartMatchPrologueElement(MatchPrologueElement element)
    {
        MatchPrologueElement matchPrologueElementObject = Instantiate(element, matchPrologueElementParentRectTransform);
        Vector2 originalXAndY = element.RectTransform.GetPosXY();
        matchPrologueElementObject.RectTransform.ResetRectTransform();
        matchPrologueElementObject.RectTransform.SetAnchorsXAndY(0.5f);
        matchPrologueElementObject.RectTransform.SetWidthAndHeight(matchPrologueElementParentRectTransform.GetWidthAndHeight());
        matchPrologueElementObject.RectTransform.SetPosXY(originalXAndY);

        matchPrologueElementObject.StartMatchPrologueIntroFadeInOut();
	}
}
