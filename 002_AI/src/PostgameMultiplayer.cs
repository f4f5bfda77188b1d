/*
 * Shows the results window after a match. Populate opens the window, stores the winning team, sets
 * the result banner and stat slots, fills the player tables, shows the level title and author, and
 * then starts a coroutine that leaves the network room. DisplayMatchResult ends by calling
 * SetStats, which calls RecordPersonalStatistics. So every Populate call also folds the local
 * player's numbers into the persistent averages and bests. Continue and the back key share one
 * path: inside a match it shows the match-end controller, otherwise it returns to the lobby.
 */
using Photon.Realtime;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using TMPro;
using EvviNex;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Sirenix.OdinInspector;

public class PostgameMultiplayer : SingleWindow<PostgameMultiplayer>
{
   [SerializeField] private Components _components = default;
   [SerializeField] private Data _data = default;
   [SerializeField] private Events _events = default;

   private Coroutine matchInfoCoroutine;
   SummaryPlayerSession _playerSession;
   byte _winningTeam;
   private float canvasHeight;
   private List<PlayerOrAi> _playgroundPlayers;

   /// <summary>
   /// False both before the singleton instance exists and while it exists but is closed.
   /// </summary>
   public static bool isActive
   {
      get => instance != null && instance.IsOpen;
   }

   /// <summary> Back button handling. </summary>
   public override void OnEscapeBack()
   {
      UE_Continue();
   }

   internal void Populate(SummaryPlayerSession session, byte team)
   {
      Push(false);

      // The team has to be stored before DisplayMatchResult runs, because the banner compares it
      // with the local player's team.
      _winningTeam = team;
      _playerSession = session;
      _playgroundPlayers = new List<PlayerOrAi>(PlayerOrAi.all);

      DisplayMatchResult();

      // Free-for-all fills one table; team play fills a winner table and a loser table.
      if (Team.isFreeForAll)
      {
         SetFFAStats();
      }
      else
      {
         SetTeamStats();
      }

      LevelRecord record = SaveLoadManager.instance.GetActiveLevelRecord();
      // Without an active level record, the level name comes from the save manager and the author
      // shown is the local player's own name.
      _components.levelName.text = record != null ? record.title : SaveLoadManager.instance.GetLevelNameWithoutInst();
      _components.levelAuthor.text = record != null ? record.GetOwnerName() : PlayerCharacter.localInstance.GetName();
      StartCoroutine(LeavePhotonRoomsWhenReady());
   }

   private IEnumerator LeavePhotonRoomsWhenReady()
   {
      // The loop polls once per frame until the rewards record exists or ten seconds pass. For
      // example, a record arriving after 3 s ends the wait at 3 s. The room is exited either way.
      float giveUpTime = Time.time + 10;
      
      while (MatchEndController._matchRewardsRecord == null && Time.time < giveUpTime)
         yield return null;
      
      GameStateManager.ExitRoomFromMatchEnd();
   }

   /// <summary> This method is called when the continue button is clicked. </summary>
   public void UE_Continue()
   {
      if (NetworkManager.isMatch)
      {
         MatchEndController.instance.UE_Display();
      }
      else
      {
         GameStateManager.instance.SetGameStateFromMatchToLobby();
      }
   }

   internal void Exit()
   {
      if (NetworkManager.isMatch)
      {
         // Chained conditional: a race gives "Leave Race?", otherwise playground gives "Leave
         // Playground?", and anything else gives "Leave Match?".
         string msg = NetworkManager.isRace ? "Leave Race?" : NetworkManager.isPlayground ? "Leave Playground?" : "Leave Match?";
         DialogBox.instance.Open(msg, ExitToPreLobby, "Yes", null, "", false, DialogBox.instance.ExecuteOnReject);
      }
      else
      {
         // Outside a match, only the master client is offered ending the match and going back to
         // match setup; every other client is offered leaving through ExitToPreLobby.
         if (PhotonNetwork.IsMasterClient)
         {
            DialogBox.instance.Open("End the match and return to match setup?", () => PlayerCharacter.localInstance.CloseMatchStart(), "Yes", null, "", false, DialogBox.instance.ExecuteOnReject);
         }
         else
         {
            DialogBox.instance.Open("Leave the match and return to the Outpost?", ExitToPreLobby, "Yes", null, "", false, DialogBox.instance.ExecuteOnReject);
         }
      }
   }

   private void DisplayMatchResult()
   {
      // Resets to white on every call because the playground branch sets black. Without the reset,
      // black text would carry over into a later result.
      _components.matchResultLabel.color = Color.white;

      // A playground that is not rampage gets a neutral banner whatever team index was passed.
      // Because it is tested first, the draw and win checks never run for it.
      if (!ScoreManager.isRampage && ScoreManager.isPlayground)
      {
         _components.matchResultLabel.color = Color.black;
         _components.matchResultLabel.text = "MATCH OVER";
         _components.matchResultGraphic.color = _data.matchZeroSumColor;
      }
      else if (_winningTeam == byte.MaxValue) // A team index of 255 means it's a draw
      {
         _components.matchResultLabel.text = "DRAW";
         _components.matchResultGraphic.color = _data.matchDrawColor;
      }
      else if (_winningTeam == PlayerCharacter.localInstance.team)
      {
         _components.matchResultLabel.text = "VICTORY!";
         _components.matchResultGraphic.color = Team.GetTeamColor(PlayerCharacter.localInstance.team).primary;
      }
      else
      {
         _components.matchResultLabel.text = "DEFEAT";
         _components.matchResultGraphic.color = _data.matchLoseColor;
      }

      // Runs after the banner is set, so the personal stats are recorded as part of displaying the
      // result.
      SetStats();
   }
   
   private void SetFFAStats()
   {
      List<PlayerOrAi>[] teams = Team.GetTeamLists();
	  
      // Cleared first so rows from an earlier population of the window do not remain.
      _components.matchEndStatsPage.Clear();
      
      // Only the first list returned by Team.GetTeamLists is shown.
      _components.matchEndStatsPage.PopulateFFA(teams[0], _playerTrophyMap);
   }

   private void SetTeamStats()
   {
      List<PlayerOrAi>[] teams = Team.GetTeamLists();
      
      // Only teams 0 and 1 are considered. If team 0 is winning, team 0 is the winner and team 1
      // the loser; otherwise the two are swapped.
      bool win = Team.isWinning(0);
      int winningTeam = win ? 0 : 1;
      int losingTeam = win ? 1 : 0;
     
      _components.matchEndStatsPage.Clear();
      _components.matchEndStatsPage.PopulateWinner(winningTeam, teams[winningTeam], _playerTrophyMap);
      _components.matchEndStatsPage.PopulateLoser(losingTeam, teams[losingTeam], _playerTrophyMap);
   }

   /// <summary>
   /// Trophy lists keyed by an int, created once with the window and passed to every stats-page
   /// populate call.
   /// </summary>
   private Dictionary<int, List<TrophyRecord>> _playerTrophyMap = new Dictionary<int, List<TrophyRecord>>();

   private void SetStats()
   {
      // All markers are hidden first. Each mode then turns on only the markers it earns, either
      // inside RecordPersonalStatistics or in the race branch below. Hiding them after that call
      // would clear the new results.
      _components.stat0PersonalBest.SetActive(false);
      _components.stat1PersonalBest.SetActive(false);
      _components.stat2PersonalBest.SetActive(false);
      
      PlayerMatchStats stats = PlayerCharacter.localInstance.stats;
      // Updates and saves the persistent stats before returning them, so the averages shown
      // already include this match.
      PlayerGameStats persona = RecordPersonalStatistics();
      string levelName = SaveLoadManager.instance.GetLevelName();

      if (ScoreManager.isDeathMatchAny)
      {
         _components.stat0TitleLabel.text = "Kills";
         _components.stat0Match.text = PlayerCharacter.localInstance.killCount.ToString();
         _components.stat0Average.text = $"YOUR AVERAGE : {persona.KillCountAverage}";
         _components.stat0Match.text = PlayerCharacter.localInstance.killCount.ToString();
		
         _components.stat1TitleLabel.text = "Deaths";
         _components.stat1Match.text = PlayerCharacter.localInstance.deathCount.ToString();
         _components.stat1Average.text = $"YOUR AVERAGE : {persona.deathCountAverage}";
         _components.stat1Match.text = PlayerCharacter.localInstance.deathCount.ToString();
		
         _components.stat2TitleLabel.text = "Assists";
         _components.stat2Match.text = PlayerCharacter.localInstance.assistCount.ToString();
         _components.stat2Average.text = $"YOUR AVERAGE : {persona.assistCountAverage}";
         _components.stat2Match.text = PlayerCharacter.localInstance.assistCount.ToString();
      }
      else if (ScoreManager.isRace)
      {
         _components.stat0TitleLabel.text = "Position";
         // Race stats are looked up per level by passing the level name with the key pattern. If a
         // lookup fails, that slot keeps its title but its match and average texts stay as they
         // were.
         if (persona.TryGetValue("QUickMatchRace.{0}.BestRank", SaveLoadManager.instance.GetLevelName(), out PlayerGameStats.Stat rankStat))
         {
            // Mathf.RoundToInt sends halves to the even integer, so an average rank of 2.5 shows
            // as 2 and one of 3.5 as 4.
            _components.stat0Match.text = Mathf.RoundToInt(rankStat.Last).Ordinal();
            _components.stat0Average.text = $"YOUR AVERAGE : {Mathf.RoundToInt(rankStat.Average).Ordinal()}";
            _components.stat0PersonalBest.SetActive(rankStat.IsNewHighest);
         }
         
         _components.stat1TitleLabel.text = "Race Time";
         if (persona.TryGetValue("QUickMatchRace.{0}.FastestTime", SaveLoadManager.instance.GetLevelName(), out PlayerGameStats.Stat timeStat))
         {
            // The "0.0" format keeps one decimal, so 12.345 shows as "12.3 sec".
            _components.stat1Match.text = $"{timeStat.Last:0.0} sec";
            _components.stat1Average.text = $"YOUR AVERAGE : {timeStat.Average:0.0} sec";
            // Time counts as a personal best when it is a new lowest; rank and speed count when
            // they are a new highest.
            _components.stat1PersonalBest.SetActive(timeStat.IsNewLowest);
         }
         
         _components.stat2TitleLabel.text = "Top Speed";
         if (persona.TryGetValue("QUickMatchRace.{0}.TopSpeed", SaveLoadManager.instance.GetLevelName(), out PlayerGameStats.Stat speedStat))
         {
            _components.stat2Match.text = $"{speedStat.Last:0.0} mph";
            _components.stat2Average.text = $"YOUR AVERAGE : {speedStat.Average:0.0} mph";
            _components.stat2PersonalBest.SetActive(speedStat.IsNewHighest);
         }
      }
      else if (ScoreManager.isRampage)
      {
         _components.stat0TitleLabel.text = "Blocks Destroyed";
         _components.stat0Match.text = PlayerCharacter.localInstance.stats.blocksDestroyed.ToString();
         _components.stat0Average.text = $"YOUR AVERAGE : {persona.blocksDestroyedAverage}";

         _components.stat1TitleLabel.text = "Shots Fired";
         _components.stat1Match.text = PlayerCharacter.localInstance.stats.shotsFired.ToString();
         _components.stat1Average.text = $"YOUR AVERAGE : {persona.shotsFiredAverage}";

         _components.stat2TitleLabel.text = "Kills";
         _components.stat2Match.text = PlayerCharacter.localInstance.killCount.ToString();
         _components.stat2Average.text = $"YOUR AVERAGE : {persona.KillCountAverage}";
      }
      else if (ScoreManager.isInfection)
      {
         _components.stat0TitleLabel.text = "Infections";
         // The tag count comes from a keyed stat. When it is missing, the first slot's values are
         // left unchanged.
         if (persona.TryGetValue("TagCount", out PlayerGameStats.Stat tagCountStat))
         {
            _components.stat0Match.text = $"{tagCountStat.Last}";
            _components.stat0Average.text = $"YOUR AVERAGE : {tagCountStat.Average}";
            _components.stat0PersonalBest.SetActive(tagCountStat.IsNewHighest);
         }

         _components.stat1TitleLabel.text = "Distance Traveled";
         _components.stat1Match.text = PlayerCharacter.localInstance.stats.distance.ToString();
         _components.stat1Average.text = $"YOUR AVERAGE : {persona.distanceAverage}";

         _components.stat2TitleLabel.text = "Time Not Infected";
         _components.stat2Match.text = PlayerCharacter.localInstance.stats.timeIt.ToString();
         _components.stat2Average.text = $"YOUR AVERAGE : {persona.timeItAverage}";
      }
   }

   private PlayerGameStats RecordPersonalStatistics()
   {
      PlayerCharacter character = PlayerCharacter.localInstance;
      PlayerGameStats persona = SettingsManager.persistentStats;
      // The match stats are merged into the persistent object before the averages below are
      // updated on that same object.
      persona.MergeFrom(character.stats);
      
      bool recordKillCount = RecordAverage(character.killCount, ref persona.KillCountAverage, ref persona.killCountBest, false);
      // Deaths are the only stat where a lower value is the better one.
      bool recordDeathCount = RecordAverage(character.deathCount, ref persona.deathCountAverage, ref persona.deathCountBest, true);
      bool recordAssistCount = RecordAverage(character.assistCount, ref persona.assistCountAverage, ref persona.assistCountBest, false);
      bool recordBlocksDestroyed = RecordAverage(character.stats.blocksDestroyed, ref persona.blocksDestroyedAverage, ref persona.blocksDestroyedBest, false);
      bool recordShotsFired = RecordAverage(character.stats.shotsFired, ref persona.shotsFiredAverage, ref persona.shotsFiredBest, false); 
      bool recordDistanceTraveled = RecordAverage(character.stats.distance, ref persona.distanceAverage, ref persona.distanceBest, false); 
      bool recordTimeNotInfected = RecordAverage(character.stats.timeIt, ref persona.timeItAverage, ref persona.timeItBest, false); 
      
      // Race markers are not set here; SetStats sets them from the keyed race stats. Infection
      // sets no marker for its first slot in this method.
      if (ScoreManager.isDeathMatchAny)
      {
         _components.stat0PersonalBest.SetActive(recordKillCount);
         _components.stat1PersonalBest.SetActive(recordDeathCount);
         _components.stat2PersonalBest.SetActive(recordAssistCount);
      }
      else if (ScoreManager.isInfection)
      {
         _components.stat1PersonalBest.SetActive(recordDistanceTraveled);
         _components.stat2PersonalBest.SetActive(recordTimeNotInfected);
      }
      else if (!ScoreManager.isRace && ScoreManager.isRampage)
      {
         _components.stat0PersonalBest.SetActive(recordBlocksDestroyed);
         _components.stat1PersonalBest.SetActive(recordShotsFired);
         _components.stat2PersonalBest.SetActive(recordKillCount);
      }
      
      SettingsManager.persistentStats = persona;
     return persona;
   }

   /// <summary>
   /// Folds one match value into a running weighted average and keeps the best value. A zero value
   /// is skipped entirely: it is neither averaged nor counted as a best. The new average is (stat +
   /// 2 × old) / 3, so the latest match weighs a third. For example, an old average of 6 and a stat
   /// of 9 give (9 + 12) / 3 = 7. A best needs a strictly better value and is stored rounded, so
   /// 4.6 becomes 5. Returns whether a new best was set.
   /// </summary>
   private bool RecordAverage(float stat, ref float average, ref int best, bool bestIsLess)
   {
      if (stat == 0)
         return false;
      average = ((stat + (average * 2)) / 3);
      bool retVal = bestIsLess ? stat < best : stat > best;
      if (retVal)
         best = Mathf.RoundToInt(stat);
      return retVal;
   }

   #region - UI Event Handlers -

   /// <summary> This method is called when you've interacted with any element and wish to view stats. </summary>
   public void UE_ShowStats()
   {
      // Both handlers only raise inspector-wired events, so what they show or hide is set up in
      // the scene.
      _events.onShowStats.Invoke();
   }

   /// <summary> This method is called when you're viewing stats and wish to close that view. </summary>
   public void UE_HideStats()
   {
      _events.onHideStats.Invoke();
   }

   #endregion

   /// <summary>
   /// Scene references. The three stat slots each have a title, a match value, an average and a
   /// personal-best marker that SetStats fills by game mode.
   /// </summary>
   [System.Serializable] private class Components
   {
      [SerializeField] internal UnityEngine.UI.Image gameModeImage = default;
      [SerializeField] internal TextMeshProUGUI levelName = default;
      [SerializeField] internal TextMeshProUGUI levelAuthor = default;
      [SerializeField] internal MatchEndStatsPage matchEndStatsPage = default;
      [SerializeField] internal Graphic matchResultGraphic = default;
      [SerializeField] internal TextMeshProUGUI matchResultLabel = default;
	  [Space(10)]
      [SerializeField] internal TextMeshProUGUI stat0TitleLabel = default;
      [SerializeField] internal TextMeshProUGUI stat0Match = default;
      [SerializeField] internal TextMeshProUGUI stat0Average = default;
      [SerializeField] internal GameObject stat0PersonalBest = default;
	  [Space(10)]
      [SerializeField] internal TextMeshProUGUI stat1TitleLabel = default;
      [SerializeField] internal TextMeshProUGUI stat1Match = default;
      [SerializeField] internal TextMeshProUGUI stat1Average = default;
      [SerializeField] internal GameObject stat1PersonalBest = default;
	  [Space(10)]
      [SerializeField] internal TextMeshProUGUI stat2TitleLabel = default;
      [SerializeField] internal TextMeshProUGUI stat2Match = default;
      [SerializeField] internal TextMeshProUGUI stat2Average = default;
      [SerializeField] internal GameObject stat2PersonalBest = default;
   }

   /// <summary>
   /// Icons and result colors set in the inspector; DisplayMatchResult reads the lose, draw and
   /// zero-sum colors.
   /// </summary>
   [System.Serializable] private class Data
   {
      // Icons
      [SerializeField] internal Sprite deathMatchIcon = default;
      [SerializeField] internal Sprite infectionIcon = default;
      [SerializeField] internal Sprite rampageIcon = default;
      [SerializeField] internal Sprite raceIcon = default;

      // Colors
      [SerializeField] internal Color matchVictoryColor = default;
      [SerializeField] internal Color matchLoseColor = default;
      [SerializeField] internal Color matchDrawColor = default;
      [SerializeField] internal Color matchZeroSumColor = default;
   }

   [System.Serializable] private class Events
   {
      [SerializeField] internal UnityEvent onShowStats = default;
      [SerializeField] internal UnityEvent onHideStats = default;
   }
}
