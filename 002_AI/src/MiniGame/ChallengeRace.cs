/*
 * Runs a three-lap networked race challenge on a RaceComposable, which keeps the clock, laps and
 * standings while this class supplies the mode-specific hooks. GameStart registers the level's
 * goal voxels, starts the race game with ghost recording, and starts the clock only after the HUD
 * countdown. Each collected goal is broadcast by RPC to every client. Each client then updates its
 * standings and, on the local player's final checkpoint, shows the post-match window. OnRaceEnded
 * logs analytics, submits a beaten time, counts plays and wins, and saves the player's ghost. The
 * static SessionIsActive is true from GameStart until the race ends or the component is disabled.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using DarkTonic.MasterAudio;
using UI.Systems.Social.Profile;
using u;
using EvviNex;


namespace MiniGame
{
    class ChallengeRace : MiniGameS<ChallengeRace>, IRaceMiniGame
    {
        /// <summary>
        /// Static and shared by all instances; set in GameStart, cleared in OnRaceEnded and
        /// OnDisable.
        /// </summary>
        internal static bool SessionIsActive;

        RaceComposable _race;
        /// <summary>
        /// Starts at float.MaxValue, so any finish time counts as better until SetBestRaceTime
        /// supplies a real one.
        /// </summary>
        float _bestRaceTime = float.MaxValue;
        /// <summary>
        /// When true, the finish is not sent to the leaderboard, and the ghost is saved under
        /// RaceComposable.DefaultFakeGhostUGID whatever the time.
        /// </summary>
        public bool RecordDefaultGhost { private get; set; }

        internal override bool EvaluateEligability()
        {
            return ScoreManager.isRaceChallenge;
        }

        internal override void Awake()
        {
            base.Awake();

            _race = new RaceComposable(this);
            // Three laps: the local player finishes after 3 × TotalGoalCount checkpoints, e.g. 12
            // with four goals.
            _race.TotalLapCount = 3;
        }

        void OnEnable()
        {
            RaceGoalManager.instance.Race = _race;
            LeaderboardManager.instance.scoreFormater = LeaderboardManager.scoreFormatterHHMMSS;
        }

        void OnDisable()
        {
            RaceGoalManager.instance.Race = null;
            // Ends the race game even mid-race, which destroys loaded ghosts and clears the ghost
            // id list, so SetGhosts must be called again before the next GameStart.
            _race.GameEnd();
            SessionIsActive = false;
        }

        void Update()
        {
            _race.Update();
        }

        public void SetGhosts(List<int> value)
        {
            // Before GameStart the ids are only stored and loaded there; during a game the current
            // ghosts are destroyed and reloaded at once.
            _race.SetGhostUgids(value);
        }

        public void SetBestRaceTime(float bestRaceTime)
        {
            // A value of 0 or below is ignored and the previous best is kept.
            if (bestRaceTime > 0)
            {
                _bestRaceTime = bestRaceTime;
            }
        }

        public void GameStart()
        {
            SessionIsActive = true;

            // Set here as well as in OnEnable so the goal manager reports to this race.
            RaceGoalManager.instance.Race = _race;

            // Goals are registered before _race.GameStart, which resets the goal manager for the
            // first lap.
            RegisterRaceGoals();

            _race.GameStart(recordGhost: true);

            UIManager.RefreshForContextChange();

            // The clock starts only when the countdown callback fires, so countdown time isn't
            // counted in ElapsedTime.
            HUDBehaviour<HUDRace>.instance.ShowCountDown(() =>
            {
                _race.RaceStart();
            });

            UGen.GALogScreen("RaceChallenge", UGen.ScreenOperation.transition);
        }

        void RegisterRaceGoals()
        {
            List<VoxelData> raceGoalVoxels = DestructionGameStateManager.FindVoxelsOfType(VoxelType.raceGoal);
            // Sorted by voxel id so goals register in the same order on every run; voxels without
            // a RaceGoal component are skipped.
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

        public string RaceModeSuffix => "cr";

        public void OnRaceEnded(RacingGhostArchive playerGhostRecording)
        {
            SessionIsActive = false;

            UGen.GALogEvent("RaceChallengePlayed");

            string levelName = SaveLoadManager.instance.GetLevelName();

            // Case-insensitive substring tests where the first match wins: a level named "Crazy
            // Track" logs only the track event, and other names log none of the three.
            if (levelName.ToLower().Contains("track"))
            {
                UGen.GALogEvent("RaceChallengeQTrackPlayed");
            }
            else if (levelName.ToLower().Contains("crazy"))
            {
                UGen.GALogEvent("RaceChallengeCrazy8sPlayed");
            }
            else if (levelName.ToLower().Contains("familiar"))
            {
                UGen.GALogEvent("RaceChallengeFamiliarPlayed");
            }


            // Do we save a record?
            if (_race.EndTime < _bestRaceTime && !RecordDefaultGhost)
            {
                LeaderboardManager.SendRaceMetricsToServer(RaceModeSuffix, _race.EndTime);
            }

            // Track how many times you've played this mode.
            ProgressionDataManager.SyncAggregateMetricWithServer(ProgressionMetric.RaceChallengeMatchesPlayed, 1);

            // Rank is the local player's place read in RaceEnd; 1 counts as a win.
            if (_race.Rank == 1)
            {
                ProgressionDataManager.SyncAggregateMetricWithServer(ProgressionMetric.RaceChallengeMatchesWon, 1);
            }

            // Save your ghost
            if (playerGhostRecording != null)
            {
                // playerGhostRecording is null unless this race recorded a ghost. The ghost is
                // saved when the elapsed time beats the best or a default ghost is being recorded,
                // under a file name built from the uGID, level name and "cr".
                if (_race.ElapsedTime < _bestRaceTime || RecordDefaultGhost)
                {
                    int ugid = RecordDefaultGhost ? RaceComposable.DefaultFakeGhostUGID : LoginManager.ugid;
                    SaveLoadManager.instance.SaveRacingGhostArchive(ugid, RacingGhostArchive.GetFilename(ugid, SaveLoadManager.instance.GetLevelName(), RaceModeSuffix), playerGhostRecording);
                }
            }
        }

        public void OnGoalCollected()
        {
            // Sent to all clients including this one, so every client's standings take the new
            // checkpoint count and time.
            photonView.RPC(nameof(RPC_CheckpointRaceTime), RpcTarget.All, true, LoginManager.user.ugid, _race.CheckpointCount, _race.ElapsedTime);
        }

        public void OnLapCompleted(int lapCount)
        {
        }

        internal override void PlayerJoined(Photon.Realtime.Player photonPlayer, float timeSinceMatchStart)
        {
            base.PlayerJoined(photonPlayer, timeSinceMatchStart);

            // Adds the joining peer to the standings under the uGID read from its Photon
            // properties.
            RegisterPeer(photonPlayer);
        }

        internal override void PlayerLeft(Photon.Realtime.Player newPlayer)
        {
            base.PlayerLeft(newPlayer);

            UnregisterPeer(newPlayer);
        }

        void RegisterPeer(Photon.Realtime.Player photonPlayer)
        {
            int uGID = PhotonProps.GetUGID(photonPlayer);
            _race.RegisterPlayer(uGID);
        }

        void UnregisterPeer(Photon.Realtime.Player photonPlayer)
        {
            int uGID = PhotonProps.GetUGID(photonPlayer);
            _race.UnRegisterPlayer(uGID);
        }

        [PunRPC]
        void RPC_CheckpointRaceTime(int uGID, int checkpointCount, float time)
        {
            // Runs on every client for every racer's checkpoint: updates and re-sorts the
            // standings, then checks whether this is the local player's last checkpoint.
            _race.OnReceiveCheckpointRaceTime(uGID, checkpointCount, time);

            // Compares for equality with laps × goals, e.g. 3 × 4 = 12. EndTime is already set
            // because RaceEnd runs before the goal is broadcast.
            bool raceForLocalPlayerHasEnded = uGID == LoginManager.ugid && checkpointCount == _race.TotalLapCount * RaceGoalManager.instance.TotalGoalCount;
            if (raceForLocalPlayerHasEnded)
            {
                // Show PostMatch leaderboard.
                SingleWindow<OutpostMiniGamePostMatch>.instance.Show(LeaderboardManager.activeLevelSafeName ?? "", "totalracetime", "TRACK TIME", _race.EndTime, 0, PostMatchType.Race, () =>
                {
                    // Closing the post-match window leaves the game for the pre-lobby.
                    SingleMonoBehaviour<GameStateManager>.instance.ExitToPreLobby();
                });
            }
        }

        [PunRPC]
        void RPC_SyncScores(int[] uGIDs, float[] times, int[] checkpoints, bool[] finishes)
        {
            // Overwrites the standings of each listed racer with the synced values and re-ranks
            // them.
            _race.OnSyncScores(uGIDs, times, checkpoints, finishes);
        }
    }
}
