/*
 * Runs a three-lap networked quick-match race on a RaceComposable. Enabling the component starts
 * the race game without ghost recording, and disabling it ends the game. RaceStart shows the HUD
 * countdown and only then starts the clock and marks the match active. Each collected goal is
 * broadcast by RPC, every client updates its standings, and when the local player finishes with a
 * qualifying rank the match is reported finished. At the race end the local player's speed, times
 * and rank are added to match stats.
 */
using Photon.Pun;
using UnityEngine;
using DarkTonic.MasterAudio;
using UI.Systems.Social.Profile;
using u;
using EvviNex;


namespace MiniGame
{      
    class QuickMatchRace : MiniGameS<QuickMatchRace>, IRaceMiniGame
    {
        RaceComposable _race;
        float _bestRaceTime = float.MaxValue;

        internal override bool EvaluateEligability()
        {
            return ScoreManager.isRace;
        }

        internal override void Awake()
        {
            base.Awake();
            _race = new RaceComposable(this);
            _race.TotalLapCount = 3;
        }

        void OnEnable()
        {
            RaceGoalManager.instance.Race = _race;
            // Registers the local player and loads ghosts as soon as the component is enabled,
            // before any countdown.
            _race.GameStart(recordGhost: false);
        }

        void OnDisable()
        {
            RaceGoalManager.instance.Race = null;
            _race.GameEnd();
        }

        void Update()
        {
            _race.Update();
        }

        public void RaceStart()
        {
            HUDBehaviour<HUDRace>.instance.ShowCountDown(() =>
            {
                _race.RaceStart();
                // Set only after the countdown, together with the clock start.
                ScoreManager.IsActiveMatch = true;
            });
        }

        public string RaceModeSuffix => "qm";

        public void OnGoalCollected()
        {
            photonView.RPC(nameof(RPC_QuickMatchCheckpointRaceTime), RpcTarget.All, true, LoginManager.ugid, _race.CheckpointCount, _race.ElapsedTime);
        }

        public void OnLapCompleted(int lapCount)
        {
        }

        public void OnRaceEnded(RacingGhostArchive playerGhostRecording)
        {
            string levelName = SaveLoadManager.instance.GetLevelName();

            // Track all-time race metrics
            PlayerMatchStats playerMatchStats = PlayerCharacter.localInstance.stats;
            // Each key has {0} filled with the level name; TopSpeed is the peak rigidbody speed,
            // converted to MPH here.
            playerMatchStats.Add("QUickMatchRace.{0}.TopSpeed", levelName, MathEx.ConvertMagnitudeToMPH(_race.TopSpeed));
            playerMatchStats.Add("QUickMatchRace.{0}.FastestTime", levelName, _race.EndTime);
            playerMatchStats.Add("QUickMatchRace.{0}.FastestLapTime", levelName, _race.FastestLapTime);
            playerMatchStats.Add("QUickMatchRace.{0}.BestRank", levelName, _race.Rank);
        }

        internal override void PlayerJoined(Photon.Realtime.Player photonPlayer, float timeSinceMatchStart)
        {
            base.PlayerJoined(photonPlayer, timeSinceMatchStart);

            // Registering a peer also starts an avatar fetch for the place list.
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
        void RPC_QuickMatchCheckpointRaceTime(int uGID, int checkpointCount, float time)
        {
            // Standings are updated on every client before the finish check below.
            _race.OnReceiveCheckpointRaceTime(uGID, checkpointCount, time);

            if (uGID == LoginManager.ugid && checkpointCount == _race.TotalLapCount * RaceGoalManager.instance.TotalGoalCount)
            {
                // TryGetRank fails when the player is unregistered or not yet ranked, and then
                // nothing is reported.
                if (_race.TryGetRank(uGID, out int rank))
                {
                    // Reported when the local finisher is outside the top three or is last. With 2
                    // players, rank 2 equals PlayerCount; with 5, rank 4 is over 3; rank 1 of 4
                    // reports nothing.
                    if (rank > 3 || rank == _race.PlayerCount)
                    { 
                        PlayerCharacter.localInstance.CmdFinished(FinishedSelection.everyoneWon);
                    }
                }
            }
        }

        [PunRPC]
        void RPC_QUickMatchSyncScores(int[] uGIDs, float[] times, int[] checkpoints, bool[] finishes)
        {
            // Overwrites each listed racer's time, checkpoints and finish flag, then re-ranks
            // them.
            _race.OnSyncScores(uGIDs, times, checkpoints, finishes);
        }
    }
}
