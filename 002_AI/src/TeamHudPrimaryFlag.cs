/*
 * Flag variant that puts the local player first, writes the team's name, refreshes the lives
 * marker, and colors each icon's inner picture green for the local player and dark gray for
 * others. Dead members are dimmed further.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TeamHudPrimaryFlag : TeamHudFlag {
    protected static Color localPlayerIconColor => ColorManager.colorMap["green"];

    protected static Color remotePlayerIconColor => ColorManager.colorMap["darkGray"];

    protected override void Awake() {
        base.Awake();
    }

    /// <summary>
    /// The lives marker is refreshed only while the flag's display is active.
    /// </summary>
    protected override void OnScoreChanged() {
        base.OnScoreChanged();
        if (isActive) {
            UpdateHealthIcons();
        }
    }

    public override void SetTeam(byte teamNumber, List<PlayerOrAi> teamPCs) {
        base.SetTeam(teamNumber, teamPCs);
        UpdateText();
        UpdateHealthIcons();
    }

    /// <summary>
    /// Finds the local player by reference and moves it to index 0 of the shared list, keeping
    /// everyone else's order: [A, B, Local, C] becomes [Local, A, B, C]. The list is unchanged if
    /// the local player is not in it.
    /// </summary>
    protected override void SortTeamMembers() {
        // Move local player to the top of the icons.
        var localPlayer = PlayerCharacter.localInstance;
        int localPlayerIndex = -1;

        int i = 0;
        foreach (PlayerOrAi playerPC in teamMembers) {
            if (playerPC == localPlayer) {
                localPlayerIndex = i;
                break;
            }
            i++;
        }

        if (localPlayerIndex >= 0) {
            teamMembers.RemoveAt(localPlayerIndex);
            teamMembers.Insert(0, localPlayer);
        }
    }

    public void UpdateText() {
        components.teamText.text = Team.GetName(team) + " Team";
    }

    public void UpdateHealthIcons() {
        components.healthController.UpdateLives();
    }

    /// <summary>
    /// Each icon needs children named Background and Icon. A dead member's background drops to
    /// alpha 0.15 and its picture to alpha 0.6.
    /// </summary>
    protected override void UpdatePlayerIconColors(Transform icon, PlayerOrAi pc, bool isAlive) {
        var bgRend = icon.Find("Background").GetComponent<Graphic>();
        var iconRend = icon.Find("Icon").GetComponent<Graphic>();

        var localColor = pc == PlayerCharacter.localInstance ? localPlayerIconColor : remotePlayerIconColor;

        if (isAlive) {
            bgRend.color = playerIconBackgroundColor;
            iconRend.color = localColor;
        } else {
            bgRend.color = playerIconBackgroundColor.ReplaceAlpha(0.15f);
            iconRend.color = localColor.ReplaceAlpha(0.6f);
        }
    }
}
