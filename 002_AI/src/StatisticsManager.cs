/*
 * Tracks session and match statistics for the local player and turns them into analytics events
 * and server match reports. A coroutine started in Start polls every four seconds during the
 * destruction state to flag long idles, dispatch idle enter and exit events, and send an idle
 * player from a live match back to the pre-lobby. At match end, BuildPlayerSessionSummary and
 * BuildGameMatchSummary gather data from PlayerCharacter, ScoreManager and the trophy results.
 * SubmitGameMatchCoroutine posts that JSON against the match id that AllocateMatchIdCoroutine
 * stored in the Photon room properties. Pause and quit handlers send a Firebase SESSION_END event,
 * hand off the master client, and hold back Unity's quit until DelayedQuit has flushed requests
 * and closed the server session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static UGen;
using EvviNex;
using u;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using Firebase.Analytics;

/// <summary>
/// Per-session counters are instance fields, while pause, quit and idle flags are statics that
/// other code reads without going through the singleton instance.
/// </summary>
public class StatisticsManager : SingleMonoBehaviour<StatisticsManager> {
	const float idleTimeToInvalidate = 60 * 30; // session is considered invalid if player is idle too long
    /// <summary>
    /// Idle threshold in seconds for both the IdleEnter analytics event and the kick back to the
    /// pre-lobby during a live match.
    /// </summary>
    const float idleTimeToReport = 120f;
    const float idleTimeToInvalidateTimeTrial = 120f;
	/// <summary>
	/// Set to realtimeSinceStartup on each resume. SendSessionEndEvent measures duration from here,
	/// so each resume starts a new session clock. Before the first resume it is 0, so the first
	/// session counts from app start.
	/// </summary>
	internal static float unpausedTime;
	/// <summary>
	/// Taken at pause and subtracted from pauseEndTime on resume to measure how long the app was in
	/// the background.
	/// </summary>
	static float pauseStartTime;
	internal static float pauseEndTime;

	[NonSerialized] public int matchesPlayed;
	/// <summary>
	/// These counters, except matchesPlayed, are sent as parameters of the SESSION_END event.
	/// </summary>
	[NonSerialized] public int rankedMatchesPlayed;
	[NonSerialized] public int rankedMatchesWon;
	[NonSerialized] public int constructionEnterCount;
	[NonSerialized] public int submitLevelCount;


	// App 
	public static bool isSessionInvalid;
    /// <summary>
    /// When true, ExitApplication kills the process before calling Application.Quit.
    /// </summary>
    public static bool forceKillApp = false;
	/// <summary>
	/// Lets the resume branch run only after a recorded pause, and is reported as the Paused
	/// parameter of SESSION_END.
	/// </summary>
	internal static bool isPaused;

	[NonSerialized] public static bool playerJoinedInProgress;
	[NonSerialized] public static byte initialPlayerCount;
	[NonSerialized] public static byte peakPlayerCount;
	[NonSerialized] public static byte playersJoinedInProgress;
	[NonSerialized] public static byte playersLeftInProgress;

	[NonSerialized] public float constructionTime;
	[NonSerialized] public float destructionTime;
	[NonSerialized] public float lobbyTime;

	/// <summary>
	/// Reported as double parameters in SESSION_END.
	/// </summary>
	[NonSerialized] public float creditsSpentOnAvatar;
	[NonSerialized] public float crystalsSpentOnAvatar;
	[NonSerialized] public float creditsSpentOnTinkering;

	/// <summary>
	/// Set by DelayedQuit just before its final quit so Application_wantsToQuit lets that quit
	/// through instead of cancelling it again.
	/// </summary>
	internal static bool allowQuitting;
	/// <summary>
	/// Set at the start of DelayedQuit. It makes every later quit path return early, so the
	/// shutdown sequence runs at most once.
	/// </summary>
	[NonSerialized] public static bool isQuitting;
	[NonSerialized] public static bool tokenIsClosed;
	public static bool wonLastMatch;
	public static bool changedAvatarOutfit;
	public static bool upgradedPart;
	/// <summary>
	/// Edge flag so IdleEnter and IdleExit are each dispatched once per idle stretch rather than on
	/// every poll.
	/// </summary>
	internal static bool playerIsIdle;

    /// <summary>
    /// Resolved through DataCollectionManager on every access, not cached.
    /// </summary>
    private TrophyDataCollection trophyDataCollection => DataCollectionManager.instance.TrophyData;

    /// <summary>
    /// Returning false from a wantsToQuit handler cancels Unity's quit, which is what lets
    /// Application_wantsToQuit defer quitting to DelayedQuit.
    /// </summary>
    new void Start () {
        StartCoroutine(UserIdleAndPeakUserTracker());

        Application.wantsToQuit += Application_wantsToQuit;
        Application.quitting += Application_Quit;
    }

	/// <summary>
	/// Runs for the component's lifetime. Because it ticks every four seconds, thresholds are
	/// crossed up to four seconds late. For example, with the last input at t=100, IdleEnter fires
	/// on the first tick at or after t=220.
	/// </summary>
	IEnumerator UserIdleAndPeakUserTracker() {
		while (true) {
			var pc = PlayerCharacter.localInstance;
			if (GameStateManager.isStateDestruction && pc) {
                float timeSinceLastInput = Time.time - LoginManager.lastInputTime;

                // One-way flag: nothing in this class clears isSessionInvalid once it is set.
                if (!isSessionInvalid && timeSinceLastInput > idleTimeToInvalidate) {
					isSessionInvalid = true;
				}
				if (timeSinceLastInput >= idleTimeToReport) {
					if (!playerIsIdle) {
						playerIsIdle = true;
						BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.IdleEnter);
					}
				} else {
					if (playerIsIdle) {
						playerIsIdle = false;
						int idleTime = (int) timeSinceLastInput;
						BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.IdleExit, idleTime);
					}
				}

                //Kick players from match if going idle for two minutes
                if (timeSinceLastInput >= idleTimeToReport) {
                    if (NetworkManager.isMatch && !ScoreManager.hasGameEnded && GameStateManager.isStateDestruction && !SingleMonoBehaviour<CameraManager>.instance.isDevCamera) {
                        SingleMonoBehaviour<GameStateManager>.instance.ExitToPreLobby();
                    }
                }
            }

			// WaitForSeconds uses scaled time, so after DelayedQuit sets timeScale to 0 this loop
			// stops ticking.
			yield return new WaitForSeconds(4f);
		}
	}

	/// <summary>
	/// A null pc leaves damage, deaths and kills at their defaults and makes both nemesis and
	/// favoriteTarget "None". Points, xp, outcome and trophies are still filled in.
	/// </summary>
	public SummaryPlayerSession BuildPlayerSessionSummary(PlayerCharacter pc, UserMetricsManager.LevelResult outcome, int xp = 0) {
		SummaryPlayerSession summary = new SummaryPlayerSession();

		if (pc) {
			summary.damage.taken = pc.deathCount;
			summary.damage.dealt = pc.stats.destruction;
			summary.deaths = pc.deaths.Count;
			summary.kills = pc.killCount;
		}
		summary.points = ScoreManager.pointsScored;
		summary.xp = xp;
		// Maps lost to 0, won to 1 and any other LevelResult to -1.
		summary.outcome = outcome == UserMetricsManager.LevelResult.lost ? 0 : outcome == UserMetricsManager.LevelResult.won ? 1 : -1;

		// The nemesis is the source id that killed the local player most often. For deaths from
		// sources [3, -1, 3], the tally is {3:2, -1:1}, so nmKills is 2 and nmId is 3. On a tie,
		// First takes whichever tied entry the dictionary enumerates first.
		if (pc && pc.deaths.Count > 0) {
			var nemesisKills = new Dictionary<int, int>();

			foreach(DeathRecord death in pc.deaths) {
				nemesisKills.Increment(death.sourceId);
			}
            int nmKills = nemesisKills.Max((u) => u.Value);
            int nmId = nemesisKills.First((u) => u.Value == nmKills).Key;

            // Non-negative ids are Photon player ids; -1 and AI ids of -100 and below are reported
            // as "Baddies", and any other negative source id falls through to "None".
            if (nmId >= 0) {
                summary.nemesis = PlayerOrAi.GetNameFromPhotonPlayerId(nmId);
            }
            else if (nmId == -1 || nmId <= -100) {
                summary.nemesis = "Baddies";
            }
            else {
                summary.nemesis = "None";
            }
		} else {
			summary.nemesis = "None";
		}

		// Only hits flagged wasKill are tallied, so the favourite target is the id killed most
		// often, not the one hit most.
		if (pc && pc.killCount > 0) {
			var favoriteTarget = new Dictionary<int, int>();

			foreach (HitRecord hit in pc.hits) {
				if (hit.wasKill) {
					favoriteTarget.Increment(hit.targetId);
				}
			}
            int ftKills = favoriteTarget.Max((u) => u.Value);
            int ftId = favoriteTarget.First((u) => u.Value == ftKills).Key;

            // Target ids of -1 and of -100 and below are reported as "Baddies"; any other negative
            // id falls through to "None", like the nemesis logic.
            if (ftId >= 0) {
                summary.favoriteTarget = PlayerOrAi.GetNameFromPhotonPlayerId(ftId);
            }
            else if (ftId == -1 || ftId <= -100) {
                summary.favoriteTarget = "Baddies";
            }
            else {
                summary.favoriteTarget = "None";
            }
		} else {
			summary.favoriteTarget = "None";
		}

        // The trophy list is always non-null and stays empty when ScoreManager has no trophy
        // results.
        summary.trophies = new List<TrophyRecord>();
        var trophyResults = ScoreManager.instance.trophyResults;
        if (trophyResults != null) {
            // Entry is a struct, so the array holds copies. Rebuilding it here makes the loop see
            // the current field values rather than those from an earlier build.
            trophyResults.UpdateEntryCollection();
            var entryCollection = trophyResults.EntryCollection;
            for (int i = 0; i < entryCollection.Length; ++i) {
                TrophyType currentType = entryCollection[i].type;
                // Trophies whose data disallows the current game mode are left out of the summary.
                if (!trophyDataCollection.GetData(currentType).GameModeAllowed(ScoreManager.gameMode)) {
                    continue;
                }
                bool useAlternativeName = false;

                switch (entryCollection[i].type) {
                case TrophyType.GameWinningShot:
                    // In a networked match, GameWinningShot is recorded under the trophy's
                    // alternate name.
                    useAlternativeName = NetworkManager.isMatch;
                    break;
                }

                summary.trophies.Add(trophyDataCollection.GetTrophyRecord(trophyResults, entryCollection[i].type, useAlternativeName));
            }
        }

		return summary;
	}

	/// <summary>
	/// Resolves the trophy's recorded Photon player id from the summary back to a PlayerCharacter.
	/// </summary>
	public static PlayerCharacter GetTrophyWinner(TrophyType type, SummaryPlayerSession summary) {
		int winner = -1;
		switch(type) {
		// Only MVP is looked up; every other type keeps winner at -1. When no MVP record exists
		// the winner also stays at -1.
		case TrophyType.MVP: winner = summary.trophies.Find(x => x.type == type)?.playerId ?? -1; break;
		}
		return PlayerCharacter.GetPlayerFromPhotonPlayerId(winner);
	}

	/// <summary>
	/// Teams come from the distinct team bytes among all players, and team order follows HashSet
	/// enumeration. For players on teams 1, 1 and 2, there are two team records holding two and one
	/// UGIDs, and three score entries.
	/// </summary>
	public SummaryGameMatch BuildGameMatchSummary(byte winningTeam) {
		SummaryGameMatch summary = new SummaryGameMatch();

        if (winningTeam != ScoreManager.winningTeamNone) {
            summary.winner = new int[] { winningTeam };
        }
        else {
            // A game with no winning team reports an empty winner array rather than null.
            summary.winner = new int[0];
        }


        HashSet<byte> teams = new HashSet<byte>();
		foreach(PlayerCharacter pc in PlayerCharacter.allPlayers) {
			teams.Add(pc.team);
		}
		summary.aiWave = ScoreManager.instance.aiWave;
		summary.teams = new SummaryTeamRecord[teams.Count];
		var sortedTeams = Team.GetTeamsAsPlayerCharacters();
		int arrayIndex = 0;
		foreach(byte team in teams) {
			summary.teams[arrayIndex].won = team == winningTeam;
			// sortedTeams is indexed by the team byte itself, so every team present among players
			// must have an entry there.
			int count = sortedTeams[team].Count;
			summary.teams[arrayIndex].players = new int[count];
			int subIndex = 0;
			foreach(PlayerCharacter pc in sortedTeams[team]) {
				summary.teams[arrayIndex].players[subIndex] = pc.GetPhotonPlayer().GetUGID();
				subIndex++;
			}
			arrayIndex++;
		}
		int scoreCount = PlayerCharacter.allPlayers.Count;
		summary.scores = new SummaryGameMatch.Score[PlayerCharacter.allPlayers.Count];
		// Scores are written in PlayerCharacter.allPlayers order, each keyed by the owner's UGID.
		for(int i=0; i<scoreCount; i++) {
			summary.scores[i].player = PlayerCharacter.allPlayers[i].GetPhotonPlayer().GetUGID();
			summary.scores[i].score = PlayerCharacter.allPlayers[i].GetScore();
		}
		summary.players = PlayerCharacter.allPlayers.Count;
		summary.duration = GameStateManager.GetTimeSinceMatchStart();
		summary.kills = PlayerCharacter.allPlayers.Sum(p => p.killCount);

        return summary;
	}

	public void SubmitGameMatchIfPending(UserMetricsManager.LevelResult result, byte winningTeam) {
        // In a room with more than one player, a losing client posts nothing. A solo room posts
        // even a loss.
        if (result != UserMetricsManager.LevelResult.lost || NetworkManager.roomPlayerCount == 1) {
            StartCoroutine(SubmitGameMatchCoroutine(result, winningTeam, null));
        }
    }

    /// <summary>
    /// Forces a won result. onComplete is passed into the post callback, so it runs after the
    /// server responds.
    /// </summary>
    public void CheatSubmitMatch(byte winningTeam, Action onComplete = null) {
        StartCoroutine(SubmitGameMatchCoroutine(UserMetricsManager.LevelResult.won, winningTeam, onComplete));
    }

    IEnumerator SubmitGameMatchCoroutine(UserMetricsManager.LevelResult result, byte winningTeam, Action onComplete = null) {
        // The previous rewards record is cleared first, even when the coroutine then exits because
        // there is no match id.
        MatchEndController._matchRewardsRecord = null;
        string matchId = PhotonProps.GetMatchId(PhotonNetwork.CurrentRoom);
        // Without a match id, from a failed or missing allocation, nothing is reported.
        if(matchId == null) {
            yield break;
        }

        // The summary stays an empty string for a non-construction loss, which only reaches here
        // from a solo room.
        string matchSummary = "";
        // Construction matches report only the room's player count.
        if (winningTeam == ScoreManager.winningTeamConstruction) {
            SummaryGameMatchConstruction summary;
            summary.players = PhotonNetwork.CurrentRoom.PlayerCount;
            matchSummary = JsonUtility.ToJson(summary);
        }
        else {
            // For a user who has not completed the tutorial token, the intro match is rewritten as
            // a win for their own team. The token is recorded and the meta pushed before the
            // summary is built, so the summary reflects the win.
            if (NetworkManager.isTutorialIntro && !LoginManager.user.meta.TutorialTokenNewUserExperienceCompleted()) {
                winningTeam = PlayerCharacter.localInstance.team;
                result = UserMetricsManager.LevelResult.won;
                LoginManager.user.meta.AddTutorialTokenNUE();
                SingleMonoBehaviourAuto<LoginManager>.instance.UpdateUserMeta();
            }

            if (result != UserMetricsManager.LevelResult.lost) {
                SummaryGameMatch summary = BuildGameMatchSummary(winningTeam);
                matchSummary = JsonUtility.ToJson(summary);
            }
        }

        LevelRecord levelRecord = SaveLoadManager.instance.FindActiveLevelRecord();

        // Ranked is checked before race and playground. Ranked with solo play gives
        // "ai_death_match", and an unranked race gives "race". A level matching none of these
        // gives an empty string, and nothing is posted.
        string gameModeString = levelRecord.isRanked && !NetworkManager.soloPlay ? "battle" :
                                levelRecord.isRanked &&  NetworkManager.soloPlay ? "ai_death_match" :
                                   ScoreManager.isRace ? "race" :
                             ScoreManager.isPlayground ? "playground" : "";

        if(UGen.IsNullOrEmpty(gameModeString)) {
            yield break;
        }
        yield return Server.PostEndMatch(matchId, LoginManager.player.ugid, levelRecord.id, gameModeString, matchSummary,
            (MatchResponse.Data data) => {
                // Rewards are forwarded only when a local player exists and the response carries
                // them. onComplete runs inside the callback either way.
                if(PlayerCharacter.localInstance != null && data.match.summary != null && data.match.summary.rewards != null) {
                    NetworkManager.SendMatchEndRewards(data.match.summary.rewards);
                }
                onComplete?.Invoke();
            });
    }

	public void AllocateMatchId(bool isConstruction) {
		StartCoroutine(AllocateMatchIdCoroutine(isConstruction));
	}

	/// <summary>
	/// Clearing the id first means a failed request leaves no stale id behind, and
	/// SubmitGameMatchCoroutine then exits early.
	/// </summary>
	IEnumerator AllocateMatchIdCoroutine(bool isConstruction) {
		PhotonProps.SetMatchId(PhotonNetwork.CurrentRoom, null);
		var levelRecord = SaveLoadManager.instance.FindActiveLevelRecord();

		var url = Server.social + "match";
		var form = new WWWForm();
		form.AddField("start", "true");
		form.AddField("host", LoginManager.user.ugid);
		form.AddField("arena", levelRecord.id);
		// Race and playground matches are always reported as ranked, along with any ranked level.
		form.AddField("ranked", ScoreManager.isRace || ScoreManager.isPlayground || levelRecord.isRanked ? "true" : "false");
		// Construction matches are sent as "build"; others send the game mode's enum name.
		form.AddField("kind", isConstruction ? "build" : ScoreManager.gameMode.ToString());

		GameMatchRoom room;
		// Level id and Photon room name are concatenated with no separator.
		room.name = $"{PhotonProps.GetLevelId(PhotonNetwork.CurrentRoom)}{PhotonNetwork.CurrentRoom.Name}";
		form.AddField("room", JsonUtility.ToJson(room));
		var www = new WWW(url, form.data, garmerioHeaders);
		yield return www;
		if(!UGen.IsNullOrEmpty(www.error)) {
			UGen.LogWww(www);
            RollbarNotifier.ErrorMsg("Error start match Id " + www.error);
            // After a failed allocation the master role goes to the first non-local player in
            // PlayerList. With no other player, the role stays with this client.
            if (PhotonNetwork.InRoom && PhotonNetwork.IsMasterClient) {
                // Find a new master 
                Photon.Realtime.Player other = null;
                foreach (Photon.Realtime.Player player in PhotonNetwork.PlayerList) {
                    if (!player.IsLocal) {
                        other = player;
                        break;
                    }
                }
                if (other != null) {
                    PhotonNetwork.SetMasterClient(other);
                }
            }

            yield break;
		}
		var submitGameMatch = JsonUtility.FromJson<SubmitGameMatchResult>(www.text);

		// An empty id is ignored. If the client left the room during the request, an exception is
		// raised and the start call is not sent.
		if (!submitGameMatch.data.match.id.IsNullOrEmpty()) {

			if (PhotonNetwork.InRoom) {
				PhotonProps.SetMatchId(PhotonNetwork.CurrentRoom, submitGameMatch.data.match.id);
			} else {
				UGen.Exception("matchStartNotInRoom");
				yield break;
			}

			// Notifies the server that the allocated match has started.
			Server.Send<SocialPOST>("match/" + submitGameMatch.data.match.id + "/start");
        }
	}

	/// <summary>
	/// Only the first pause pushes the Pause screen, and resume work runs only when a pause was
	/// recorded. Paused at 500 s and resumed at 590 s gives t=90, which is over 60, so LongPause is
	/// logged. unpausedTime becomes 590, and the next session duration counts from there.
	/// </summary>
	void OnApplicationPause (bool pause) {
		if (pause) {
			if (!isPaused) {
				UGen.GAPushScreen("Pause");
			}
			BellaRenFirebase.StartPause();
			// isPaused is set before SendSessionEndEvent, so the SESSION_END sent on pause reports
			// Paused as 1.
			isPaused = true;
			PlayerPrefs.Save();

			SendSessionEndEvent ();

			pauseStartTime = Time.realtimeSinceStartup;
            // The master role is handed to the first other player in NetworkManager.roomPlayers
            // before the socket is paused.
            if (PhotonNetwork.InRoom && PhotonNetwork.IsMasterClient) {
                // Find a new master 
                Photon.Realtime.Player other = null;
                foreach (Photon.Realtime.Player player in NetworkManager.roomPlayers) {
                    if (!player.IsLocal) {
                        other = player;
                        break;
                    }
                }
                if (other != null) {
                    PhotonNetwork.SetMasterClient(other);
                }
            }

            SocketManager.Pause();
		}
		else {
			if (isPaused) {
				UGen.GAPopScreen("Pause");
	            // The Photon timeout is reset before anything else on resume.
	            NetworkManager.ResetPhotonTimeout();
				isPaused = false;
				UGen.GALogEvent("SessionResume");

				pauseEndTime = Time.realtimeSinceStartup;
				float t = pauseEndTime - pauseStartTime;
				unpausedTime = pauseEndTime;
	            // Only pauses over 60 seconds reset the commons flag and restart the screen timer.
	            if (t > 60) {
	                UserMetricsManager.playersHasEnteredCommonsThisSession = false;
					UGen.GALogEvent("LongPause");
					UGen.screenLastTime = pauseEndTime;
				}
				BellaRenFirebase.EndPause();
				SocketManager.UnPause();
			}
		}
	}

	/// <summary>
	/// Matchmaking is stopped and user meta flushed on every call. The event itself needs a
	/// logged-in player, at least one master connection, and Firebase not disabled.
	/// </summary>
	void SendSessionEndEvent() {
		NetworkManager.StopMatchmaking ();
		LoginManager.FlushUserMeta();
		if (LoginManager.player != null && NetworkManager.hasConnectedToMasterAtLeastOnce && !firebaseDisabled) {
			// For unpausedTime 590 and realtimeSinceStartup 1790, the duration is 1200 seconds.
			float sessionTime = Time.realtimeSinceStartup - unpausedTime;

			FirebaseAnalytics.LogEvent("SESSION_END", new Parameter[] {
				new Parameter("BuildCount", (long)constructionEnterCount),

				new Parameter("RMPlayed", (long)rankedMatchesPlayed),
				new Parameter("RMWins", (long)rankedMatchesWon),

				new Parameter("MapSubmitted", (long)submitLevelCount),

				new Parameter("CreditBalance", (long)LoginManager.player.credits),
				new Parameter("CrystalsBalance", (long)LoginManager.player.crystals),

				new Parameter("BronzeTokenBalance", (long)TokenRecord.CountBronze()),
				new Parameter("BronzeTokenSpent", (long)TokenRecord.BronzeSpent),

				new Parameter("SilverTokens", (long)TokenRecord.CountSilver()),
				new Parameter("SilverTokenSpent", (long)TokenRecord.SilverSpent),

				new Parameter("GoldTokens", (long)TokenRecord.CountGold()),
				new Parameter("GoldTokenSpent", (long)TokenRecord.GoldSpent),

				new Parameter("BasicTokens", (long)TokenRecord.CountBasic()),
				new Parameter("BasicTokenSpent", (long)TokenRecord.BasicSpent),

				new Parameter("TreasureTokens", (long)TokenRecord.CountTreasure()),
				new Parameter("TreasureTokenSpent", (long)TokenRecord.TreasureSpent),


				new Parameter("TinkeringLevel", (long)LoginManager.player.level),
				new Parameter("PlayerRank", (long)LoginManager.player.rank),

				new Parameter("Duration", (double) sessionTime),
				new Parameter("CrdSpntAva", (double)creditsSpentOnAvatar),
				new Parameter("CrySpntAva", (double)crystalsSpentOnAvatar),
				new Parameter("CrdSpntTnk", (double)creditsSpentOnTinkering),
				new Parameter("Paused", isPaused ? (long)1 : (long)0)
			});

			// The longest session duration is kept in LoginManager and persisted to its file only
			// when exceeded. For example, 1200 against a stored 900 replaces it.
			var duration = sessionTime.RoundToInt();
			if(duration > LoginManager.maxDuration) {
				LoginManager.maxDuration = duration;
				File.WriteAllText(LoginManager.maxDurationPath, duration.ToString());
			}
			LoginManager.FireBaseSetMaxSessionDuration();
		}
	}

	/// <summary>
	/// The first quit request is cancelled and handed to DelayedQuit. Once DelayedQuit sets
	/// allowQuitting, the repeated request is allowed through.
	/// </summary>
	bool Application_wantsToQuit() {
		if (allowQuitting) {
			return true;
		}

		StartCoroutine(DelayedQuit());
		return false;
	}

	/// <summary>
	/// Starts DelayedQuit from the quitting event unless it is already running.
	/// </summary>
	void Application_Quit() {
		if (isQuitting) {
			return;
		}
		StartCoroutine(DelayedQuit());
	}

	public static void Quit() {
		if (isQuitting) {
			return;
		}
		
		// Application.Quit raises wantsToQuit, and StartCoroutine runs DelayedQuit up to its first
		// yield, which sets isQuitting. So isQuitting tells afterwards whether that path actually
		// started.
		ExitApplication();
		if (!isQuitting) {
			// Can fail, because Application.Quit is ineffective if a dialog box is in the way. In that case, just quit here.
			instance.StartCoroutine(instance.DelayedQuit());
		}
	}

    /// <summary>
    /// Exceptions from Kill are swallowed, so Application.Quit is still called.
    /// </summary>
    static void ExitApplication () {
        if (forceKillApp) {
            try {
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            catch (Exception) {
            }
        }
        Application.Quit();
    }

	/// <summary>
	/// Shutdown order: fade, save prefs, log, stop sockets and game state, send session end, stop
	/// chat and Photon, wait for requests, close the server session, then quit.
	/// </summary>
	IEnumerator DelayedQuit() {
		if (isQuitting) {
			yield break;
		} else {
			isQuitting = true;
		}

        SplashScreen.instance.FadeIn();

        PlayerPrefs.Save();

        UGen.GALogScreen("Quit", UGen.ScreenOperation.transition, true);

        SocketManager.Shutdown();
		if (!GameStateManager.isStateEarlyMenus && GameStateManager.instance) {
			GameStateManager.instance.SetGameState (GameState.quit);
		}
		SendSessionEndEvent ();
		BellaRenAnalytics.Dispatch (BellaRenAnalytics.Trigger.ApplicationCloses);
		// Frames still advance with timeScale at 0, so the yield-null wait below keeps running.
		Time.timeScale = 0f;

		BellaRenChat.Shutdown();

		PhotonHandler.DoApplicationQuit();

		// Waits one frame, then at most 361 more while requests are in flight, which is about six
		// seconds at 60 fps.
		int counter = 0;
		yield return null;
		while (LoginManager.wwwsInFlight > 0) {
			yield return null;
			if (++counter > 360) {
				break;
			}
		}
		if (LoginManager.token != null) {
			// Flagged before the close request is sent, so other code can see the token is being
			// closed while it is in flight.
			tokenIsClosed = true;
			var www = new WWW(Server.auth + "session/close", GetDummyWWWFormData(), garmerioHeaders);
			yield return www;
			if (!UGen.IsNullOrEmpty(www.error)) {
				UGen.LogWww(www);
			}
		}

		BellaRenFirebase.Shutdown();

		// Must be set before ExitApplication so the wantsToQuit handler returns true and the quit
		// proceeds.
		allowQuitting = true;
		ExitApplication();
	}
}

/// <summary>
/// One hit dealt by a player. Targets with ids of -100 and below are counted as baddies in
/// PlayerStatsForTrophies.
/// </summary>
[Serializable]
public struct HitRecord {
    public bool wasKill;
    public bool wasAssist;
    public bool sourceInGizmo;
    public bool targetIsGizmo;
    public int targetId;
    public float serverTime;
    public WeaponFamily weapon;

    /// <summary>
    /// This overload stamps the current server time, while the next one takes the time as given.
    /// </summary>
    public HitRecord(int _targetId, bool _wasKill, bool _wasAssist, bool _sourceInGizmo, bool _targetIsGizmo, WeaponFamily _weaponId) {
        wasAssist = _wasAssist;
        wasKill = _wasKill;
        sourceInGizmo = _sourceInGizmo;
        targetIsGizmo = _targetIsGizmo;
        targetId = _targetId;
        serverTime = GameStateManager.GetServerTime();
        weapon = _weaponId;
    }

    public HitRecord(int _targetId, float _serverTime, bool _wasKill, bool _wasAssist, bool _sourceInGizmo, bool _targetIsGizmo, WeaponFamily _weaponId) {
        wasAssist = _wasAssist;
        wasKill = _wasKill;
        sourceInGizmo = _sourceInGizmo;
        targetIsGizmo = _targetIsGizmo;
        targetId = _targetId;
        serverTime = _serverTime;
        weapon = _weaponId;
    }
}

/// <summary>
/// One death of a player. sourceId uses the same id ranges that BuildPlayerSessionSummary maps to
/// names.
/// </summary>
[Serializable]
public struct DeathRecord {
	public int sourceId;
	public float serverTime;
    public DeathRecord(int sourceId) {
        this.sourceId = sourceId;
        serverTime = GameStateManager.GetServerTime();
    }
}

/// <summary>
/// SetSynchonizedValues fills the id, kills, kill times, baddie kills and knockout time from a
/// PlayerCharacter. The remaining fields are not set there.
/// </summary>
public class PlayerStatsForTrophies {
	public int photonPlayerId;
	public int kills;

	public float serverTimeKnockedOut;

	public int coinsCollected;
	public int shotsFired;
	public int buffsCollected;
	public int baddiesKilled;
	public int destructionPoints;
	public float accuracy;
	public float serverTimeFirstKill;
	public float serverTimeLastKill;

	public bool remoteSettingsSet;

	public void SetSynchonizedValues(PlayerCharacter pc) {
		this.photonPlayerId = pc.photonView.OwnerActorNr;
		this.kills = pc.killCount;

		// A player with no kills keeps first at MaxValue and last at MinValue. Kill hits at 12.5
		// and 40 give first 12.5 and last 40.
		serverTimeFirstKill = float.MaxValue;
		serverTimeLastKill = float.MinValue;
		foreach(HitRecord hit in pc.hits) {
			if(hit.wasKill) {
				if(serverTimeFirstKill > hit.serverTime) {
					serverTimeFirstKill = hit.serverTime;
				}
				if(serverTimeLastKill < hit.serverTime) {
					serverTimeLastKill = hit.serverTime;
				}
			}
		}

		// Only kills count, and only of targets with ids of -100 and below.
		baddiesKilled = pc.hits.Count(u => u.targetId <= -100 && u.wasKill);

        // Counts as knocked out only with zero lives left and at least one death, using the last
        // death's time. Otherwise the time is MaxValue.
        if (pc.livesLeft == 0 && pc.deaths.Count > 0) {
			serverTimeKnockedOut = pc.deaths[pc.deaths.Count - 1].serverTime;
		} else {
			serverTimeKnockedOut = float.MaxValue;
		}
	}
}

/// <summary>
/// Each trophy is its own Entry field. EntryCollection builds an array of copies lazily, so
/// UpdateEntryCollection must be called after fields change for the array to see them.
/// </summary>
[Serializable]
public class TrophyResults {
	public Entry[] EntryCollection { get { return GetCollectionIfNull(); } }

	public Entry GetEntry(TrophyType type) {
        // Returns the first entry whose type matches, searching the array as last built.
        return EntryCollection.Where(entry => entry.type == type).FirstElement();
	}

    public void UpdateEntryCollection() {
        entryCollection = new[] {
            mostKills,
            firstKnockedOut,
            mostCoinsCollected,
            mostShotsFired,
            mostBuffsCollected,
            mostBaddiesKilled,
            mostPoints,
            highestAccuracy,
            firstBlood,
            gameWinningShot,
            mostAssists,
            mostRevengeKills,
            mostHammerKills,
            fourKillCombo,
            fiveKillCombo,
            mostBlocksDestroyed,
            mostEnergyCollected,
            mostHammerHits,
            highestPointReached,
            mostDistanceTraveled,
        };
    }

    Entry[] GetCollectionIfNull() {
        if (entryCollection == null) { UpdateEntryCollection(); }
        return entryCollection;
    }
    Entry[] entryCollection;

    [Serializable] public struct Entry {
		/// <summary>
		/// A winner of -1 means no player holds the trophy.
		/// </summary>
		public int winner;
		public int value;
        public TrophyType type;
		public void Set(int _winner, int _value) {
			winner = _winner;
			value = _value;
		}
		public Entry(int _winner, int _value = 0) {
			winner = _winner;
			value = _value;
            // This overload leaves type as TrophyType.count, so such an entry matches no real
            // trophy type in GetEntry.
            type = TrophyType.count;
		}
        public Entry(int _winner, TrophyType _type) {
            winner = _winner;
            value = 0;
            type = _type;
        }
	}
    
	/// <summary>
	/// Each entry starts with no winner and a value of 0, tagged with its trophy type.
	/// </summary>
	public Entry mostKills = new Entry(-1, TrophyType.MostKills);
	public Entry firstKnockedOut = new Entry(-1, TrophyType.FirstKnockedOut);
	public Entry mostCoinsCollected = new Entry(-1, TrophyType.MostCoinsCollected);
	public Entry mostShotsFired = new Entry(-1, TrophyType.MostShotsFired);
	public Entry mostBuffsCollected = new Entry(-1, TrophyType.MostBuffsCollected);
	public Entry mostBaddiesKilled = new Entry(-1, TrophyType.MostBaddiesKilled);
	public Entry mostPoints = new Entry(-1, TrophyType.MostPoints);
	public Entry highestAccuracy = new Entry(-1, TrophyType.HighestAccuracy);
	public Entry firstBlood = new Entry(-1, TrophyType.FirstBlood);
	public Entry gameWinningShot = new Entry(-1, TrophyType.GameWinningShot);
	public Entry mostAssists = new Entry(-1, TrophyType.MostAssists);
	public Entry mostRevengeKills = new Entry(-1, TrophyType.MostRevengeKills);
	public Entry mostHammerKills = new Entry(-1, TrophyType.MostHammerKills);
	public Entry fourKillCombo = new Entry(-1, TrophyType.FourKillCombo);
	public Entry fiveKillCombo = new Entry(-1, TrophyType.FiveKillCombo);
	public Entry mostBlocksDestroyed = new Entry(-1, TrophyType.MostBlocksDestroyed);
	public Entry mostEnergyCollected = new Entry(-1, TrophyType.MostEnergyCollected);
	public Entry mostHammerHits = new Entry(-1, TrophyType.MostHammerHits);
	public Entry highestPointReached = new Entry(-1, TrophyType.HighestPointReached);
	public Entry mostDistanceTraveled = new Entry(-1, TrophyType.MostDistanceTraveled);
    
	[Serializable] public struct PlayerScore {
		public int photonPlayerId;
		public int score;
	}
	public PlayerScore[] playerScores;
}

/// <summary>
/// Flattened per-trophy record stored in SummaryPlayerSession.trophies and searched by type in
/// GetTrophyWinner.
/// </summary>
[Serializable]
public class TrophyRecord {

	public string id;
	public string name;
	public int playerId;

	public int metric;
	public string metricName;

    public TrophyType type;

	public TrophyRecord(TrophyType type, string id, TrophyResults.Entry entry, string name, string metricName = "") {
		this.id = id;
		this.name = name;
		this.playerId = entry.winner;
		this.metric = entry.value;
		this.metricName = metricName;
        this.type = type;
	}

	/// <summary>
	/// Id, names and type come from the TrophyData, while the winner and metric value come from the
	/// result entry.
	/// </summary>
	public TrophyRecord(TrophyData data, TrophyResults.Entry entry, bool useAlternateName) {
		this.id = data.TrophyIdText;
        this.name = useAlternateName ? data.AlternateTextName : data.TextName;
		this.playerId = entry.winner;
		this.metric = entry.value;
		this.metricName = data.MetricName;
        this.type = data.Type;
	}
}
