/*
 * Shows the local team's score against the other team's, a balance slider, and, in rampage mode,
 * the number of blocks left. OnEnable subscribes to rampage block destruction and score changes
 * and resets the display. Each event re-reads both scores from Team and updates the texts and the
 * slider. The handlers unsubscribe themselves once the component has been destroyed.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

internal sealed class RatioScoreboard : EvviNex.UI.BellaRenUIBaseBehaviour
{
	[Serializable]
	private class Components
	{
		[SerializeField]
		internal GraphicFillSlider slider;

		[SerializeField]
		internal TextMeshProUGUI team1ScoreText;

		[SerializeField]
		internal TextMeshProUGUI team2ScoreText;

		[SerializeField]
		internal TextMeshProUGUI blocksLeftCountText;
	}

	[Serializable]
	private class Events
	{
		[SerializeField]
		internal UnityEvent onLeftAddScore;

		[SerializeField]
		internal UnityEvent onRightAddScore;
	}

	[SerializeField]
	private Components _components;

	[SerializeField]
	private Events _events;

	private int _team1Score
	{
		get
		{
			if (!(PlayerCharacter.localInstance != null))
			{
				return 0;
			}
			return Team.GetScore(PlayerCharacter.localInstance.team);
		}
	}

	private int _team2Score
	{
		get
		{
			if (!(PlayerCharacter.localInstance != null))
			{
				return 0;
			}
			// The opponent is team 1 when the local team is 0 and team 0 otherwise, so only two
			// teams are compared.
			return Team.GetScore((byte)((PlayerCharacter.localInstance.team == 0) ? 1u : 0u));
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		MiniGame.Rampage.onBlockDestroyed -= BlockDistructionBinding;
		MiniGame.Rampage.onBlockDestroyed += BlockDistructionBinding;
		ScoreManager.scoreOrLivesChanged -= ScoreChangedBinding;
		ScoreManager.scoreOrLivesChanged += ScoreChangedBinding;
		// The blocks text is visible only in rampage, though SetRemaining always writes it.
		_components.blocksLeftCountText.gameObject.SetActive(ScoreManager.isRampage);
		Clear();
	}

	internal void Clear()
	{
		SetLeftScore(0);
		SetRightScore(0);
		DisplaySliderValue(0.5f);
		SetRemaining(MiniGame.Rampage.totalDestroyableBlocks);
	}

	private void ScoreChangedBinding()
	{
		if (DetachIfDestroyed())
		{
			return;
		}
		SetScores();
	}

	private bool DetachIfDestroyed()
	{
		// Unity's overloaded comparison makes a destroyed component equal null while the static
		// events still hold its handlers; the first call after destruction removes them.
		if (this != null)
		{
			return false;
		}
		MiniGame.Rampage.onBlockDestroyed -= BlockDistructionBinding;
		ScoreManager.scoreOrLivesChanged -= ScoreChangedBinding;
		return true;
	}

	private void BlockDistructionBinding(PlayerOrAi playerCharacter)
	{
		if (DetachIfDestroyed())
		{
			return;
		}
		SetScores();
		// Never below zero: 50 total with 52 destroyed shows 0.
		int blocksLeft = Mathf.Max(MiniGame.Rampage.totalDestroyableBlocks - MiniGame.Rampage.blocksDestroyed, 0);
		SetRemaining(blocksLeft);
	}

	private void SetScores()
	{
		SetLeftScore(_team1Score);
		SetRightScore(_team2Score);
		RecalculateRatioDisplay();
	}

	private void SetLeftScore(int score)
	{
		string text = score.ToString();
		// Fires the add-score event only for a nonzero score whose text changed, so resets to 0
		// and repeated values stay silent: going from "2" to 3 fires, while 3 to 3 does not.
		if (score != 0 && _components.team1ScoreText.text != text)
		{
			_events.onLeftAddScore.Invoke();
		}
		_components.team1ScoreText.text = text;
	}

	private void SetRightScore(int score)
	{
		string text = score.ToString();
		if (score != 0 && _components.team2ScoreText.text != text)
		{
			_events.onRightAddScore.Invoke();
		}
		_components.team2ScoreText.text = text;
	}

	private void RecalculateRatioDisplay()
	{
		// Equal scores, including 0 to 0, put the slider in the middle without dividing.
		if (_team1Score == _team2Score)
		{
			DisplaySliderValue(0.5f);
			return;
		}
		float newValue = 1f - EvviNex.MathEx.SafeDivide((_team1Score > _team1Score) ? _team1Score : _team2Score, _team2Score + _team1Score, 1e-05f);
		DisplaySliderValue(newValue);
	}

	private void DisplaySliderValue(float newValue)
	{
		// Keeps the slider between 0.15 and 0.85; for example, 0.95 shows as 0.85.
		_components.slider.SetValue(Mathf.Clamp(newValue, 0.15f, 0.85f));
	}

	private void SetRemaining(int blocksLeft)
	{
		_components.blocksLeftCountText.text = $"{blocksLeft} BLOCKS LEFT";
	}
}
