/*
 * Shows one player's row in the team overlay: portrait, name, crown, and counters for coins,
 * score, deaths, kills, flag points, quirkball goals and lives. RegisterPlayerData must run first;
 * it binds the player, picks the portrait sprite, shows only the counters the current ScoreManager
 * mode uses, and fills everything. UpdateLiveStats then re-reads the player and copies each value
 * into a public count property and its label. The element owns a material copy for its portrait,
 * created on the first update and destroyed with the element.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OverlayFlagElement : MonoBehaviour
{
	[SerializeField]
	private Image playerPortrait;

	[SerializeField]
	private Sprite[] genderIcons;

	[SerializeField]
	private GameObject instanceOwnerCrown;

	[SerializeField]
	private GameObject livesParent;

	[SerializeField]
	private GameObject coinsParent;

	[SerializeField]
	private GameObject ctfPointsParent;

	[SerializeField]
	private GameObject quirkballPointsParent;

	[SerializeField]
	private GameObject crossbonesParent;

	[SerializeField]
	private GameObject[] currentPlayerFrame;

	[SerializeField]
	private TextMeshProUGUI playerName;

	[SerializeField]
	private TextMeshProUGUI coinsLabel;

	[SerializeField]
	private TextMeshProUGUI scoreLabel;

	[SerializeField]
	private TextMeshProUGUI deathsLabel;

	[SerializeField]
	private TextMeshProUGUI killsLabel;

	[SerializeField]
	private TextMeshProUGUI ctfPointsLabel;

	[SerializeField]
	private TextMeshProUGUI quirkballPointsLabel;

	[SerializeField]
	private TextMeshProUGUI livesLabel;

	[SerializeField]
	private Image livesColor;

	private PlayerOrAi playerData;

	private Material portraitMaterial;

	public int CoinCount { get; set; }

	public int ScoreCount { get; set; }

	public int DeathCount { get; set; }

	public int KillCount { get; set; }

	public int PointCount { get; set; }

	public int LifeCount { get; set; }

	public PlayerOrAi player => playerData;

	public void RegisterPlayerData(PlayerOrAi pc)
	{
		if (pc == null)
		{
			Debug.LogError("Trying to register new flag element with null player data!");
			return;
		}
		playerData = pc;
		// A name containing "emale" selects genderIcons[0]: "Female" and "female" both match,
		// while "Male" does not. genderIcons needs at least two entries.
		if (playerData.gameObject.name.Contains("emale"))
		{
			playerPortrait.sprite = genderIcons[0];
		}
		else
		{
			playerPortrait.sprite = genderIcons[1];
		}
		// Visibility is set only here, so a mode change after registration keeps the old layout
		// until the element is registered again.
		livesParent.SetActive(!ScoreManager.isUnlimitedLives);
		ctfPointsParent.SetActive(ScoreManager.isCaptureTheFlagOrAiOrTutorial);
		quirkballPointsParent.SetActive(ScoreManager.isDaldatecBall);
		playerName.SetText(pc.GetName());
		UpdateCurrentPlayer(playerData == PlayerCharacter.localInstance);
		UpdateLiveStats();
	}

	public void UpdateLiveStats()
	{
		// On null data nothing is refreshed and the previously shown values stay.
		if (playerData == null)
		{
			Debug.LogError("Null player data! Very likely this occuurred during level transition.");
			return;
		}
		instanceOwnerCrown.SetActive(playerData.isMasterClient);
		UpdatePortrait();
		UpdateCoins();
		UpdateScore();
		UpdateDeaths();
		UpdateKills();
		UpdateCTFPoints();
		UpdateQuirkballPoints();
		UpdateLives();
	}

	public void UpdateCurrentPlayer(bool isCurrentPlayer)
	{
		for (int i = 0; i < currentPlayerFrame.Length; i++)
		{
			currentPlayerFrame[i].SetActive(isCurrentPlayer);
		}
	}

	public void UpdateColor(Color flagColor)
	{
		livesColor.color = flagColor;
	}

	private void UpdateCoins()
	{
		CoinCount = playerData.stats.energyCollected;
		coinsLabel.SetText(CoinCount.ToString());
	}

	private void UpdateScore()
	{
		ScoreCount = playerData.stats.destruction;
		scoreLabel.SetText(ScoreCount.ToString());
	}

	private void UpdateDeaths()
	{
		// Without a deaths list, both DeathCount and its label keep their previous values.
		if (playerData.deaths != null)
		{
			DeathCount = playerData.deaths.Count;
			deathsLabel.SetText(DeathCount.ToString());
		}
	}

	private void UpdateKills()
	{
		// The check is on hits, but the shown value comes from killCount; with no hits list the
		// old count stays.
		if (playerData.hits != null)
		{
			KillCount = playerData.killCount;
			killsLabel.SetText(KillCount.ToString());
		}
	}

	private void UpdateCTFPoints()
	{
		// Both point updates write PointCount, so it ends holding daldatec ball goals.
		PointCount = playerData.flagsCollected;
		ctfPointsLabel.SetText(PointCount.ToString());
	}

	private void UpdateQuirkballPoints()
	{
		PointCount = playerData.quirkballGoalsScored;
		quirkballPointsLabel.SetText(PointCount.ToString());
	}

	private void UpdateLives()
	{
		LifeCount = playerData.livesLeft;
		livesLabel.SetText(LifeCount.ToString());
	}

	private void UpdatePortrait()
	{
		// The shared material is copied once, so setting _EffectAmount changes only this portrait.
		if (portraitMaterial == null)
		{
			portraitMaterial = new Material(playerPortrait.material);
			playerPortrait.material = portraitMaterial;
		}
		if (playerData.isGhostOrDead)
		{
			// _EffectAmount 1 applies the portrait's dead or ghost effect, 0 clears it; this sets
			// the value on this element's own material copy.
			playerPortrait.material.SetFloat("_EffectAmount", 1f);
		}
		else
		{
			playerPortrait.material.SetFloat("_EffectAmount", 0f);
		}
		// Crossbones appear only for ghosts, while the effect above also covers a player who is
		// simply dead.
		crossbonesParent.SetActive(playerData.isGhost);
	}

	/// <summary>
	/// A material created with new Material is not freed with the GameObject, so the copy is
	/// destroyed here.
	/// </summary>
	private void OnDestroy()
	{
		if (portraitMaterial != null)
		{
			Destroy(portraitMaterial);
		}
	}
}
