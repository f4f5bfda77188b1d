/*
 * Shows the local player's blocks-destroyed count each time a rampage block is destroyed. OnEnable
 * subscribes to MiniGame.Rampage.onBlockDestroyed. Each event from the local player builds an
 * AccumulatorRampageData, moves this element to first sibling, splits its text into a value label
 * and a caption label, and starts the AccumulatorCounter fade. Awake resets that fade, and Start
 * deactivates the object once setup has run.
 */
using System;
using UnityEngine;
using TMPro;

[RequireComponent(typeof(AccumulatorCounter))]
public class AccumulatorRampageElement : EvviNex.UI.BellaRenUIBaseBehaviour
{
	[SerializeField] protected TMPro.TextMeshProUGUI blocksDestroyedValueHitLabel;
	[SerializeField] protected TMPro.TextMeshProUGUI blocksDestroyedHitLabel;
	[SerializeField] protected CanvasGroup blocksDestroyedCanvasGroup;

	private AccumulatorRampageData accumulatorRampageData;

	[SerializeField] private AccumulatorCounter blocksDestroyedAccumulatorCounter;
	public AccumulatorCounter BlocksDestroyedAccumulatorCounter { get => blocksDestroyedAccumulatorCounter; }

    protected override void Awake()
	{
		base.Awake();
		ResetAnimTRoutine();
		DisableAllLabels();
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
		EvviNex.EventEx.AddOnce<PlayerOrAi>(ref MiniGame.Rampage.onBlockDestroyed, RegisterRampageBlocksDestroyeHit);
	}
	
	protected override void Start()
	{
		base.Start();
		gameObject.SetActive(false);
	}

	protected void SetStatLabels(AccumulatorRampageData rampageData)
	{
		if (rampageData == null)
		{
			// A null data set gives "" to both labels: the value label receives Substring(0, 0)
			// and the caption keeps the whole empty string.
			SetBlocksDestroyedHitLabel("");
		}
		else 
		{
			SetBlocksDestroyedHitLabel(rampageData.blocksDestroyed);
		}
	}

	private void EnableBlocksDestroyedHitLabel(bool enabled)
	{

	}

	public void SetBlocksDestroyedHitLabel(string value)
	{
		SetValueText(ref blocksDestroyedValueHitLabel, value);
		SetLabelText(ref blocksDestroyedHitLabel, value);
	}

	private void SetValueText(ref TextMeshProUGUI text, string value)
	{
		// Takes text up to and including the first newline, so "7\nBlocks\nDestroyed" gives "7\n".
		// With no newline, IndexOf returns -1 and the result is empty.
		var subString = value.Substring(0, value.IndexOf("\n") + 1);
		text.SetText(subString);
	}

	private void SetLabelText(ref TextMeshProUGUI text, string value)
	{
		// Takes text from the first newline on, so the example gives "\nBlocks\nDestroyed". With
		// no newline, Max clamps to 0 and the whole string is kept.
		var subString = value.Substring(Math.Max(0, value.IndexOf("\n")));
		text.SetText(subString);
	}

	public void DisableAllLabels()
	{
		EnableBlocksDestroyedHitLabel(false);
	}
	
	public void ResetAnimTRoutine()
	{
		BlocksDestroyedAccumulatorCounter?.ResetAnimTRoutine();
	}
	
	private void SetData(AccumulatorRampageData data)
	{
		accumulatorRampageData = data;

		// Only blocks-destroyed hits show the labels and start the counter. Every other type just
		// clears the labels.
		switch (data.hitType)
		{
			case HitType.RampageBlocksDestroyed:
				EnableBlocksDestroyedHitLabel(true);
				SetBlocksDestroyedHitLabel(accumulatorRampageData.blocksDestroyed);
				BlocksDestroyedAccumulatorCounter.gameObject.SetActive(true);
				BlocksDestroyedAccumulatorCounter.StartAccumulatorCounter();
				break;
			default:
				SetStatLabels(null);
				break;

		}
	}
	
	private void RegisterRampageHit(HitType hitType, PlayerOrAi playerCharacter)
	{
		// Events for any other player or AI are dropped, so only the local instance's counts
		// appear.
		if (playerCharacter != PlayerCharacter.localInstance)
		{
			return;
		}

		ExecuteHit(new AccumulatorRampageData(hitType, playerCharacter as PlayerCharacter));
	}

	private void RegisterRampageBlocksDestroyeHit(PlayerOrAi playerCharacter)
	{
		RegisterRampageHit(HitType.RampageBlocksDestroyed, playerCharacter);
	}
	
	
	private void ExecuteHit(AccumulatorRampageData data)
	{
		// This this at first index to display it in the back of other 
		transform.SetAsFirstSibling();
		
		SetData(data);
	}
}
