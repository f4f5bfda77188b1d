/*
 * Shows end-of-match rewards, using a rewards record handed in through Populate and, when none
 * arrives, fetching the match's data from the server by its id. Populate stores the record and the
 * current room's match id in static fields. UE_Display shows a stored record at once, or else
 * starts a coroutine that polls for the record briefly before making the server request. A shown
 * record is cleared so it is not shown twice, and both UE_Display and the coroutine exit the room
 * on every path.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using UnityEngine;
using EvviNex;

#region UE Additions
public class MatchEndController : SingleMonoBehaviour<MatchEndController> {
    internal static MatchRewardsRecord _matchRewardsRecord;

    /// <summary>
    /// Kept alongside the record so the fallback request can still name the match; an empty id
    /// means no request is made.
    /// </summary>
    static string matchId = "";

    internal static void Populate(MatchRewardsRecord matchRewardsRecord) {
        _matchRewardsRecord = matchRewardsRecord;
        matchId = PhotonNetwork.CurrentRoom?.GetMatchId();
    }

    public void UE_Display() {
        if (_matchRewardsRecord != null) {
            SingleWindow<EndOfMatchRewardsManager>.instance.Display(_matchRewardsRecord);
            _matchRewardsRecord = null;

            GameStateManager.ExitRoomFromMatchEnd();
            return;
        }

        StartCoroutine(TryServerFailsafe());
    }

    private IEnumerator TryServerFailsafe() {
        bool displayed = false;
        // Polls three times at 0.25 s intervals, giving Populate up to about 0.75 s to supply the
        // record after display was requested.
        for (int i = 0; i < 3; ++i) {
            yield return new WaitForSeconds(.25f);
            if (_matchRewardsRecord != null) {
                SingleWindow<EndOfMatchRewardsManager>.instance.Display(_matchRewardsRecord);
                _matchRewardsRecord = null;
                displayed = true;
                break;
            }
        }

        if (!displayed) {
            string _matchId = matchId;
            if (!matchId.IsNullOrEmpty()) {
                Debug.LogError("Couldn't get rewards from host; pulling rewards for match with id: " + matchId);
                // Asks for the match data under "match/" plus the id, with the reply going to
                // FailsafeResponseHandler and failures to FailsafeErrorHandler.
                yield return u.Server.Send<MatchResponse.GetDataV0>("match/" + _matchId, null, FailsafeResponseHandler, FailsafeErrorHandler);
            }
        }

        // Reset so a later match end cannot reuse this id.
        matchId = string.Empty;

        GameStateManager.ExitRoomFromMatchEnd();

        // If exiting has already left the Photon room, the client goes on to the pre-lobby.
        if (!PhotonNetwork.InRoom) {
            SingleMonoBehaviour<GameStateManager>.instance.ExitToPreLobby();
        }
    }

    void FailsafeResponseHandler(MatchResponse.GetDataV0 data) {
        InventoryManager.UpdateInventory();

        // With no summary or no rewards, the player is routed by mode: race, then playground, and
        // otherwise time trial.
        if (data.match.summary == null || data.match.summary.rewards.IsNullOrEmpty()) {
            if (NetworkManager.isRace) {
                SingleMonoBehaviour<GameStateManager>.instance.ExitToRace();
            }
            else if (NetworkManager.isPlayground) {
                SingleMonoBehaviour<GameStateManager>.instance.ExitToPlayground();
            }
            else {
                SingleMonoBehaviour<GameStateManager>.instance.ExitToTimeTrial();
            }

            Debug.LogError("No match summary is present to determine rewards!");
            return;
        }

        // Only the entry whose player equals the logged-in user's ugid is shown; if no entry
        // matches, the window is opened with null.
        foreach (var rewards in data.match.summary.rewards) {
            if (rewards.player == LoginManager.user.ugid) {
                SingleWindow<EndOfMatchRewardsManager>.instance.Display(rewards);
                return;
            }
        }

        Debug.LogError("Couldn't find match rewards!");
        SingleWindow<EndOfMatchRewardsManager>.instance.Display(null);
    }

    void FailsafeErrorHandler(ErrorMap errors) {
        Debug.LogError("Tried to claim rewards with bad match id!");
        SingleWindow<EndOfMatchRewardsManager>.instance.Display(null);
    }
}
#endregion
