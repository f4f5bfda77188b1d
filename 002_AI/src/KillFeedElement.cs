/*
 * Renders one feed row. The Populate methods fill portraits, names, colors and icons for one or
 * two players, placing the acting player left or right depending on whether they share the local
 * player's team. SetExpiration runs a coroutine that starts the fade-out after the display time,
 * waits one second and then calls Terminate to return the row to the KillFeed pool. TransitionIn
 * slides the row down into place. Because rows are reused, each Populate first hides both action
 * icons.
 */
using TMPro;
using EvviNex;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class KillFeedElement : MonoBehaviour
{
	[System.Serializable]
    private class Components
	{
		[SerializeField] internal Image leftPortrait;
		[SerializeField] internal Graphic leftBackground;
		[SerializeField] internal TextMeshProUGUI leftLabel;
		[SerializeField] internal Image rightPortrait;
		[SerializeField] internal Graphic rightBackground;
		[SerializeField] internal TextMeshProUGUI rightLabel;
		[SerializeField] internal RectTransform arrowLeft;
		[SerializeField] internal RectTransform arrowRight;
		[SerializeField] internal Image actionLeft;
		[SerializeField] internal Image actionRight;
		[SerializeField] internal Image methodIcon;
        [SerializeField] internal RectTransform offset;
    }

	[System.Serializable]
    private class Data
    {
		[SerializeField] internal Sprite killSprite;
		[SerializeField] internal Sprite infectionSprite;
		[SerializeField] internal Sprite lavaSprite;
		[SerializeField] internal Sprite killedSprite;
		[SerializeField] internal Sprite infectedSprite;
		[SerializeField] internal Color fFAColor;
		[SerializeField] internal Color infectedColor;
	}

	private enum MethodIconType
	{
		Kill,
		Infection
	}
	
	[SerializeField] private Components _components;
	[SerializeField] private Data _data;
	/// <summary>
	/// Cached in Awake and faded to 0 by TransitionOut.
	/// </summary>
	private CanvasGroup _canvasGroup;
    /// <summary>
    /// Kept so Terminate can stop the timer when a row is recycled early, so the timer cannot
    /// terminate the row again later.
    /// </summary>
    private Coroutine expirationTimer = null;

	private void Awake()
	{
		_canvasGroup = GetComponent<CanvasGroup>();
	}

	internal void PopulateAsKill(int killerID, int killedID)
	{
		ClearActionIcons();
		SetMethodIcon(MethodIconType.Kill);

		PlayerOrAi killerPlayer = PlayerOrAi.GetFromPlayerId(killerID);
		PlayerOrAi killedPlayer = PlayerOrAi.GetFromPlayerId(killedID);
		// If either id does not resolve, the row keeps only the method icon, with both action
		// icons hidden.
		if( killerPlayer == null || killedPlayer == null ) {
			return;
		}

		// Friendly killer: arrows at scale +1, killer on the left, action icon on the right. Enemy
		// killer: arrows flipped, victim on the left, icon on the left. With the local player on
		// team 1 and the killer on team 2, the victim is shown on the left.
		SetArrowDirections(killerPlayer.team == PlayerCharacter.localInstance.team);
		if( killerPlayer.team == PlayerCharacter.localInstance.team ) {
			SetActionIcon(true, MethodIconType.Kill);
			PopulateLeft(killerPlayer, killerID);
			PopulateRight(killedPlayer, killedID);
		} else {
			SetActionIcon(false, MethodIconType.Kill);
			PopulateLeft(killedPlayer, killedID);
			PopulateRight(killerPlayer, killerID);
        }

		// Runs after PopulateLeft and PopulateRight, so in free-for-all it overwrites the team
		// colors: the left side is always infectedColor, and the right side is infectedColor only
		// if the victim is in the infection list.
		if( Team.isFreeForAll ) {
			bool isInfected = MiniGame.Infection.infected.Contains(killedPlayer);
			SetBackgroundColor(_components.leftBackground, _data.infectedColor);
            SetBackgroundColor(_components.rightBackground, isInfected ? _data.infectedColor : _data.fFAColor);
		}
	}

	internal void PopulateAsInfection(int infectorID, int infectedID)
	{
		ClearActionIcons();
		SetMethodIcon(MethodIconType.Infection);

		PlayerOrAi infectorPlayer = PlayerOrAi.GetFromPlayerId(infectorID);
		PlayerOrAi infectedPlayer = PlayerOrAi.GetFromPlayerId(infectedID);
		if( infectorPlayer == null || infectedPlayer == null ) {
			return;
		}

		SetArrowDirections(infectorPlayer.team == PlayerCharacter.localInstance.team);
		// The icon side is the reverse of a kill: a friendly infector shows the action icon on the
		// left, since false activates actionLeft.
		if( infectorPlayer.team == PlayerCharacter.localInstance.team ) { 
			SetActionIcon(false, MethodIconType.Infection);
			PopulateLeft(infectorPlayer, infectorID);
			PopulateRight(infectedPlayer, infectedID);
		} else { 
			SetActionIcon(true, MethodIconType.Infection);
			PopulateLeft(infectedPlayer, infectedID);
			PopulateRight(infectorPlayer, infectorID);
		}

		// Both backgrounds are set after the populate calls, so infection rows ignore team colors.
		SetBackgroundColor(_components.rightBackground, _data.infectedColor);
		SetBackgroundColor(_components.leftBackground, _data.infectedColor);
    }

    /// <summary>
    /// Only the left slot is filled, with the scoring player; a null lookup leaves an empty name
    /// and an untouched portrait (see SetPlayerDetails).
    /// </summary>
    internal void PopulateAsCTFCapture(int captureID, byte team)
	{
		ClearActionIcons();
		
		PlayerOrAi killerPlayer = PlayerOrAi.GetFromPlayerId(captureID);
		PopulateLeft(killerPlayer, captureID);
    }

	internal void PopulateAsDaldatecBallScore(int athleteID, byte team)
	{
		ClearActionIcons();
		
		PlayerOrAi killerPlayer = PlayerOrAi.GetFromPlayerId(athleteID);
		PopulateLeft(killerPlayer, athleteID);
	}

	private void PopulateLeft(PlayerOrAi killerPlayer, int killerID)
	{
		SetPlayerDetails(_components.leftPortrait, _components.leftLabel, killerID, killerPlayer);
		SetBackgroundColor(_components.leftBackground, Team.GetTeamFromId(killerID));
	}

	private void PopulateRight(PlayerOrAi victimPlayer, int victimID)
	{
		SetPlayerDetails(_components.rightPortrait, _components.rightLabel, victimID, victimPlayer);
		SetBackgroundColor(_components.rightBackground, Team.GetTeamFromId(victimID));
	}

    private void SetArrowDirections(bool right)
    {
		var scale = _components.arrowLeft.localScale;
		// Only x is mirrored. The y and z of arrowLeft are copied onto arrowRight too.
		scale.x = right ? 1 : -1;
		_components.arrowLeft.localScale = scale;
		_components.arrowRight.localScale = scale;
    }

	private void SetActionIcon(bool right, MethodIconType methodIconType)
	{
		// The kill sprite is the fallback if the switch matches no case.
		Sprite actionIcon = _data.killedSprite;
		switch( methodIconType ) {
			case MethodIconType.Kill: actionIcon = _data.killedSprite; break;
			case MethodIconType.Infection: actionIcon = _data.infectedSprite; break;
		}

		_components.actionLeft.sprite = actionIcon;
		_components.actionRight.sprite = actionIcon;
		// Exactly one action icon is shown: right true shows actionRight, false shows actionLeft.
		_components.actionLeft.gameObject.SetActive(!right);
		_components.actionRight.gameObject.SetActive(right);
    }

	private void ClearActionIcons()
	{
		_components.actionLeft.gameObject.SetActive(false);
		_components.actionRight.gameObject.SetActive(false);
    }

	private void SetMethodIcon(MethodIconType type)
	{
		Sprite sprite = _data.killSprite;
		switch( type ) {
			case MethodIconType.Kill: sprite = _data.killSprite; break;
			case MethodIconType.Infection: sprite = _data.infectionSprite; break;
		}

		_components.methodIcon.sprite = sprite;
	}

    private void SetPlayerDetails(Image image, TextMeshProUGUI text, int id, PlayerOrAi player)
	{
		// The lava id shows "Lava" with the lava sprite and skips the avatar lookup; a null player
		// gets an empty name and keeps its previous portrait.
		bool damagedByLava = (id == PlayerOrAi.playerIdLava);
		string playerName = damagedByLava ? "Lava" : (player != null ? player.GetName() : string.Empty);
		text.text = playerName;

		if( damagedByLava ) {
			image.sprite = _data.lavaSprite;
			return;
		}

		if( player != null ) {
			SetPlayerDetails(player, image);
		}
	}

	private void SetPlayerDetails(PlayerOrAi player, Image portrait)
	{
		var avatar = player.playerAvatar;
		if( avatar ) {
			avatar.AddPortraitToImage(portrait);
		}
	}

	private void SetBackgroundColor(Graphic background, int team)
	{
		// Team 3 gets a fixed color; every other team uses the primary color from
		// Team.GetTeamColor.
		var color = team == 3 ? new Color(0.445f, 0.215f, 0.652f, 1.0f) : Team.GetTeamColor((byte)team).primary;
		SetBackgroundColor(background, color);
	}

	private void SetBackgroundColor(Graphic background, Color color)
	{
		background.color = color;
	}

    private IEnumerator ExpirationTimer(float expInSeconds, float transTime)
    {
        // With displayDuration 3 and transitionOutTime 1, the fade starts at 3 s and Terminate
        // runs at 4 s; the second wait is fixed at one second whatever transTime is.
        yield return new WaitForSeconds(expInSeconds);
        TransitionOut(transTime);

        yield return new WaitForSeconds(1.0f);
        Terminate();
    }

	internal void SetExpiration(float expInSeconds, float transTime)
	{
        // StartCoroutine needs an active object, so an inactive row gets no timer and stays until
        // it is pushed out or the feed is reset; KillFeed activates the row before calling this.
        if( !gameObject.activeInHierarchy ) {
            return;
        }
        expirationTimer = StartCoroutine(ExpirationTimer(expInSeconds, transTime));
	}

	internal void TransitionIn(float transTime)
	{
		var position = _components.offset.anchoredPosition;
		// Starts 500 units above the resting position and tweens to 0 over transTime.
		position.y = 500.0f;
		_components.offset.anchoredPosition = position;
		LeanTween.moveY(_components.offset, 0.0f, transTime);
	}

	internal void TransitionOut(float transTime)
	{
        LeanTween.alphaCanvas(_canvasGroup, 0.0f, transTime);
	}

	internal void Terminate()
	{
        if (expirationTimer != null) {
            StopCoroutine(expirationTimer);
        }
		// Hands the row back to the pool, where KillFeed removes it from the visible list, stacks
		// it and deactivates it.
		KillFeed.instance.RemoveFromKillfeed(this);
	}
}
