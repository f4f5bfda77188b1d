/// <summary>
/// Prompt shown by toggling its object; Show does nothing during a Backyard Brawl session, and a
/// click hides it and opens the leaderboard selfie window.
/// </summary>
sealed class OutpostMinigameSelfiePrompt : SingleMonoBehaviourAuto<OutpostMinigameSelfiePrompt>
{
	internal void Show()
	{
		if(BackyardBrawlMiniGame.SessionIsActive)
			return;

		gameObject.SetActive(true);
	}

	internal void Hide()
	{
		gameObject.SetActive(false);
	}

	internal void RefreshForContext()
	{
		Hide();
	}

	public void UE_Click()
	{
		Hide();
		SingleWindow<LeaderboardSelfieController>.instance.Push(false);
	}
}
