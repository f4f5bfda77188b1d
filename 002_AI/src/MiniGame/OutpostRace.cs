/*
 * Runs a single-lap, local-only time trial on a RaceComposable with no RPCs, so each collected
 * goal is applied straight to the local standings. StartOutpostRace registers goals and starts the
 * race game without ghost recording. It also fetches the player's leaderboard entry to learn their
 * best time, and starts the clock after the HUD countdown. When the last goal is taken,
 * OnRaceEnded submits a beaten time. A coroutine then waits half a second before EndOutpostRace
 * tears the race down, returns the player near the flag and shows the post-match window.
 * SessionIsActive marks the span between start and end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using u;
using DarkTonic.MasterAudio;
using UI.Systems.Social.Profile;
using EvviNex;


namespace MiniGame
{
    class OutpostRace : MiniGameS<OutpostRace>, IRaceMiniGame
    {
        /// <summary>
        /// Stays float.MaxValue, so any finish is submitted, until the leaderboard response holds
        /// this player's entry.
        /// </summary>
        float _bestRaceTime = float.MaxValue;
        
        RaceComposable _race;

        internal static bool SessionIsActive;

        internal override bool EvaluateEligability()
        {
            return GameStateManager.IsMovementOutpost;
        }

        internal override void Awake()
        {
            base.Awake();
            _race = new RaceComposable(this);
            // One lap, so lap completion and race finish happen on the same goal.
            _race.TotalLapCount = 1;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        void OnEnable()
        {
            LeaderboardManager.instance.scoreFormater = LeaderboardManager.scoreFormatterHHMMSS;
            LeaderboardManager.instance.GetActiveOutpostLegends();
            LeaderboardManager.instance.GetProfileData();
        }

        void OnDisable()
        {
            SessionIsActive = false;
        }

        void Update()
        {
            _race.Update();
        }

        public void StartOutpostRace()
        {
            SessionIsActive = true;

            RaceGoalManager.instance.Race = _race;

            RegisterRaceGoals();

            _race.GameStart(recordGhost: false);
      
            // Fetched asynchronously. If the response lacks this player or the request fails, the
            // error handler does nothing and the best time stays float.MaxValue.
            LeaderboardManager.GetPlayerLeaderboard(RaceModeSuffix, onGetLeaderboardResponse, onGetLeaderboardError);

            UIManager.RefreshForContextChange();

            HUDBehaviour<HUDRace>.instance.ShowCountDown(() =>
            {
                _race.RaceStart();
            });

            UGen.GALogScreen("TimeTrial", UGen.ScreenOperation.transition);
            UGen.GALogEvent("EntryInTimeTrial");
        }

        public void RestartRace()
        {          
            // Ignored outside a session. RaceRestart in turn does nothing unless the clock is
            // running, and otherwise resets time and checkpoints to zero.
            if (!SessionIsActive)
                return;
            
            _race.RaceRestart();
        }

        public void EndOutpostRace(bool hasFinished)
        {
            SessionIsActive = false;

            // Teardown order: end the race game and destroy ghosts, drop goals and the race
            // reference, clear the healthbar label, then remove deployed gizmos and move the
            // player near flag 0.
            _race.GameEnd();
            RaceGoalManager.instance.UnregisterGoals();
            RaceGoalManager.instance.Race = null;
            PlayerCharacter.localInstance.healthbar?.SetRaceLabels(false, "");
            UIManager.RefreshForContextChange();

            SaveLoadManager.KillDeployedGizmos();
            GameStateManager.PlacePlayerNearFlag(0);

            LeaderboardManager.instance.GetActiveOutpostLegends();

            // Only a finished run shows the post-match window with the final time; a quit logs a
            // different event below.
            if (hasFinished)
            {
                SingleWindow<OutpostMiniGamePostMatch>.instance.Show(LeaderboardManager.activeLevelSafeName ?? "", LeaderboardManager.activeMetricKey, "TRACK TIME", _race.EndTime, 0, PostMatchType.Race, () => { });
            }

            if (hasFinished)
            {
                UGen.GALogEvent("TimeTriaPlayed");
            }
            else
            {
                UGen.GALogEvent("TimeTriaQuit");
            }
        }

        void onGetLeaderboardResponse(LeaderboardLegendRepsonse response)
        {
            // Takes the value of the first entry whose uGID matches the local player and stops.
            foreach (LeaderboardLegendRepsonse.Legend legend in response.leaderboards)
            {
                if (legend.ugid == LoginManager.ugid)
                {
                    _bestRaceTime = legend.value;
                    return;
                }
            }
        }

        void onGetLeaderboardError(ErrorMap errorMap)
        {
        }

        void RegisterRaceGoals()
        {
            List<VoxelData> raceGoalVoxels = DestructionGameStateManager.FindVoxelsOfType(VoxelType.raceGoal);
            raceGoalVoxels.Sort((a, b) => a.id.CompareTo(b.id));

            for (int i = 0; i < raceGoalVoxels.Count; ++i)
            {
                RaceGoal raceGoal = raceGoalVoxels[i].GetComponent<RaceGoal>();

                if (raceGoal != null)
                {
                    RaceGoalManager.instance.Register(raceGoal);
                }
            }
        }

        public string RaceModeSuffix => "or";

        public void OnGoalCollected()
        {
            _race.OnReceiveCheckpointRaceTime(LoginManager.user.ugid, _race.CheckpointCount, _race.ElapsedTime);
        }

        // Temporary collection system for metrics.
        public void OnLapCompleted(int lapCount)
        {
            // With one lap, lapCount is 1 on the finishing goal.
            if(lapCount == 1)
            {
                ProgressionDataManager.SyncMetricWithServer(ProgressionMetric.TimeTrialLap, null);
            }
        }

        public void OnRaceEnded(RacingGhostArchive playerGhost)
        {
            // EndTime was set in RaceEnd just before this call.
            if (_race.EndTime < _bestRaceTime)
            {
                LeaderboardManager.SendRaceMetricsToServer(RaceModeSuffix, _race.EndTime);
            }

            // The coroutine's first check runs at once, inside StartCoroutine.
            StartCoroutine(WaitForRaceEndCoroutine());
        }

        IEnumerator WaitForRaceEndCoroutine()
        {
            // RaceEnd is called from OnLocalGoalCollected after CheckpointCount was incremented,
            // so with one lap and four goals this is 4 == 1 × 4.
            bool raceForLocalPlayerHasEnded = _race.CheckpointCount == _race.TotalLapCount * RaceGoalManager.instance.TotalGoalCount;
            if (raceForLocalPlayerHasEnded)
            {
                // WaitForSeconds counts scaled time; the pause comes before the teardown.
                yield return new WaitForSeconds(.5f);

                EndOutpostRace(true);
            }
        }
    }
}
