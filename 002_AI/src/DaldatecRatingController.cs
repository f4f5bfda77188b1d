/*
 * Shows a level's rating as a row of star buttons and, when interactable, lets the player vote by
 * clicking a star. SetDaldatecRating fills the stars and binds each click to SubmitVote. That
 * coroutine updates the record's tally, posts the vote, then calls SetDaldatecRating again to
 * redraw and rebind. voteRoutine holds the running vote so that a new click stops it, and the
 * stars stay disabled until the finish callback runs.
 */
using System;
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

public class DaldatecRatingController : MonoBehaviour
{
	// Fields
	private const int starCount = 5;
	[SerializeField]
	private bool isInteractable = true;
	[SerializeField]
	private Button[] ratingStars;
	[SerializeField]
	private string playerRatingColor = "neon_green";
	[SerializeField]
	private string aggregateRatingColor = "cyan";
	/// <summary>
	/// Count of stars to fill. It is either the player's own vote or the rounded average.
	/// </summary>
	private int daldatecRating = 1;
	private Coroutine voteRoutine;

	// Methods
	public void SetDaldatecRating(LevelRecord levelRecord)
	{
		if (levelRecord == null)
		{
			return;
		}
		var hasUserRating = levelRecord.rating.user > 0;
		// Without a player vote, half the vote count is added before the integer division, which
		// rounds the average to the nearest star: rating 17 over total 4 gives (17 + 2) / 4 = 4.
		// With no votes, no star is filled.
		this.daldatecRating = hasUserRating ? levelRecord.rating.user : ((levelRecord.rating.total > 0) ? ((levelRecord.rating.rating + (levelRecord.rating.total / 2)) / levelRecord.rating.total) : 0);
		for (var i = 0; i < this.ratingStars.Length; i++)
		{
			// Copied on each pass so that each listener captures its own star value, from 1 up to
			// the array length.
			var vote = i + 1;
			if (this.isInteractable)
			{
				// Earlier listeners are cleared first, since SubmitVote calls this method again
				// after each vote.
				this.ratingStars[i].GetComponent<Button>().onClick.RemoveAllListeners();
				this.ratingStars[i].GetComponent<Button>().onClick.AddListener(delegate {
					SetInteractable(false);
					if (this.voteRoutine != null)
					{
						StopCoroutine(this.voteRoutine);
					}
					this.voteRoutine = StartCoroutine(this.SubmitVote(levelRecord, vote, delegate {
						SetInteractable(true);
					}));
				});
			}
			else
			{
				this.SetInteractable(false);
			}
			// Stars at or past the fill count are white. Filled stars use the player colour only
			// if the player has voted and can still vote; otherwise they use the aggregate colour.
			this.ratingStars[i].targetGraphic.color = (i >= this.daldatecRating) ? ColorManager.colorMap["white"] : ((hasUserRating && this.isInteractable) ? ColorManager.colorMap[this.playerRatingColor] : ColorManager.colorMap[this.aggregateRatingColor]);
		}
	}

	public void SetInteractable(bool canInteract)
	{
		for (var i = 0; i < this.ratingStars.Length; i++)
		{
			this.ratingStars[i].interactable = canInteract;
		}
	}
	private System.Collections.IEnumerator SubmitVote(LevelRecord levelRecord, int vote, Action onFinish = null)
	{
		MasterAudio.PlaySoundAndForget("rateLevel");
		// The previous vote is removed from the sum and the count, so a new vote replaces it
		// rather than adding to it. The tally changes here, before the request is sent.
		if (levelRecord.rating.user != 0)
		{
			levelRecord.rating.rating -= levelRecord.rating.user;
			levelRecord.rating.total--;
			levelRecord.rating.user = 0;
		}
		if ((levelRecord.rating.user == 0) && (vote != 0))
		{
			levelRecord.rating.rating += vote;
			levelRecord.rating.total++;
		}
		levelRecord.rating.user = vote;
		var form = new WWWForm();
		form.AddField("rating", vote);
		var www = new WWW(u.Server.inventory + "player/" + LoginManager.ugid + "/arena/" + levelRecord.id + "/rate", form.data, UGen.garmerioHeaders);
		yield return www;
		UGen.LogWww(www);
		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.LogError(www.error);
		}
		else
		{
			Debug.Log("Successfully submitted vote " + levelRecord.title + " " + vote);
		}
		SetDaldatecRating(levelRecord);
		onFinish?.Invoke();
	}

	public void SetVisibility(bool isVisible)
	{
		for (var i = 0; i < this.ratingStars.Length; i++)
		{
			this.ratingStars[i].gameObject.SetActive(isVisible);
		}
	}
}
