/*
 * Builds the display text for one rampage stat of a player. The constructor picks the stat from
 * the hit type and leaves the other two strings empty. The value is formatted as the count, a line
 * break, then a two-line caption.
 */
using System;
using UnityEngine;

public class AccumulatorRampageData
{
	public HitType hitType = HitType.RampagePlayersKnockedOut;
	public string blocksDestroyed;
	public string playersKnockedOut;
	public string energyCollected;
	public AccumulatorRampageData(HitType type, PlayerCharacter playerCharacter)
	{
		hitType = type;
		blocksDestroyed = "";
		playersKnockedOut = "";
		energyCollected = "";

		switch (hitType)
		{
			case HitType.RampagePlayersKnockedOut:
				playersKnockedOut = GetPlayersKnockedOutString(playerCharacter);
				break;
			case HitType.RampageEnergyCollected:
				energyCollected = GetEnergyCollectedString(playerCharacter);
				break;
			case HitType.RampageBlocksDestroyed:
			// Any hit type not matched above also falls through to the blocks-destroyed text.
			default:
				blocksDestroyed= GetBlocksDestroyedString(playerCharacter);
				break;
		}
	}

	private string GetStringFromPlayerCharacterValue(string startString, int playerCharacterValue)
	{
		// Negative counts are shown as 0.
		playerCharacterValue = Mathf.Max(0, playerCharacterValue);
		// The "_" placeholder becomes the count plus a newline, so "_Blocks\nDestroyed" with 7
		// gives "7\nBlocks\nDestroyed". That first newline is where AccumulatorRampageElement
		// splits the value from the caption.
		return startString.Replace("_", $"{playerCharacterValue}" + "\n");
	}

	private string GetBlocksDestroyedString(PlayerCharacter playerCharacter)
	{
		return GetStringFromPlayerCharacterValue("_Blocks" + "\n" + $"Destroyed", (playerCharacter).stats.blocksDestroyed);
	}

	private string GetPlayersKnockedOutString(PlayerCharacter playerCharacter)
	{
		return GetStringFromPlayerCharacterValue("_Player" + "\n" + $"KO'd", (playerCharacter).killCount);
	}

	private string GetEnergyCollectedString(PlayerCharacter playerCharacter)
	{
		return GetStringFromPlayerCharacterValue("_Energy" + "\n" + $"Collected", (playerCharacter).stats.energyCollected);
	}
}
