/*
 * Keeps one team's row of player slots on the match intro screen. Initialize replaces any old
 * slots with a fixed number of hidden copies of the prefab. Each Update* call fills slots in index
 * order from a player list, turns the remaining slots into empty states, and then shows the whole
 * row only if a slot ended up active. The tag helpers read and set the "it" marker on these same
 * slots.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniGame;

public class MatchFlowTeamController : MonoBehaviour
{
    List<MatchFlowTeamElement> teamElements = new List<MatchFlowTeamElement>();

    [SerializeField] GameObject teamElementPrefab;

    public void HideTeam()
    {
        for (int i = 0; i < teamElements.Count; i++)
        {
            teamElements[i].Hide();
        }
    }

    public void UpdateTeamReadyStatus()
    {
        for (int i = 0; i < teamElements.Count; i++)
        {
            teamElements[i].SetReadyState();
        }
    }

    public void UpdateTeamItStatus()
    {
        for (int i = 0; i < teamElements.Count; ++i)
        {
            // The explicit cast throws if a slot is some other MatchFlowTeamElement type, so the
            // null check below only skips null entries.
            PlaygroundTeamElement element = (PlaygroundTeamElement)teamElements[i];
 
            if (element == null)
                continue;

            if (element.HasPlayer == false)
                continue;

            if (Tag.IsIt(element.player))
            {
                element.SetIt();
            }
        }
    }

    public void SetRandomIt()
    {
        // Only slots that currently show a player go into the list, so an empty slot can never be
        // picked.
        List<PlaygroundTeamElement> playerList = new List<PlaygroundTeamElement>();
        for (int i = 0; i < teamElements.Count; ++i)
        {
            PlaygroundTeamElement element = (PlaygroundTeamElement)teamElements[i];
            
            if (element == null)
                continue;

            if (element.HasPlayer == false)
                continue;

            playerList.Add(element);
        }

        int listSize = playerList.Count;
        // Random.Range with ints excludes the upper bound, so 3 filled slots give index 0, 1 or 2.
        // At least one filled slot is needed, because an empty list makes the index access below
        // throw.
        int index = Random.Range(0, listSize);
        playerList[index].SetIt();
        // The same player is recorded with Tag, and UpdateTeamItStatus later reads it through
        // Tag.IsIt.
        Tag.instance.SetIt(playerList[index].player);
    }

	public void UpdateFullTeam(List<PlayerCharacter> teamCharacters)
	{
        int i = 0;
        for (; i < teamElements.Count; i++)
        {
            PlaygroundTeamElement element = (PlaygroundTeamElement)teamElements[i];
            // Characters beyond the slot count are ignored. Slots beyond the character count have
            // their player cleared here and are restyled as open in the next loop.
            if (i < teamCharacters.Count)
            {
                element.SetPlayer(teamCharacters[i]);
                element.SetPortraitColorActive();
                element.Show();
            }
            else
            {
                element.SetPlayer(null);
            }
        }

        i = teamCharacters.Count;
        for (; i < teamElements.Count; i++)
        {
            PlaygroundTeamElement element = (PlaygroundTeamElement)teamElements[i];
            element.CleanPortrait();
            element.MakeOpen();
            element.SetPortraitColorWaiting();
        }

        UpdateVisibility();
    }

    public void UpdateTeam(List<PlayerOrAi> teamCharacters, byte team, bool isActiveMatchMenu = false)
    {
        // Integer division caps how many empty slots stay visible. Team.Count 2 gives (4 / 2) * 2
        // = 4, while 3 or 4 teams give 2. Empty slots at or past that index are hidden.
        int invalidIndex = (4 / Team.Count) * 2;

        int i = 0;
        for (; i < teamElements.Count; i++)
        {
            MatchFlowTeamElement element = teamElements[i];
            // The team is set before the player because SetPlayer chooses the rank badge side from
            // the current team.
            element.SetTeam(team);
            if (i < teamCharacters.Count)
            {
                element.SetPlayer(teamCharacters[i]);
                element.Show();
            }
            else
            {
                element.SetPlayer(null);
            }
        }

        i = teamCharacters.Count;
        for (; i < teamElements.Count; i++)
        {
            bool isInvalid = (i >= invalidIndex);
            UpdateEmptyElement(teamElements[i], isInvalid, isActiveMatchMenu);
        }

        UpdateVisibility();
    }

	public void UpdateActiveTeam(List<PlayerOrAi> teamCharacters)
    {
        int size = teamElements.Count;
        for (int i = 0; i < size; ++i)
        {
            MatchFlowTeamElement element = teamElements[i];
            if (i >= teamCharacters.Count)
            {
                element.Hide();
            }
        }
    }


    /// <summary>
    /// The check uses activeSelf, so slots still count as shown while this row itself is inactive.
    /// The row turns on as soon as one slot is active and turns off when none is.
    /// </summary>
    void UpdateVisibility()
    {
        int size = teamElements.Count;
        for (int i = 0; i < size; ++i)
        {
            if (teamElements[i].gameObject.activeSelf)
            {
                gameObject.SetActive(true);
                return;
            }
        }

        gameObject.SetActive(false);

    }

	void UpdateEmptyElement(MatchFlowTeamElement teamElement, bool isInvalid, bool isActiveMatchMenu)
    {
        LevelRecord gameInfo = SingleMonoBehaviour<SaveLoadManager>.instance.GetActiveLevelRecord();

        bool isInLobby = GameStateManager.isStateLobby;
        bool isAIMatch = NetworkManager.isTimeTrialOrAi;

        teamElement.CleanPortrait();

        // Hiding takes priority. When NetworkManager.isTimeTrialOrAi holds, the slot shows a
        // non-tappable waiting state. Only otherwise does it become tappable to join.
        if (isInvalid || isActiveMatchMenu)
        {
            teamElement.Hide();
            return;
        }
        else if (isAIMatch)
        {
            teamElement.MakeWaiting();
            return;
        }
        else
        {
            teamElement.MakeJoinable();
        }
    }

    void Cleanup()
    {
        // Destroy removes the objects only at the end of the frame, but the list is cleared at
        // once so no later call reaches them.
        for (int i = teamElements.Count - 1; i >= 0; --i)
        {
            Destroy(teamElements[i].gameObject);
        }

        teamElements.Clear();
    }

    /// <summary>
    /// Calling this again replaces the slots rather than adding to them. The prefab must carry a
    /// MatchFlowTeamElement.
    /// </summary>
    public virtual void Initialize(int teamSize)
	{
        Cleanup();

        for (int i = 0; i < teamSize; i++)
        {
            MatchFlowTeamElement element = Instantiate(teamElementPrefab, transform).GetComponent<MatchFlowTeamElement>();
            teamElements.Add(element);
            element.Hide();
        }
    }
}
