/*
 * HUD flag for one team: a hex in the team's colors and a row of player icons taken from the
 * children of components.players. SetTeam stores the team number and its member list, lets a
 * subclass reorder the list, then colors the hex and fills the icons. Each icon stands for one
 * member and is dimmed when that member has no lives left. While the display is active, score or
 * lives changes refresh the icons, and under simulateVR icons are also offset by player and life
 * state.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class TeamHudFlagComponents
{
    public GameObject display;
    public Transform players;
    public Graphic hexFill;
    public Graphic hexBorder;
    public DeathMatchLivesMarker healthController;
    public TextMeshProUGUI teamText;
}

public class TeamHudFlag : MonoBehaviour
{
    /// <summary>
    /// Offset step passed to UGen._00x. A living local icon uses two steps, a dead local icon or a
    /// living remote icon one step, and a dead remote icon none.
    /// </summary>
    [SerializeField] public float playerIconDistance = -0.02f;
    
    [SerializeField] public TeamHudFlagComponents components;

    /// <summary>
    /// Children of components.players in hierarchy order; icon i stands for teamMembers[i].
    /// </summary>
    protected List<Transform> playerIcons;
    protected TeamColor teamColor;

    protected byte team;
    /// <summary>
    /// The caller's list object itself, not a copy; SortTeamMembers reorders it in place.
    /// </summary>
    protected List<PlayerOrAi> teamMembers;

    protected static Color playerIconBackgroundColor => ColorManager.colorMap["white"];

    protected bool isActive => components.display != null && components.display.activeInHierarchy;

    protected virtual void Awake() {
        InitPlayerIcons();
    }
    
    /// <summary>
    /// Refreshes at once on enable. OnScoreChanged skips the icons until SetTeam has set
    /// teamMembers.
    /// </summary>
    protected void OnEnable() {
        ScoreManager.scoreOrLivesChanged             += OnScoreChanged;
        OnScoreChanged();
    }

    protected void OnDisable() {
        ScoreManager.scoreOrLivesChanged             -= OnScoreChanged;
    }

    protected virtual void OnScoreChanged() {
        if (isActive && teamMembers != null) {
            UpdatePlayerIcons();
        }
    }

    /// <summary>
    /// Only direct children count, so nested objects under an icon are never taken as icons.
    /// </summary>
    void InitPlayerIcons() {
        playerIcons = new List<Transform>();
        foreach (Transform child in components.players) {
            playerIcons.Add(child);
        }
    }

    /// <summary>
    /// Sorting comes before the icons are drawn, so the reordered list decides which member each
    /// icon stands for.
    /// </summary>
    public virtual void SetTeam(byte teamNumber, List<PlayerOrAi> teamPCs) {
        team = teamNumber;
        teamMembers = teamPCs;
        SortTeamMembers();
        UpdateColor();
        UpdatePlayerIcons();
    }

    protected virtual void SortTeamMembers() { }

    /// <summary>
    /// Builds the icon list here if it runs before Awake. Icons past the member count are hidden,
    /// and members past the icon count get no icon. teamMembers must not be null.
    /// </summary>
    public void UpdatePlayerIcons() {
        if (playerIcons == null) {
            InitPlayerIcons();
        }

        int i = 0;
        foreach (Transform icon in playerIcons) {
            var memberExists = i < teamMembers.Count;
            icon.gameObject.SetActive(memberExists);
            
            if (memberExists) {
                var pc = teamMembers[i];
                // A member counts as dead once livesLeft is 0 or less.
                var isAlive = pc.livesLeft > 0;

                UpdatePlayerIconPosition(icon, pc, isAlive);
                UpdatePlayerIconColors(icon, pc, isAlive);
            }
            
            i++;
        }
    }

    void UpdatePlayerIconPosition(Transform icon, PlayerOrAi pc, bool isAlive) {
        if (!UIManager.instance.simulateVR) {
            return;
        }
        if (pc == PlayerCharacter.localInstance) {
            UpdateLocalPlayerIconPosition(icon, isAlive);
        } else {
            UpdateRemotePlayerIconPosition(icon, isAlive);
        }
    }

    /// <summary>
    /// Keeps only the icon's xy position and adds UGen._00x of the offset, so repeated calls do not
    /// stack.
    /// </summary>
    void UpdateLocalPlayerIconPosition(Transform icon, bool isAlive) {
        if (isAlive) {
            icon.localPosition = (Vector3)icon.localPosition.xy() + UGen._00x(playerIconDistance * 2);
        } else {
            icon.localPosition = (Vector3)icon.localPosition.xy() + UGen._00x(playerIconDistance);
        }
    }

    void UpdateRemotePlayerIconPosition(Transform icon, bool isAlive) {
        if (isAlive) {
            icon.localPosition = (Vector3)icon.localPosition.xy() + UGen._00x(playerIconDistance);
        } else {
            icon.localPosition = (Vector3)icon.localPosition.xy();
        }
    }

    /// <summary>
    /// The background is fully colored while the member is alive and drops to alpha 0.15 when dead.
    /// </summary>
    protected virtual void UpdatePlayerIconColors(Transform icon, PlayerOrAi pc, bool isAlive) {
        var bgRend = icon.GetComponent<Graphic>();
        if (isAlive) {
            bgRend.color = playerIconBackgroundColor;

        } else {
            bgRend.color = playerIconBackgroundColor.ReplaceAlpha(0.15f);

        }
    }

    /// <summary>
    /// The hex fill uses the team's primary color and the border its dark shade.
    /// </summary>
    void UpdateColor() {
        var color = Team.GetTeamColor(team);
        components.hexFill.color = color.primary;
        components.hexBorder.color = color.dark;
    }
}
