/*
 * Keeps the state of one race: the local player's clock, laps and checkpoints, ranked standings
 * for every registered racer, and recording and playback of racing ghosts. A mini-game owns an
 * instance and calls GameStart, then RaceStart after its countdown, Update each frame, and GameEnd
 * when done. It gets OnGoalCollected, OnLapCompleted and OnRaceEnded back through IRaceMiniGame.
 * OnLocalGoalCollected advances checkpoints and laps and ends the race. Reports for any racer
 * arrive through OnReceiveCheckpointRaceTime or OnSyncScores, which re-rank the standings and feed
 * the place list. The static activeInstance points at the last started game until GameEnd clears
 * it.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using UI.Systems.Social.Profile;
using u;
using EvviNex;

namespace MiniGame
{
    internal class RaceComposable
    {
        /// <summary>
        /// One racer's standing: the time of their latest checkpoint or finish, checkpoints taken,
        /// whether all laps are done, and a 1-based place that stays 0 until the first sort.
        /// </summary>
        class RacePosition
        {
            public float Time;
            public int CheckpointCount;
            public bool HasFinished;

            public int Rank;
        }

        public const int DefaultFakeGhostUGID = 0;

        internal static RaceComposable activeInstance;
        
        Dictionary<int, RacePosition> _uGIDRacePositionMap = new Dictionary<int, RacePosition>();
        /// <summary>
        /// A null sprite marks an avatar being fetched, so each racer's avatar is fetched once
        /// while registered.
        /// </summary>
        Dictionary<int, Sprite> _uGIDSpriteMap = new Dictionary<int, Sprite>();

        float _lapStartTime;

        RacingGhostArchive _ghostRecording;
        List<int> _ghostUgids = new List<int>();
        List<RacingGhost> _ghosts = new List<RacingGhost>();
        /// <summary>
        /// Seconds between ghost samples during the race.
        /// </summary>
        float _ghostSampleInterval = .5f;
        float _nextGhostSampleTime;

        int _totalLapCount;

        IRaceMiniGame _miniGame;

        bool _isRecordingGhost;           
        bool _isGameInProgress;
        bool _isRaceInProgress;

        bool _completedRace;

        internal static bool HasActiveGame => activeInstance != null && activeInstance.IsGameInProgress;
        internal static bool HasActiveRace => activeInstance != null && activeInstance.IsRaceInProgress;

        /// <summary>
        /// Finished racers come first, ordered by finish time. Unfinished racers follow, more
        /// checkpoints first, with ties broken by the earlier checkpoint time. E.g. A finished at
        /// 90 s, B at 95 s, C with 10 checkpoints at 80 s and D with 10 at 82 s rank 1 to 4. Ranks
        /// are written into the RacePosition objects the map holds, so the map sees them.
        /// </summary>
        void SortRacePositions()
        {
            List<RacePosition> racePositions = new List<RacePosition>(_uGIDRacePositionMap.Values);
            racePositions.Sort((RacePosition a, RacePosition b) =>
            {
                if (a.HasFinished)
                {
                    if (b.HasFinished)
                    {
                        return a.Time.CompareTo(b.Time);
                    }
                    else
                    {
                        return -1;
                    }
                }
                else if (b.HasFinished)
                {
                    return 1;
                }

                if (a.CheckpointCount != b.CheckpointCount)
                {
                    return b.CheckpointCount.CompareTo(a.CheckpointCount);
                }
                return a.Time.CompareTo(b.Time);
            });

            for (int i = 0; i < racePositions.Count; ++i)
            {
                racePositions[i].Rank = i + 1;
            }
        }

        public float StartTime { get; private set; }
        public float ElapsedTime { get; private set; }
        /// <summary>
        /// Set in RaceEnd and kept until the next race ends.
        /// </summary>
        public float EndTime { get; private set; }
        public float FastestLapTime { get; private set; }
        public float TopSpeed { get; private set; }
        public float Rank { get; private set; }
        public int CheckpointCount { get; private set; }
        public string LevelNameHash { get; private set; }
        
        public int TotalLapCount
        {
            get
            {
                return _totalLapCount;
            }
            set
            {
                _totalLapCount = value;
            }
        }

        public int CompletedLapCount { get; private set; }
        /// <summary>
        /// With three laps this is true once two laps are complete.
        /// </summary>
        public bool IsFinalLap => CompletedLapCount == TotalLapCount - 1;
        public int PlayerCount => _uGIDRacePositionMap.Count;

        public RaceComposable(IRaceMiniGame miniGame)
        {
            _miniGame = miniGame;
        }

        public void Update()
        {
            if (_isRaceInProgress)
            {
                // Uses realtimeSinceStartup, so the time does not depend on Time.timeScale.
                ElapsedTime = Time.realtimeSinceStartup - StartTime;

                if (PlayerCharacter.localInstance)
                {
                    // Peak speed of the local rigidbody in world units per second; callers convert
                    // it as needed.
                    TopSpeed = Mathf.Max(TopSpeed, PlayerCharacter.localInstance.rb.velocity.magnitude);
                }

                if (_isRecordingGhost)
                {
                    UpdateGhost();
                }
            }
        }

        public bool IsGameInProgress => _isGameInProgress;
        public bool IsRaceInProgress => _isRaceInProgress;

        public void GameStart(bool recordGhost)
        {
            // Replaces any previous active instance; HasActiveGame and HasActiveRace read from it.
            activeInstance = this;

            _isGameInProgress = true;
            // Standings and avatars start empty for each game. Only the local player is added
            // here; others come in through RegisterPlayer or incoming checkpoint reports.
            _uGIDRacePositionMap.Clear();
            _uGIDSpriteMap.Clear();
            _isRecordingGhost = recordGhost;

            SingleMonoBehaviour<RacePlaceList>.instance?.ClearAll();

            RaceDirectionalArrow.instance.gameObject.SetActive(true);

            CompletedLapCount = 0;
            RaceGoalManager.instance.ResetForNextLap();

            RegisterPlayer(LoginManager.user.ugid);

            // Loads ghosts for the ids set so far; a later SetGhostUgids during the game reloads
            // them.
            LoadGhosts();

            UIManager.RefreshForContextChange();
        }

        public void RaceStart()
        {
            // Resets the local run's speed, fastest lap and checkpoints, and starts a fresh ghost
            // recording when recording is on.
            TopSpeed = 0;
            FastestLapTime = 0;
            CheckpointCount = 0;
            _isRaceInProgress = true;
            _completedRace = false;

            if (_isRecordingGhost)
            {
                _ghostRecording = new RacingGhostArchive();
            }

            // A sample time of 0 makes the first Update with positive elapsed time record a sample
            // at once.
            _nextGhostSampleTime = 0;
            StartTime = Time.realtimeSinceStartup;
            _lapStartTime = 0;

            for (int i = 0; i < _ghosts.Count; ++i)
            {
                // Every ghost gets the same start time as the local clock.
                _ghosts[i].StartRace(StartTime);
            }

            UIManager.RefreshForContextChange();
        }

        public void RaceRestart()
        {
            if (!IsRaceInProgress)
                return;

            RaceStart();
        }

        public void GameEnd()
        {
            activeInstance = null;

            SettingsManager.hasPlayedRace = true;

            RaceDirectionalArrow.instance?.gameObject.SetActive(false);

            _isGameInProgress = false;
            _isRaceInProgress = false;
            // RaceStart creates a new recording only when recording is on, so otherwise
            // OnRaceEnded receives null.
            _ghostRecording = null;
           
            for (int i = 0; i < _ghosts.Count; ++i)
            {
                UnityEngine.Object.Destroy(_ghosts[i].gameObject);
            }

            _ghosts.Clear();
            // Clearing the ids means the next game has no ghosts until SetGhostUgids is called
            // again.
            _ghostUgids.Clear();

            UIManager.RefreshForContextChange();
        }

        void RaceEnd()
        {
            RaceDirectionalArrow.instance?.gameObject.SetActive(false);

            _isRaceInProgress = false;
            _completedRace = true;
            // Freezes the final time; Update stops advancing ElapsedTime once the race flag is
            // off.
            EndTime = ElapsedTime;

            // Reads the local player's place as of the last sort; the dictionary indexer throws if
            // the local uGID isn't registered.
            Rank = _uGIDRacePositionMap[LoginManager.ugid].Rank;

            if (_isRecordingGhost)
            {
                // A last sample pins the ghost's pose at the finish time.
                RecordGhostSample();

                Gizmo playerGizmo = PlayerCharacter.localInstance.GetGizmo();
                if (playerGizmo != null)
                {
                    _ghostRecording.SerializedGizmoBytes = playerGizmo.cachedGizmoBytes;
                }

                _ghostRecording.Date = DateTime.UtcNow;
                _ghostRecording.RaceTime = EndTime;
            }

            // The recording passed on is null when ghosts are not recorded.
            _miniGame.OnRaceEnded(_ghostRecording);

            UIManager.RefreshForContextChange();
        }

        public void SetGhostUgids(IEnumerable<int> uGIDs)
        {
            _ghostUgids.Clear();
            _ghostUgids.AddRange(uGIDs);

            // Outside a game the ids are only stored, and GameStart loads them.
            if (_isGameInProgress)
            {
                for (int i = 0; i < _ghosts.Count; ++i)
                {
                    UnityEngine.Object.Destroy(_ghosts[i].gameObject);
                }

                _ghosts.Clear();

                LoadGhosts();
            }
        }

        void LoadGhosts()
        {
            foreach (int uGID in _ghostUgids)
            {
                // Each ghost's file name is built from its uGID, the level name and the
                // mini-game's mode suffix, the same way ChallengeRace builds it when saving.
                _ghosts.Add(RacingGhost.Create(uGID, RacingGhostArchive.GetFilename(uGID, SaveLoadManager.instance.GetLevelName(), _miniGame.RaceModeSuffix),
                    onGhostPlaybackComplete));
            }
        }

        void onGhostPlaybackComplete(RacingGhost ghost)
        {
            // A finished ghost is hidden, not destroyed; GameEnd or SetGhostUgids destroy it
            // later.
            ghost.gameObject.SetActive(false);
            MasterAudio.PlaySound3DAtVector3AndForget("GizmoDestroyed", ghost.transform.position);

            MatExplosion.CreateGizmoExplosion(ghost.transform.position); 
        }

        void UpdateGhost()
        {
            // Samples fall near 0, 0.5 and 1.0 s. The next time is set from the actual sample
            // time, so a late frame shifts every later sample.
            if (ElapsedTime > _nextGhostSampleTime)
            {
                RecordGhostSample();
                _nextGhostSampleTime = ElapsedTime + _ghostSampleInterval;
            }
        }

        void RecordGhostSample()
        {
            PlayerCharacter playerCharacter = PlayerCharacter.localInstance;

            if (playerCharacter)
            {
                Gizmo playerGizmo = playerCharacter.GetGizmo();

                if (playerGizmo != null)
                {
                    RacingGhostSample ghostSample = new RacingGhostSample
                    {
                        TimeStamp = ElapsedTime,
                        Position = playerGizmo.transform.position,
                        Rotation = playerGizmo.transform.rotation
                    };

                    // Only reached while recording, after RaceStart has created _ghostRecording.
                    _ghostRecording.Samples.Add(ghostSample);
                }
            }
        }

        internal void OnLocalGoalCollected()
        {
            ++CheckpointCount;

            // A lap completes each time the count reaches the next multiple of the goal count.
            // With 4 goals that is at 4, 8 and 12 checkpoints, and with 3 laps the third lap ends
            // the race.
            if (CheckpointCount >= (1 + CompletedLapCount) * RaceGoalManager.instance.TotalGoalCount)
            {
                ++CompletedLapCount;

                float thisLapTime = ElapsedTime - _lapStartTime;
                // 0 means no lap yet, so the first lap sets it; laps of 40 s then 38 s leave 38 s.
                FastestLapTime = FastestLapTime == 0 ? thisLapTime : Mathf.Min(thisLapTime, FastestLapTime);
                _lapStartTime = ElapsedTime;

                _miniGame.OnLapCompleted(CompletedLapCount);

                if (CompletedLapCount >= TotalLapCount)
                {
                    // Runs before the mini-game hears of this goal, so EndTime and Rank are
                    // already set when OnGoalCollected reports the final checkpoint.
                    RaceEnd();
                }
            }

            UIManager.Refresh();

            _miniGame.OnGoalCollected();

            RefreshUI();
        }

        public void RegisterPlayer(int uGID)
        {
            // Dictionary.Add throws if the uGID is already registered.
            _uGIDRacePositionMap.Add(uGID, new RacePosition());

            if (!_uGIDSpriteMap.ContainsKey(uGID))
            {
                // The placeholder lets the place list show the racer before the avatar arrives and
                // stops a repeat fetch.
                _uGIDSpriteMap[uGID] = null;

                ProfileData.Get(uGID, (ProfileData profileData) =>
                {
                    profileData.GetAvatarImage((Sprite sprite) =>
                    {
                        _uGIDSpriteMap[uGID] = sprite;
                        // Each avatar arrival redraws the place list.
                        RefreshUI();
                    });
                });
            }
        }

        public void UnRegisterPlayer(int uGID)
        {
            // Removing the sprite lets a later registration fetch it again; the remaining racers
            // are then re-ranked.
            _uGIDSpriteMap.Remove(uGID);
            _uGIDRacePositionMap.Remove(uGID);

            SortRacePositions();
        }

        void RefreshUI()
        {
            SingleMonoBehaviour<RacePlaceList>.instance?.Populate(_uGIDSpriteMap);

            List<int> uGIDs = new List<int>(_uGIDRacePositionMap.Keys);
            // The place list is ordered by ascending Rank, so a racer still at Rank 0 (not yet
            // sorted) comes first.
            uGIDs.Sort((int a, int b) =>
            {
                return _uGIDRacePositionMap[a].Rank.CompareTo(_uGIDRacePositionMap[b].Rank);
            });

            SingleMonoBehaviour<RacePlaceList>.instance?.Sort(uGIDs);

            ShowHeadPlaces();
        }

        void ShowHeadPlaces()
        {
            // Overhead place labels are shown only while the quick-match race is active.
            if (!MiniGameS<QuickMatchRace>.isActive)
                return;

            foreach(KeyValuePair<int, RacePosition> kvp in _uGIDRacePositionMap)
            {
                int uGID = kvp.Key;
                RacePosition racePosition = kvp.Value;

                PlayerCharacter playerCharacter = PlayerCharacter.GetByUgid(uGID);

                if(playerCharacter != null)
                {
                    // A label is shown once the racer has at least one checkpoint and the game
                    // isn't the movement outpost; it carries the place as an ordinal and the
                    // finish flag.
                    playerCharacter.healthbar?.SetRaceLabels(racePosition.CheckpointCount > 0 && !GameStateManager.IsMovementOutpost, racePosition.Rank.Ordinal(), racePosition.HasFinished);
                }
            }
        }

        internal int GetRank(int uGID)
        {
            // Throws for an unregistered uGID, unlike TryGetRank.
            return _uGIDRacePositionMap[uGID].Rank;
        }

        public bool TryGetRank(int uGID, out int rank)
        {
            rank = 0;

            if (_uGIDRacePositionMap.TryGetValue(uGID, out RacePosition racePosition))
            {
                rank = racePosition.Rank;
            }

            // Rank 0 counts as failure, so a registered racer not yet ranked returns false.
            return rank != 0;
        }

        public bool TryGetFinished(int uGID, out bool hasFinished)
        {
            hasFinished = false;

            if (_uGIDRacePositionMap.TryGetValue(uGID, out RacePosition racePosition))
            {
                hasFinished = racePosition.HasFinished;
                // True means the racer is registered, not that they finished.
                return true;
            }

            return false;
        }

        RacePosition GetOrCreateRacePosition(int uGID)
        {
            if(!_uGIDRacePositionMap.TryGetValue(uGID, out RacePosition racePosition))
            {
                // A racer not yet known, e.g. one reported before their join event, is registered
                // here, which also starts their avatar fetch.
                RegisterPlayer(uGID);
                racePosition = _uGIDRacePositionMap[uGID];
            }

            return racePosition;
        }

        internal int GetCheckpointCount(int uGID)
        {
            return _uGIDRacePositionMap[uGID].CheckpointCount;
        }

        public void OnSyncScores(int[] uGIDs, float[] times, int[] checkpoints, bool[] finishes)
        {
            // The arrays are parallel and indexed by uGIDs; each of the others must be at least as
            // long.
            for (int i = 0; i < uGIDs.Length; ++i)
            {
                RacePosition racePosition = GetOrCreateRacePosition(uGIDs[i]);

                racePosition.Time = times[i];
                racePosition.CheckpointCount = checkpoints[i];
                racePosition.HasFinished = finishes[i];
            }

            // Only re-ranks; the place list changes at the next RefreshUI.
            SortRacePositions();
        }

        public void OnReceiveCheckpointRaceTime(int uGID, int checkpointCount, float time)
        {
            RacePosition racePosition = GetOrCreateRacePosition(uGID);

            racePosition.Time = time;
            racePosition.CheckpointCount = checkpointCount;
            // Finished means exactly laps × goals checkpoints, e.g. 3 × 4 = 12.
            racePosition.HasFinished = checkpointCount == TotalLapCount * RaceGoalManager.instance.TotalGoalCount;

            SortRacePositions();

            RefreshUI();
        }
    }
}
