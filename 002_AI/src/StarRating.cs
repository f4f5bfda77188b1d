using TMPro;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Turning on a star also turns on every star before it, so selecting index 2 lights three stars.
/// </summary>
public class StarRating : MonoBehaviour
{
	private int selectedStarIndex = -1;

	[SerializeField]
	private Toggle[] starToggles;
	[SerializeField]
	private TextMeshProUGUI submissionLabel;
	[SerializeField]
	private GameObject continueButton;
	[SerializeField]
	private string[] submissionMessages;

	/// <summary>
	/// Gets the index of the selected toggle
	/// </summary>
	/// <value> [0 - starCount - 1] / -1 if nothing is selected </value>
	public int StarIndex
	{
		get => selectedStarIndex;
	}

	///<summary> Sets the selected state of toggles based on provided index. </summary>
	///<param name="index"> The index of the selected toggle (0 - starCount - 1). </param>
	public void SelectStar(int index)
	{
		// An out-of-range index logs an error and leaves the selection unchanged.
		if (index < 0 || index >= starToggles.Length)
		{
			Debug.LogError("Star index out of bounds!");
			return;
		}

		// The event name is one-based: index 2 logs "Rate_3Star".
		UGen.GALogEvent($"Rate_{index + 1}Star", AnalyticsEventFlags.None);
		// All stars are cleared first, so choosing a lower rating switches off the higher stars.
		ResetStars();
		for (int i = 0; i <= index; i++)
		{
			starToggles[i].isOn = true;
		}
		selectedStarIndex = index;
		continueButton.SetActive(true);
		SetSubmissionMessage(index);
	}

	///<summary> Initializes the widget resetting all toggle states. </summary>
	public void Initialize()
	{
        // The submission label keeps whatever text it last showed.
        ResetStars();
		continueButton.SetActive(false);
        selectedStarIndex = -1;
	}

	private void ResetStars()
	{
		for (int i = 0; i < starToggles.Length; i++)
		{
			starToggles[i].isOn = false;
		}
	}

	private void SetSubmissionMessage(int index)
	{
		// Messages are indexed like the stars, so the array needs at least as many entries as
		// there are toggles.
		submissionLabel.SetText(submissionMessages[index]);
	}
}
