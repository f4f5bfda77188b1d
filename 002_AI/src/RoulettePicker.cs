/*
 * Runs the on-screen roulette of the infection mode, which moves a highlight from portrait to
 * portrait until one player is chosen as infected. SetPortraitList fills the portrait slots from
 * PlayerCharacter.allPlayers and runs again on every team change. StartRoulette then steps the
 * highlight every 0.075 s, and after about 6 s the master client picks a random portrait and
 * passes its player to SetInfected. An infection with no aggressor comes back through OnInfection,
 * which stops the cycling, fades the message and makes the chosen portrait flicker before the
 * portraits fade out. Roulette and flicker share currentTRoutine, so starting one replaces
 * whichever is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Photon.Pun;
using TMPro;
using EvviNex.TRoutines;
using UnityEngine;
using ExitGames.Client.Photon;
using EvviNex;


public class RoulettePicker : SingleMonoBehaviour<RoulettePicker>
{
    /// <summary>
    /// Both groups fade as a whole: portraitGroup holds the portraits and messageGroup the roulette
    /// text, and ForceEndRoulette hides both at once.
    /// </summary>
    [SerializeField] CanvasGroup portraitGroup;
    [SerializeField] CanvasGroup messageGroup;
    
    /// <summary>
    /// Fixed pool of portrait slots set in the inspector; its length caps how many players the
    /// roulette can show.
    /// </summary>
    [SerializeField] RoulettePortraitItem [] portraitList;
    [SerializeField] TextMeshProUGUI rouletteMessage;
    [SerializeField] TextMeshProUGUI rouletteMessageShadow;
    
    /// <summary>
    /// The slots in use this round, in allPlayers order; currentIndex indexes this list, not
    /// portraitList.
    /// </summary>
    private List<RoulettePortraitItem> activeList = new List<RoulettePortraitItem>();
    /// <summary>
    /// Filled only by SetPortraitList. OnInfection uses it to find the portrait of the infected
    /// player.
    /// </summary>
    private Dictionary<PlayerOrAi, RoulettePortraitItem> playerMap = new Dictionary<PlayerOrAi, RoulettePortraitItem>();
    /// <summary>
    /// Shared by the roulette and the flicker; Restart stops whichever one is running before it
    /// starts the new one.
    /// </summary>
    private TRoutine currentTRoutine = TRoutine.Null;
    private TRoutine portraitGroupFadeOutTRoutine = TRoutine.Null;
    private TRoutine messageGroupFadeOutTRoutine = TRoutine.Null;
    
    /// <summary>
    /// Index into activeList of the portrait the cycle last reached.
    /// </summary>
    private int currentIndex;

    private const float randomSelectionMin = 3f;
    private const float randomSelectionStart = 15f;
    private const float randomSelectionMax = 25f;
    
    private const float upSpeed = 1f;
    private const float downSpeed = .5f;
    private const float timeScale = 1f;

    /// <summary>
    /// Rebuilds the round's portraits. The map and list are cleared first, so outside infection
    /// mode both stay empty, and DoRoulette later logs an error and stops.
    /// </summary>
    public void SetPortraitList()
    {
        playerMap.Clear();
        activeList.Clear();
        currentIndex = 0;

        // Returning here leaves every slot's active state as it was.
        if (!ScoreManager.isInfection) return;

        for (int i = 0; i < portraitList.Length; i++)
        {
            portraitList[i].gameObject.SetActive(false);
        }

        var players = PlayerCharacter.allPlayers;

        for (int i = 0; i < players.Count; i++)
        {
            // Players past the last slot get no portrait and no map entry, so an infection of one
            // of them falls back to the first slot in OnInfection.
            if(i >= portraitList.Length) 
            {
                Debug.LogError("There are more players than portraits!");
                break;
            }

            portraitList[i].gameObject.SetActive(true);
            portraitList[i].SetPlayer(players[i]);
            portraitList[i].SetHighlight(false);

            playerMap.Add(players[i], portraitList[i]);
            activeList.Add(portraitList[i]); 
        }
        
        // Starts at the last slot, so the first step wraps to slot 0. With 4 players it is 3; with
        // no players it is -1, and DoRoulette stops before stepping when the list is empty.
        currentIndex = activeList.Count - 1;

    }

    /// <summary>
    /// Shows every slot with no player assigned. It does not touch playerMap, so OnInfection keeps
    /// whatever SetPortraitList last stored there.
    /// </summary>
    public void SetPortraitListTest()
    {
        activeList.Clear();
        currentIndex = 0;

        for (int i = 0; i < portraitList.Length; i++)
        {
            portraitList[i].gameObject.SetActive(true);
            portraitList[i].SetHighlight(false);
            activeList.Add(portraitList[i]); 
        }
        
        currentIndex = activeList.Count - 1;

    }

    /// <summary>
    /// Clears the current highlight, post-increments the index and wraps it at the end of the list,
    /// then lights the new slot. With 3 portraits at index 2: slot 2 off, index becomes 3, wraps to
    /// 0, slot 0 on. It needs a non-empty list and plays a sound on every step.
    /// </summary>
    public void HighlightNextPortrait()
    {
        activeList[currentIndex++].SetHighlight(false);
        if (currentIndex >= activeList.Count)
        {
            currentIndex = 0;
        }
        activeList[currentIndex].SetHighlight(true);
        
        MasterAudio.PlaySound("blockGrab");
    }

    public void StartFlicker(RoulettePortraitItem portrait)
    {
        currentTRoutine = currentTRoutine.Restart(this, DoFlicker(portrait));
    }

    /// <summary>
    /// Clears all highlights, then toggles the chosen portrait's highlight about every 0.1 s for 2
    /// s, and finally fades portraitGroup out over 0.25 s.
    /// </summary>
    private IEnumerator DoFlicker(RoulettePortraitItem portrait)
    {
        MasterAudio.PlaySound("lootPickup");
        
        // Indexing portraitList with activeList's count works because activeList is filled from
        // portraitList from slot 0 in order.
        for (int i = 0; i < activeList.Count; i++)
        {
            portraitList[i].SetHighlight(false);
        }

        portrait.SetHighlight(true);
        
        const float minTimeStep = 0.1f;
        float timeStep = minTimeStep;

        float timestamp = Time.time + timeStep;
        float endTimestamp = Time.time + 2;
        
        bool on = true;

        while (Time.time < endTimestamp)
        {
            // Toggles only once the step time has passed, which gives roughly 20 toggles in 2 s,
            // depending on the frame rate.
            if (Time.time > timestamp)
            {
                timestamp = Time.time + timeStep;
                portrait.SetHighlight(on);
                on = !on;

                yield return null;
            }
            yield return null;
        }
        
        currentTRoutine = TRoutine.Null;
        // Any earlier fade of the group is stopped first so that two tweens never drive its alpha
        // at the same time.
        portraitGroupFadeOutTRoutine.Stop();
        portraitGroupFadeOutTRoutine = TRoutine.StartAlphaFadeOutTween(ref portraitGroup, 0.25f, null);
    }

    /// <summary>
    /// Only HighlightNextPortrait moves currentIndex, so this returns the player of the portrait
    /// the cycle last reached. PickInfected does not move it.
    /// </summary>
    public PlayerCharacter GetSelectedPlayer()
    {
        return activeList[currentIndex].GetPlayer();
    }

    public void StartRoulette()
    {
        currentTRoutine = currentTRoutine.Restart(this, DoRoulette());
    }

    /// <summary>
    /// Stops whichever of roulette or flicker is running and hides both groups at once without a
    /// fade. Fades that are already running are left alone.
    /// </summary>
    public void ForceEndRoulette()
    {
        currentTRoutine.Stop();
        CanvasHider.SetAlpha0(messageGroup);
        CanvasHider.SetAlpha0(portraitGroup);
    }

    /// <summary>
    /// Waits for the infection minigame to be ready, leaves at once if someone is already infected,
    /// shows the groups, and then steps the highlight until an infection happens or the timeout
    /// forces a pick.
    /// </summary>
    IEnumerator DoRoulette()
    {
    
        float timeout = 6f;
        float stepDuration = 0.075f;

        // Both deadlines are taken before the wait for initialization, so that wait also counts
        // against the 6 s timeout.
        float timestamp = Time.time + timeout;
        float duration = Time.time + stepDuration;

        bool hasPicked = false;
        
        while (!MiniGame.Infection.initialized)
        {
            yield return null;
        }
        
        if (MiniGame.Infection.HasInfected())
        {
            hasPicked = true;
            ForceEndRoulette();
            yield break;
        }

        if (activeList.Count < 1)
        {
            Debug.LogError("Active list is empty!");
            yield break;
        }

        // With a single portrait there is nothing to cycle, so only the message group is shown.
        if (activeList.Count > 1)
        {
            CanvasHider.SetAlpha1(portraitGroup);
        }
        else
        {
            CanvasHider.SetAlpha0(portraitGroup);
        }

        CanvasHider.SetAlpha1(messageGroup);


        while (true)
        {
            // Checked every frame. It also ends the roulette for infections that never reach
            // PickInfected, such as one with an aggressor, which OnInfection ignores.
            if (MiniGame.Infection.HasInfected())
            {
                hasPicked = true;
                ForceEndRoulette();
                yield break;
            }

            // With fewer than two players the local player infects itself; every client in this
            // state does the same.
            if (PlayerCharacter.allPlayers.Count < 2)
            {
                hasPicked = true;
                MiniGame.Infection.SetInfected(null, PlayerCharacter.localInstance);
                yield break;
            }
        
            // One step every 0.075 s, about 13 portraits per second.
            if (Time.time > duration)
            {
                duration = Time.time + stepDuration;
                HighlightNextPortrait();
                yield return null;
            }
        
            // force random after timeout if not picked yet
            if (Time.time > timestamp)
            {
                // Only the master client forces the random pick. Other clients keep cycling until
                // the infection ends the roulette through OnInfection or the HasInfected check.
                if (PhotonNetwork.IsMasterClient && !hasPicked)
                {
                    hasPicked = true;
                    PickRandomInfected();
                    yield break;
                }
            }
            yield return null;
            
        }
    }
    
    /// <summary>
    /// Stops the cycling, fades the message out over 0.15 s, moves the highlight to the chosen
    /// portrait and gives it the active border. StartFlicker then takes over currentTRoutine.
    /// </summary>
    void PickInfected(RoulettePortraitItem portrait)
    {
        
        currentTRoutine.Stop();
        
        messageGroupFadeOutTRoutine.Stop();
        messageGroupFadeOutTRoutine = TRoutine.StartAlphaFadeOutTween(ref messageGroup, 0.15f, null);
        
        activeList[currentIndex].SetHighlight(false);
        portrait.SetHighlight(true);
        portrait.SetActiveColor();

        StartFlicker(portrait);

    }

    void PickRandomInfected()
    {
        // The upper bound of the int Range is exclusive, so every active slot has the same chance.
        int randomIndex = UnityEngine.Random.Range(0, activeList.Count);
        var portrait = activeList[randomIndex];
        // Nothing here changes the portraits; they change in OnInfection when an onInfected event
        // arrives.
        MiniGame.Infection.SetInfected(null, portrait.GetPlayer());
    }

    /// <summary>
    /// Acts only on infections with no aggressor, and only after SetPortraitList has filled the
    /// map. A target with no portrait falls back to the first slot.
    /// </summary>
    void OnInfection(PlayerOrAi aggressorPC, PlayerOrAi targetPC)
    {
        // players always initiates the roulette
        if(aggressorPC != null || playerMap.Count < 1)
            return;

        if (playerMap.ContainsKey(targetPC))
        {
            PickInfected(playerMap[targetPC]);
        }
        else
        {
            PickInfected(portraitList[0]);
        }
    }

    /// <summary>
    /// Deactivates every slot, including slots outside activeList.
    /// </summary>
    void HideAllPortraits()
    {
        for (int i = 0; i < portraitList.Length; i++)
        {
            portraitList[i].gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Unsubscribing first keeps repeated enables from adding duplicate handlers. OnDisable
    /// removes them.
    /// </summary>
    private void OnEnable() {
        MiniGame.Infection.onInfected -= OnInfection;
        MiniGame.Infection.onInfected += OnInfection;
        
        // Rebuilding on every team change keeps the portraits in step with
        // PlayerCharacter.allPlayers.
        Team.teamChanged -= SetPortraitList;
        Team.teamChanged += SetPortraitList;
    }

    private void OnDisable() {
        MiniGame.Infection.onInfected -= OnInfection;
        Team.teamChanged -= SetPortraitList;
    }
}
