/*
 * Shows one team button per team marker and lists each visible team's players and AIs on its
 * button. While enabled it listens for Team.teamChanged and rebuilds in a fixed order: visible
 * buttons, then team lists, then name labels, which read both. Tutorial levels keep the panel
 * hidden, and a simulated VR mode shifts its position once at Start.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using TMPro;

public class TeamSelectController : SingleMonoBehaviour<TeamSelectController>
{
    public bool debug;

    [SerializeField] private TeamSelectButton[] teamButtons;
    [SerializeField] private RectTransform leftFlags, rightFlags;

    private List<PlayerCharacter>[] teams;
    private List<TeamSelectButton> visibleButtons;

    public void SetActive(bool isOn)
    {
        // Tutorial levels hide the panel whatever isOn asks for.
        if (ScoreManager.isTutorialLevel)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(isOn);
    }

    private void Start()
    {
        UpdatePositions();
    }

    private void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable keeps a hidden panel from reacting to
        // team changes; the immediate call redraws anything that changed while it was hidden.
        Team.teamChanged += OnTeamChanged;
        OnTeamChanged();

        ViveControllerInput.UpdateCanvases(this.gameObject);
    }

    private void OnDisable()
    {
        Team.teamChanged -= OnTeamChanged;
    }

    private void OnTeamChanged()
    {
        // Buttons must be refreshed before names, since UpdatePlayerNames walks visibleButtons and
        // indexes teams by each button's target team.
        RefreshVisibleButtons();
        RefreshTeams();
        UpdatePlayerNames();
    }

    private void UpdatePositions()
    {
        // The panel only moves when UIManager simulates VR.
        if (!UIManager.instance.simulateVR)
        {
            return;
        }

        transform.localPosition -= UGen._00x(300f);

        leftFlags.localPosition += UGen._x00(100f);
        leftFlags.localPosition -= UGen._x00(100f);
    }

    private void RefreshVisibleButtons()
    {
        // One list is reused across refreshes instead of being reallocated.
        if (visibleButtons == null)
        {
            visibleButtons = new List<TeamSelectButton>();
        }
        else
        {
            visibleButtons.Clear();
        }

        UpdateVisibleButtons();
    }

    private void RefreshTeams()
    {
        teams = Team.GetTeamsAsPlayerCharacters();
    }

    private void UpdateVisibleButtons() //can be optimized by keeping a hashmap up-to-date.
    {
        // Only the number of markers matters: marker k marks index k as visible, so with three
        // markers buttons 0, 1 and 2 show and every later button hides.
        var markerPositions = Team.GetMarkers();

        var visibleMarkers = new HashSet<byte>();

        // Both counters are bytes, so indices past 255 wrap back to 0.
        byte count = 0;
        if (markerPositions != null)
        {
            foreach (var marker in markerPositions)
            {
                visibleMarkers.Add(count++);
            }
        }

        byte buttonNum = 0;
        foreach (var button in teamButtons)
        {
            bool shouldBeActive = visibleMarkers.Contains(buttonNum);
            button.gameObject.SetActive(shouldBeActive);

            if (shouldBeActive)
            {
                visibleButtons.Add(button);
            }
            buttonNum++;
        }
    }

    private void UpdatePlayerNames()
    {
        foreach (var button in visibleButtons)
        {
            // A button whose target team is outside the button array ends the whole pass, leaving
            // later buttons' labels untouched.
            if (button.targetTeam >= teamButtons.Length)
            {
                return;
            }

            var team = teams[button.targetTeam];
            var aisOnTeam = Team.GetAisOnTeam(button.targetTeam);

            var playersHolder = button.components.players;
            // Name slots are looked up as children named by their index, "0", "1", and so on.
            for (int i = 0; i < playersHolder.childCount; i++)
            {
                var playerText = playersHolder.Find(i.ToString()).GetComponent<TextMeshProUGUI>();

                // Humans fill the first slots and AIs the next; with 2 players, 1 AI and 4 slots,
                // slots 0 and 1 show players, slot 2 the AI and slot 3 is hidden.
                if (i >= team.Count + aisOnTeam.Count)
                {
                    playerText.gameObject.SetActive(false);
                    continue;
                }
                else if (i < team.Count)
                {
                    var player = team[i];

                    // A player without a Photon player leaves its slot as it was; the master
                    // client's name gets a leading asterisk.
                    if (player.GetPhotonPlayer() != null)
                    {
                        playerText.gameObject.SetActive(true);
                        playerText.text = (player.GetPhotonPlayer().IsMasterClient ? "*" : "") + player.GetName();
                    }
                }
                else
                {
                    playerText.gameObject.SetActive(true);
                    playerText.text = aisOnTeam[i - team.Count].name;
                }
            }
        }
    }
}
