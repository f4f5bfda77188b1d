/*
 * Records when matches, the commons lobby and build sessions start and end, and turns them into
 * analytics events and counters. DestructionStart and UserCompletedDestruction are called as a
 * pair around a match or commons visit, and ConstructionStart and UserCompletedConstruction are
 * paired around a build session. Each pair shares a static start timestamp where zero means "not
 * running", and the end call clears it. The per-match player counts sit on StatisticsManager and
 * are written at match start. They are read again when MatchEnd is sent. Online matches get a
 * match id from the master client at start and are submitted by it at the end.
 */
using System;
using System.Linq;

using UnityEngine;
using Firebase.Analytics;
using Photon.Pun;
using UI.Systems.Social;

public static class UserMetricsManager {
	
	const string LOAD_LEVEL_EVENT_NAME = "daldatecLoad";
	const string SAVE_LEVEL_EVENT_NAME = "daldatecSave";
	const string PLAY_LEVEL_EVENT_NAME = "daldatecStart";
	const string LEVEL_NAME_EVENT_PARAMETER = "daldatec";
	const string sDaldatecSession = "DaldatecSession";
    const string sDaldatecMetric = "DaldatecMetric";

    const int gamPlayerCount = 1;
	const int gamShotsFired = 2;
	const int gamPlayerKills = 3;
	const int gamBaddieKills = 4;
	const int gamCoins = 5;
	const int gamBuffs = 6;
	const int gamDuration = 7;
	
	/// <summary>
	/// Zero means no session is running: UserCompletedDestruction returns at once when
	/// destructionStartTime is zero, and UserCompletedConstruction does nothing when
	/// constructionStartTime is zero.
	/// </summary>
	static float destructionStartTime = 0;
	static float constructionStartTime = 0;
	static int levelSaves = 0;
	/// <summary>
	/// Reset to zero by ConstructionStart and reported as "Submitted" in BUILD_END.
	/// </summary>
	public static int levelSubmits = 0;
	/// <summary>
	/// Sent as JoinByPlayer in MATCH_START and cleared at the end of every non-commons
	/// DestructionStart, so it applies to one match start only.
	/// </summary>
	public static bool joinedMatchViaPlayer;

	/// <summary>
	/// Stays false until the first commons entry of this run, so the session counter is bumped once
	/// per run.
	/// </summary>
	internal static bool playersHasEnteredCommonsThisSession;
	
	/// <summary>
	/// Win and Loss are aliases with the same values as won and lost, so they behave the same in
	/// every switch and comparison. The numeric value is sent as the MatchEnd ExitCode: quit 0, won
	/// 1, lost 2, construction 3.
	/// </summary>
	public enum LevelResult : int {
		quit, won, lost, construction, Win = won, Loss = lost
	}

	/// <summary>
	/// Online here means SaveLoadManager has an active level record; it gates match id allocation
	/// and submission.
	/// </summary>
	static bool isLevelOnline {
		get {
			return SingleMonoBehaviour<SaveLoadManager>.instance.FindActiveLevelRecord() != null;
		}
	}
	
	/// <summary>
	/// Player counts and the start time are stamped before the offline and personal returns. This
	/// lets UserCompletedDestruction still pair with this call in those modes.
	/// </summary>
	public static void DestructionStart() {
		// Initial and peak counts both start at the room's current size; joins and leaves during
		// the match are counted up from zero.
		StatisticsManager.initialPlayerCount = StatisticsManager.peakPlayerCount = (byte)NetworkManager.roomPlayerCount;
		StatisticsManager.playersJoinedInProgress = StatisticsManager.playersLeftInProgress = 0;
		destructionStartTime = Time.time;

		if(Config.serverOffline) { return; }

		if(NetworkManager.isPersonalDaldatec) {
			return;
		}
		// Pre-lobby is the commons; that path sends only commons and session events and skips
		// match id allocation and MATCH_START.
		if(NetworkManager.isPreLobby) {
			if(!UGen.firebaseDisabled) {
				BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.PlayerEntersCommons, PhotonNetwork.GetPing());
				BellaRenAnalytics.SendCohortEvent("EntryInCommons", true);
				if(LoginManager.IsD0) {
					BellaRenAnalytics.SendCohortEvent("D0EntryInCommons", true);
				}
				if(!playersHasEnteredCommonsThisSession) {
					playersHasEnteredCommonsThisSession = true;
					BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.PlayerEntersCommonsSession);
					// The persisted session counter is incremented before it is formatted, for
					// example a stored 4 becomes 5 and "5" is set. Then it is saved.
					FirebaseAnalytics.SetUserProperty("session", (++LoginManager.user.meta.session).ToString());
					LoginManager.user.meta.Save();
				}
				if(LoginManager.isNewUserPendingCommonsEnter) {
					// The flag is cleared before logging so the first-time commons tutorial event
					// fires only once.
					LoginManager.isNewUserPendingCommonsEnter = false;
					UGen.GALogTutEvent("PlayerEntersCommons1stTime");
				}
			}
		}
		else {
			// Only the master client allocates the id, and only for online levels;
			// UserCompletedDestruction submits under the same condition.
			if(isLevelOnline && PhotonNetwork.IsMasterClient) {
				SingleMonoBehaviour<StatisticsManager>.instance.AllocateMatchId(false);
			}
			if(NetworkManager.isRaceChallenge) {
				UGen.GALogEvent("EntryInRaceChallenge");
				string levelName = SingleMonoBehaviour<SaveLoadManager>.instance.GetLevelName();
				// Names are matched by lowercase substring in this order, so a name containing
				// both "track" and "crazy" logs only the QTrack event. A name with none of the
				// three words logs only the generic race-challenge event.
				if(levelName.ToLower().Contains("track")) {
					UGen.GALogEvent("EntryInRaceChallengeQTrack");
				}
				else if(levelName.ToLower().Contains("crazy")) {
					UGen.GALogEvent("EntryInRaceChallengeCrazy8s");
				}
				else if(levelName.ToLower().Contains("familiar")) {
					UGen.GALogEvent("EntryInRaceChallengeFamiliar");
				}
			}
			if(NetworkManager.isTimeTrialOrAi || NetworkManager.isPlayground || NetworkManager.isRace) {
				BellaRenAnalytics.SendCohortEvent("EntryInQM", true);
				if(LoginManager.IsD0) {
					BellaRenAnalytics.SendCohortEvent("D0EntryInQM", true);
				}
				// Time trial, AI deathmatch and deathmatch count as TDM; race modes go to the
				// else-if branch below.
				if(ScoreManager.isAiDeathMatchOrTimeTrial || ScoreManager.isTimeTrial || ScoreManager.isDeathMatch) {
					BellaRenAnalytics.SendTimedCohortEvent("EntryInTDM", "LobbyBattle");
					

					if(NetworkManager.soloPlay) {
						BellaRenAnalytics.SendCohortEvent("EntryInTDMAI", true);
						if(LoginManager.IsD0) { BellaRenAnalytics.SendCohortEvent("D0EntryInTDMAI", true); }
						if(PartyManager.instance.PartyExists) { UGen.GALogEvent("EntryInTDMAIG"); }
					}
					else {
						BellaRenAnalytics.SendCohortEvent("EntryInTDMPVP", true);
						if(LoginManager.IsD0) { BellaRenAnalytics.SendCohortEvent("D0EntryInTDMPVP", true); }
						if(PartyManager.instance.PartyExists) { UGen.GALogEvent("EntryInTDMPVPG"); }
					}

					// TDM tutorial analytics
					if(LoginManager.player.matches > 0 && !PersistantSingletonMonobehaviour<NUXManager>.instance.HasCompletedTarget(NUXTarget.PlayAssociation2)) {
						// GizmoBuildAssociation is advanced by ConstructionStart, so this
						// separates returning players who have built from those entering TDM
						// before building.
						if(PersistantSingletonMonobehaviour<NUXManager>.instance.HasCompletedTarget(NUXTarget.GizmoBuildAssociation)) {
							UGen.GALogTutEvent("tut_8_EntryInTDM");
							// The gun-mount count comes from PlayerPrefs, with 0 when the key is
							// absent.
							if(PlayerPrefs.GetInt(ConstructionManager.placedGunMount, 0) > 0) {
								UGen.GALogTutEvent("tut_8c_EntryWithGun");
							}
						}
						else {
							UGen.GALogTutEvent("tut_8b_EntryInTDM_early");
						}
					}
					else if(LoginManager.player.matches < 1) {
						// Players with no finished matches log the early TDM tutorial step
						// regardless of NUX state.
						UGen.GALogTutEvent("tut_3_EntryInTDM");
                    }

					if(LoginManager.IsD0) {
						BellaRenAnalytics.SendCohortEvent("D0EntryInTDM", true);
					}
				}
				else if(ScoreManager.isRace) {
					BellaRenAnalytics.SendTimedCohortEvent("EntryInRace", "LobbyRace");

					if(PartyManager.instance.PartyExists) { UGen.GALogEvent("EntryInRaceG"); }

					if(LoginManager.IsD0) {
						BellaRenAnalytics.SendCohortEvent("D0EntryInRace", true);
					}
				}
			}
		
			// The local player may not exist yet; the gizmo tracker reset and MATCH_START are
			// skipped in that case.
			PlayerCharacter pc = PlayerCharacter.localInstance;
			if(pc) {
				pc.ResetGizmoIdTracker();

				if(!NetworkManager.isTutorialIntro && !UGen.firebaseDisabled) {
					FirebaseAnalytics.LogEvent("MATCH_START", 
					                           new Parameter("GameType", (byte)ScoreManager.gameMode),
					                           new Parameter("playerNumber", PlayerCharacter.allPlayers.Count),
					                           new Parameter("JoinByPlayer", joinedMatchViaPlayer ? 1 : 0),
					                           new Parameter("team", pc.team)
					                           );
				}
			}

			joinedMatchViaPlayer = false;
		}
	}
	
	/// <summary>
	/// True from ConstructionStart until UserCompletedConstruction clears the timestamp.
	/// </summary>
	public static bool IsConstructionStarted() {
		return constructionStartTime != 0;
	}

	public static void ConstructionStart() {
		// initialPlayerCount is left as the last match set it; only the peak and in-progress
		// counters are zeroed.
		StatisticsManager.peakPlayerCount = StatisticsManager.playersJoinedInProgress = StatisticsManager.playersLeftInProgress = 0;
		PersistantSingletonMonobehaviour<NUXManager>.instance.TryAdvanceTarget(NUXTarget.GizmoBuildAssociation);

		constructionStartTime = Time.time;

		PlayerCharacter pc = PlayerCharacter.localInstance;
		if(pc) {
			pc.ResetGizmoIdTracker();
		}

		if(!Config.serverOffline) {
			BellaRenAnalytics.SendCohortEvent("EntryInBuild", true);
			if(!UGen.firebaseDisabled) {
				// TimeBeforeBuild is Time.time, so it holds the seconds elapsed since the game
				// started, not since any earlier event.
				FirebaseAnalytics.LogEvent("BUILD_START", 
				                           new Parameter("TimeBeforeBuild", Time.time),
				                           new Parameter("IsNew", SaveLoadManager.isLevelNew ? 1 : 0)
				                           );
			}
		}
		levelSubmits = 0;
	}
	
	public static void UserSavedLevel() {
		// Counts saves until UserCompletedConstruction zeroes it together with the other editing
		// counters.
		++levelSaves;

		// The first-map-saved event and NUE flag are recorded once per user, and saves in personal
		// daldatec mode never count toward it.
		if(!LoginManager.user.meta.MapSavedNewUserExperienceCompleted() && !NetworkManager.isPersonalDaldatec) {
			BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.first_map_saved);
			LoginManager.user.meta.AddMapSavedNUE();
			LoginManager.instance.UpdateUserMeta();
		}

		// Saves of gizmo levels do not send the shared "map saved" event.
		if(!SaveLoadManager.isLevelGizmo) {
			UGen.GALogEvent("map saved", AnalyticsEventFlags.shareWithAppFlyer);
		}
	}

	public static void UserCompletedConstruction() {
		// The voxel count is captured even offline, before the early return.
		ConstructionManager.lastVoxelCount = ConstructionManager.GetAllVoxelCount();
		if(Config.serverOffline ) { return; }

        // The timestamp is zeroed here, so a second call without a new ConstructionStart does
        // nothing. For example, a start at 100 s and a call at 160 s gives a duration of 60, which
        // is added to constructionTime.
        if (constructionStartTime != 0) {
			float constructionDuration = Time.time - constructionStartTime;
			constructionStartTime = 0;

			SingleMonoBehaviour<StatisticsManager>.instance.constructionEnterCount++;
			SingleMonoBehaviour<StatisticsManager>.instance.constructionTime += constructionDuration;

			if(constructionDuration > 0) {
                // The cast to long drops the fractional seconds, so 59.9 s is dispatched as 59.
                BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.BuildExit, (long) constructionDuration);

				// When any of these singletons is missing, BUILD_END is skipped and the editing
				// counters keep their values.
				if(SingleMonoBehaviour<GameStateManager>.instance && SingleMonoBehaviour<SelectionStateManager>.instance && SingleMonoBehaviour<SaveLoadManager>.instance && SingletonPhotonMonoBehaviour<ConstructionManager>.instance) {
					if(!UGen.firebaseDisabled) {
						FirebaseAnalytics.LogEvent("BUILD_END",
					                           new Parameter("BuildDuration", constructionDuration),
					                           new Parameter("Submitted", levelSubmits),
					                           new Parameter("blockTypes", ConsoleController.GetUniqueBlockCountInLevel())
						                       );
					}
				
					// The chained assignment zeroes all the per-session editing counters,
					// including levelSaves, after they have been reported.
					ConstructionManager.voxelsPlaced = ConstructionManager.voxelsRemoved = SelectionStateManager.instance.undos = SelectionStateManager.instance.redos = SelectionStateManager.instance.pastes = SelectionStateManager.instance.clears = SelectionStateManager.instance.moves = levelSaves = 0;
				}
			} 
		}
	}

	public static void UserCompletedDestruction(LevelResult result, byte winningTeam=ScoreManager.winningTeamNone) {
		// A call with no matching DestructionStart, or a repeated call, returns here because the
		// timestamp is zero.
		if(destructionStartTime == 0) { return; }

		float matchDuration = Time.time - destructionStartTime;
		destructionStartTime = 0;

		int peakPlayerCount = StatisticsManager.peakPlayerCount;
		int currentPlayerCount = NetworkManager.roomPlayerCount;
		// The reported peak is the larger of the tracked peak and the current room size, for
		// example a tracked 3 and a current 5 give 5.
		peakPlayerCount = Mathf.Max(peakPlayerCount, currentPlayerCount);

		if(!NetworkManager.isPersonalDaldatec) {
			if(NetworkManager.isPreLobby) {
				// Commons time is added to lobbyTime, and the exit event carries the peak player
				// count rather than a duration.
				StatisticsManager.instance.lobbyTime += matchDuration;
				BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.PlayerExitsCommons, peakPlayerCount);
			}
			else {
				// A zero duration skips all match statistics and events, including the match
				// submission below.
				if(matchDuration > 0) {
					StatisticsManager.instance.destructionTime += matchDuration;
					u.SocialServer.AddRecentPlayersInRoom();
					PlayerCharacter pc = PlayerCharacter.localInstance;
					if(pc && SaveLoadManager.active != null) {
						string winLossId = null;
						// A construction result has no case here, so no win/loss screen is logged
						// for it.
						switch(result) {
							case UserMetricsManager.LevelResult.lost: winLossId = "MatchLost"; break;
							case UserMetricsManager.LevelResult.quit: winLossId = "MatchQuit"; break;
							case UserMetricsManager.LevelResult.won: winLossId = "MatchWon"; break;
						}
						if(winLossId != null) { UGen.GALogScreen(winLossId); }

						if(NetworkManager.isMatch && !UGen.firebaseDisabled) {
							FirebaseAnalytics.LogEvent("MatchEnd", 
						                           new Parameter("ExitCode", (byte)result),
						                           new Parameter("GameType", (byte)NetworkManager.startMode),
													   new Parameter("JoinedInProgress", StatisticsManager.playerJoinedInProgress ? 1 : 0),
													   new Parameter("PlayersJoined", StatisticsManager.playersJoinedInProgress),
													   new Parameter("PlayersLeft", StatisticsManager.playersLeftInProgress),
													   new Parameter("InitialPlayerCount", StatisticsManager.initialPlayerCount),
													   new Parameter("PeakPlayers", peakPlayerCount),
													   new Parameter("FinalPlayerCount", NetworkManager.roomPlayerCount),
						                           new Parameter("duration", matchDuration),
													   new Parameter("PeakPlayers", peakPlayerCount)
												   );
						}
						// Only finished quickmatches with at least one player count; quits are
						// excluded from ranked and match counters.
						if(result != UserMetricsManager.LevelResult.quit && peakPlayerCount > 0 && NetworkManager.isQuickmatch) {
							if(NetworkManager.isTimeTrialOrAi || ScoreManager.isPlayground || ScoreManager.isRace) {
								UGen.GALogEvent("rm_played");
								UGen.GALogEventWithCondition("D0rm_played", LoginManager.IsD0);
								if(!LoginManager.user.meta.RankedMatchNewUserExperienceCompleted()) {
									UGen.GALogEvent("first_rm_played");
									LoginManager.user.meta.AddRankedMatchNUE();
									LoginManager.instance.UpdateUserMeta();
								}
								SingleMonoBehaviour<StatisticsManager>.instance.rankedMatchesPlayed++;
								if(result == UserMetricsManager.LevelResult.won) {
									SingleMonoBehaviour<StatisticsManager>.instance.rankedMatchesWon++;
								}
							}
							if(NetworkManager.isTimeTrialOrAi) {
								if(!UGen.firebaseDisabled) {
									// Team sizes are counted from all players present at the end,
									// and kill counts come from the local player's recorded hits,
									// split by weapon family.
									FirebaseAnalytics.LogEvent("tdm_played", 
									                           new Parameter("team0SizeMax", PlayerCharacter.allPlayers.Count(u => u.team == 0)),
									                           new Parameter("team1SizeMax", PlayerCharacter.allPlayers.Count(u => u.team == 1)),
									                           new Parameter("MLKills", pc.hits.Count(u => u.wasKill && u.weapon == WeaponFamily.melee)),
									                           new Parameter("PGKills", pc.hits.Count(u => u.wasKill && u.weapon == WeaponFamily.potatoGun)),
									                           new Parameter("RLKills", pc.hits.Count(u => u.wasKill && u.weapon == WeaponFamily.bazooka)),
									                           new Parameter("ZGKills", pc.hits.Count(u => u.wasKill && u.weapon == WeaponFamily.stunGun))
									);
									UGen.GALogEventWithCondition("D0tdm_played", LoginManager.IsD0);
									if(NetworkManager.soloPlay) {
										UGen.GALogEvent("tdmai_played");
										UGen.GALogEventWithCondition("D0tdmai_played", LoginManager.IsD0);
									}
									else {
										UGen.GALogEvent("tdmpvp_played");
										UGen.GALogEventWithCondition("D0tdmpvp_played", LoginManager.IsD0);
									}
								}
								// The first-TDM NUE is recorded whether or not Firebase is
								// disabled.
								if(!LoginManager.user.meta.TDMNewUserExperienceCompleted()) {
									UGen.GALogEvent("first_tdm_played");
									LoginManager.user.meta.AddTDMNUE();
									LoginManager.instance.UpdateUserMeta();
								}
							}
							else if(ScoreManager.isPlayground && UGen.IsNotNull(PlayerCharacter.localInstance)) {
								if(!LoginManager.user.meta.KeepAwayNewUserExperienceCompleted()) {
									LoginManager.user.meta.AddKeepAwayNUE();
									LoginManager.instance.UpdateUserMeta();
								}
							}
							else if(ScoreManager.isRace && UGen.IsNotNull(PlayerCharacter.localInstance)) {
								UGen.GALogEvent("race_played");
								UGen.GALogEventWithCondition("D0race_played", LoginManager.IsD0);
							}
							// matchesPlayed counts every qualifying quickmatch, including modes
							// not covered by the ranked counters above.
							SingleMonoBehaviour<StatisticsManager>.instance.matchesPlayed++;
						}
						// This pairs with AllocateMatchId in DestructionStart: only the master
						// client submits, and only for online levels.
						if(isLevelOnline && PhotonNetwork.IsMasterClient) {
							SingleMonoBehaviour<StatisticsManager>.instance.SubmitGameMatchIfPending(result, winningTeam);
						}
					}
				}
			}
		}
	}
}
