/*
 * Drives a single player slot. It shows a player's name, portrait, team color, READY text and a
 * top-three rank badge, or it shows an empty state that is either waiting or tappable to join.
 * Callers set the team before the player. SetPlayer rebuilds the player visuals only when the
 * player actually changes. Clearing the player to null leaves the visuals for the caller to reset
 * with CleanPortrait and MakeWaiting or MakeJoinable.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class MatchFlowTeamElement : MonoBehaviour
{
    [SerializeField] GameObject _localPlayerBeacon = null;
    [SerializeField] protected Image portraitBG;
    [SerializeField] protected Image playerPortrait;
    [SerializeField] protected TextMeshProUGUI joinText;
    [SerializeField] protected TextMeshProUGUI playerName;
    [SerializeField] protected TextMeshProUGUI playerLevel;
    [SerializeField] Graphic[] teamColors;
    [SerializeField] GameObject leftRanking;
    [SerializeField] GameObject rightRanking;
    [SerializeField] TextMeshProUGUI leftRankingLabel;
    [SerializeField] TextMeshProUGUI rightRankingLabel;

    bool isOnLeft = true;

    TeamColor teamColor;

    /// <summary>
    /// The Button is looked up with GetComponent on every access, so the slot's object must carry a
    /// Button.
    /// </summary>
    protected Button button => GetComponent<Button>();

    public byte team { get; private set; }

    public PlayerOrAi player { get; private set; }

    public bool HasPlayer => (player != null);

    public void Show()
    {
        if (_localPlayerBeacon != null)
        {
            // The local-player marker is refreshed on every Show, so a slot reused for another
            // player does not keep an outdated marker.
            _localPlayerBeacon.gameObject.SetActive(player != null && PlayerHelpers.IsLocalPlayer(player));
        }

        gameObject.SetActive(true);
    }

    public void Hide(bool makeJoinable = false)
    {
        gameObject.SetActive(false);
        button.interactable = false;
    }

    public void SetRank()
    {
        if (player == null || leftRanking == null || rightRanking == null)
            return;

        int rank = player.Rank;

        // Badges appear only for ranks 1 to 3, on the side opposite the slot's side. For example,
        // a rank-2 slot on the left shows the right badge with the label "2". Both labels are
        // written even when the badges are hidden.
        if (rank < 1 || rank > 3)
        {
            leftRanking.SetActive(false);
            rightRanking.SetActive(false);
        }
        else
        {
            leftRanking.SetActive(!isOnLeft);
            rightRanking.SetActive(isOnLeft);
        }

        // The event is logged for any local rank below 4, including 0 or negative ranks, which
        // show no badge.
        if (player == PlayerCharacter.localInstance && rank < 4)
        {
            UGen.GALogEvent("MatchTops");
        }

        leftRankingLabel.SetText(rank.ToString());
        rightRankingLabel.SetText(rank.ToString());
    }

    public void SetUISide(bool isLeft)
    {
        isOnLeft = isLeft;
    }

    public void SetPlayerTeam()
    {
        // Moves the local player onto this slot's team and then repositions them near the flag.
        PlayerCharacter.localInstance.SetTeamAndBroadCast(team);
        GameStateManager.PlacePlayerNearFlag(0.0F);
    }

    public void CleanPortrait()
    {
        if (portraitBG != null)
            portraitBG.gameObject.SetActive(false);

        if (playerPortrait != null)
        {
            playerPortrait.sprite = null;
            playerPortrait.gameObject.SetActive(false);
        }
    }

    public void MakeWaiting()
    {
        Show();

        if (portraitBG != null)
            portraitBG.gameObject.SetActive(false);

        if (playerPortrait != null)
            playerPortrait.gameObject.SetActive(false);

        if (joinText != null)
            joinText.gameObject.SetActive(false);

        // The waiting state differs from the joinable state only in the hidden join text and the
        // disabled button.
        button.interactable = false;

        playerName.SetText("WAITING FOR PLAYER");
    }

    public void MakeJoinable()
    {
        Show();

        if (portraitBG != null)
            portraitBG.gameObject.SetActive(false);

        if (playerPortrait != null)
            playerPortrait.gameObject.SetActive(false);

        if (joinText != null)
        {
            joinText.gameObject.SetActive(true);
            joinText.SetText("TAP\n TO JOIN");
        }

        button.interactable = true;

        playerName.SetText("WAITING FOR PLAYER");
    }

    public virtual void SetTeam(byte _team)
    {
        team = _team;

        teamColor = Team.GetTeamColor(team);
        for (int i = 0; i < teamColors.Length; i++)
        {
            if (teamColors[i] != null)
            {
                teamColors[i].color = teamColor.primary;
            }
        }
        if (portraitBG != null) portraitBG.color = teamColor.primary;
    }

    public void SetReadyState()
    {
        if (joinText != null && player != null)
        {
            PlayerCharacter pc = player as PlayerCharacter;
            // If the player is not a PlayerCharacter, the conditional chain yields null and ??
            // turns it into true, so that player always shows READY.
            if (pc?.isReadyToBeginMatch ?? true)
            {
                joinText.gameObject.SetActive(true);
                joinText.SetText("READY");
            }
            else
            {
                joinText.gameObject.SetActive(false);
            }
        }
    }

    public void SetPlayer(PlayerOrAi pc)
    {
        // Passing the same player again does nothing. Repeated team refreshes therefore do not
        // rebuild portraits or log the rank event again, and a changed team alone does not move
        // the badge side.
        if (pc == player)
            return;

        player = pc;

        // Clearing the player changes no visuals; the old name and portrait stay until the caller
        // resets them.
        if (player == null)
            return;

        if (joinText != null)
            joinText.gameObject.SetActive(false);

        button.interactable = false;

        // This reads team, which is why SetTeam has to run before SetPlayer.
        SetUISide(Team.IsOnLeft(team));

        UpdatePlayerDetails();
        UpdatePlayerIcon();
        SetRank();
    }

    void UpdatePlayerDetails()
    {
        if (player == null)
            return;

        if (playerName != null)
            playerName.SetText(player.GetName());
    }

    void UpdatePlayerIcon()
    {
        if (player == null || playerPortrait == null || portraitBG == null)
            return;

        portraitBG.gameObject.SetActive(false);
        playerPortrait.gameObject.SetActive(false);

        PlayerAvatar playerAvatar = player.playerAvatar;
        // Whether the slot is local is decided by comparing avatars with the local
        // PlayerCharacter, so a local player must exist here.
        bool isLocal = PlayerCharacter.localInstance.playerAvatar == playerAvatar;
        if (_localPlayerBeacon != null)
            _localPlayerBeacon.gameObject.SetActive(isLocal);

        playerAvatar.AddPortraitToImage(playerPortrait, portraitBG);
    }

    void UpdatePlayerIconGray()
    {
        if (player.isGhostOrDead)
            playerPortrait.material.SetFloat("_EffectAmount", 1);
        else
            playerPortrait.material.SetFloat("_EffectAmount", 0);
    }
}
