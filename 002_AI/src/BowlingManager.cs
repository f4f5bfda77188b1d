/*
 * Runs a bowling lane as a single coroutine. It waits for pins to exist, records where every pin
 * and ball starts, then checks about once a second whether all pins are down and where the balls
 * are. It announces strikes and spares and records stats for the local player. When no ball is in
 * play, or pins have stayed down for three checks, it puts everything back at its recorded start.
 * After ten resets (unless in the pre-lobby) it reports the team with the most points as the
 * winner.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UI.Systems.Social.Chat.Data;
using static ProgressionDataManager;
using Photon.Pun;

public class BowlingManager : MonoBehaviour
{
    public int lane;
    
    /// <summary>
    /// Per-ball state, kept at the same index as the ball in bowlingBalls. A pickupTime of 0 means
    /// the ball has not yet been seen away from its start.
    /// </summary>
    private class BowlingBallRecord
    {        
        public Vector3 initialPosition;
        public float pickupTime;
    }

    private List<GameObject> bowlingPins;
    private List<GameObject> bowlingBalls;
    private Vector3[] initialPinPositions;
    private BowlingBallRecord[] bowlingBallRecords;

    void Start()
    {
        StartCoroutine(DoBowling());
    }

    /// <summary>
    /// Accepts every object, so the selections below take every tagged pin and ball in the scene.
    /// </summary>
    bool IsInLane(GameObject go)
    {
        return true;
    }
    IEnumerator DoBowling()
    {
        // Delays the first tag search by one frame.
        yield return null;

        int frames = 0;
        int successCounter = 0;

        // Polls every 0.5 s until at least one pin is found, so the later code never works on an
        // empty pin list.
        while (true)
        {
            bowlingPins = UGen.SelectSome(GameObject.FindGameObjectsWithTag("BowlingPin"), IsInLane);
            if (bowlingPins.Count > 0)
            {
                break;
            }
            yield return new WaitForSeconds(0.5f);
        }
        
        //find the current center of bowling pins on this lane
        transform.position = UGen.GetCenter(bowlingPins);

        //record initial pin positions
        initialPinPositions = new Vector3[bowlingPins.Count];
        for (int i = 0; i < bowlingPins.Count; i++)
        {
            initialPinPositions[i] = bowlingPins[i].transform.position;
        }

        //find bowling balls and record their positions
        bowlingBalls = UGen.SelectSome(GameObject.FindGameObjectsWithTag("BowlingBall"), IsInLane);
        // Records are filled in the same order as bowlingBalls, and the rest of the code depends
        // on the two staying index-aligned.
        bowlingBallRecords = new BowlingBallRecord[bowlingBalls.Count];
        for(int i = 0; i < bowlingBalls.Count; i++)
        {
            bowlingBallRecords[i] = new BowlingBallRecord();
            bowlingBallRecords[i].initialPosition = bowlingBalls[i].transform.position;
            bowlingBallRecords[i].pickupTime = 0;
        }        

        while (true)
        {
            // Each check happens after a random wait of 0.875 to 1.25 s.
            yield return new WaitForSeconds(Random.Range(0.875f, 1.25f));

            //check which bowling balls are still near their starting position
            int numMovedBalls = 0;
            int numHeldBalls = 0;
            int numUnattendedBalls = 0;
            int ballCounter = 0;
            foreach (GameObject go in bowlingBalls)
            {
                BowlingBallRecord bbr = bowlingBallRecords[ballCounter];                
                // Despite its name, numMovedBalls counts balls still within 8 units of their
                // start, which is a ball resting on the rack.
                if (UGen.Distance(go.transform.position, bbr.initialPosition) <= 8.0f)
                {
                    numMovedBalls++;
                }
                else
                {
                    if (bbr.pickupTime == 0)
                    {
                        //this ball was just picked up, keep track of it                        
                        bbr.pickupTime = Time.time;
                    }

                    // A ball away from its start counts as held for 10 s after it left. After that
                    // it counts as unattended.
                    if (Time.time < (bbr.pickupTime + 10.0f))
                    {
                        //still going to try this frame
                        numHeldBalls++;
                    }
                    else
                    {
                        numUnattendedBalls++;
                    }
                }
                ballCounter++;
            }

            //check if all pins are down
            CountUpAndDownPins(bowlingPins, out int pinsUp, out int pinsDown);
            if (pinsUp == 0)
            {
                // Announces only on the first check that finds all pins down (successCounter 0),
                // and only when fewer than two balls are at their start. For example, with one
                // ball on the rack and one rolled away, numMovedBalls is 1 and a strike is shown.
                // With none on the rack it is a spare.
                if (successCounter == 0 && numMovedBalls < 2)
                {
                    bool strike = numMovedBalls > 0;
                    string strikeOrSpare = strike ? "Strike!" : "Spare!";
                    FloatingText.Create(strikeOrSpare, strike ? Color.green : Color.red, transform.position);
                    MasterAudio.PlaySoundAndForget("matchStart");
                    bool anyBallHitByLocalPlayer = false;
                    foreach(GameObject ballGo in bowlingBalls)
                    {
                        // Credits the result if any ball's lastHitBy matches the local player's
                        // Photon actor number.
                        if(ballGo.GetComponent<VoxelData>().lastHitBy == PhotonNetwork.LocalPlayer.ActorNumber)
                        {
                            anyBallHitByLocalPlayer = true;
                            break;
                        }
                    }

                    if (anyBallHitByLocalPlayer)
                    {
                        u.SocialServer.Send(new ChatMessageData(UI.Systems.Social.Chat.Chat.chatIdCommons, 0,
                            LoginManager.UniqueID(), "*SPECIALMESSAGE*" + LoginManager.player.name + " got a " + strikeOrSpare,
                            null, null, false, System.DateTime.UtcNow, false, 255));
                    }

                    //log strike statistic
                    if (anyBallHitByLocalPlayer)
                    {
                        if (strike)
                        {
                            SyncAggregateMetricWithServer(ProgressionMetric.BowlingStrikesPerformed, 1);
                            UGen.GALogEvent("BowlingStrikes", AnalyticsEventFlags.None);
                        }
                        else
                        {
                            SyncAggregateMetricWithServer(ProgressionMetric.BowlingSparesPerformed, 1);
                        }
                    }
                }
                // Counts consecutive checks with every pin down. Any check with a standing pin
                // sets it back to 0.
                successCounter++;
            }
            else
            {
                successCounter = 0;
            }
                    
            // Skips the reset while a ball is at its start or recently picked up, unless pins have
            // been down for three checks in a row. So the reset happens either when every ball is
            // unattended, or at the third all-down check.
            if (numMovedBalls > 0 || numHeldBalls > 0)
            {
                if (successCounter < 3)
                {
                    continue;
                }
            }

            // check if local player hit any ball
            bool localBallHit = false;
            foreach(var ballGo in bowlingBalls)
            {
                if(ballGo.GetComponent<VoxelData>().lastHitBy == PhotonNetwork.LocalPlayer.ActorNumber)
                {
                    localBallHit = true;
                }
            }
            
            if (localBallHit)
            {
                // Reports pinsDown from this check and counts one completed game for the local
                // player.
                BellaRenAnalytics.Dispatch(BellaRenAnalytics.Trigger.PlaysBowling, pinsDown);
                //log a match of bowling
                SyncAggregateMetricWithServer(ProgressionMetric.BowlingGamesCompleted, 1);
            }

            // Cleared so the next round can announce again.
            successCounter = 0;

            ResetPinsAndBalls();

            frames++;
            // In the pre-lobby the lane cycles with no limit. Otherwise the match ends after the
            // tenth reset.
            if (!NetworkManager.isPreLobby)
            {
                if(frames == 10)
                {
                    break;
                }                
            }
        }

        // we have a winner! pick the team with the most points
        byte winningTeam = 0;
        int max = -1;
        // Scans teams 0 to 3. The strict comparison makes a tie go to the lower team index.
        for (byte i = 0; i < 4; ++i)
        {
            if(ScoreManager.teamPoints[i] > max)
            {
                max = ScoreManager.teamPoints[i];
                winningTeam = i;
            }
        }

        // find any player on this team and report the game as finished through them
        PlayerOrAi drawPlayer = PlayerOrAi.all.Find(u => u.team == winningTeam);
        // The finish is reported only if some player or AI on the winning team is found.
        if(drawPlayer)
            drawPlayer.CmdFinished(FinishedSelection.teamWon);
    }

    /// <summary>
    /// Puts every ball and pin back at its recorded position with no rotation. Missing rigidbodies
    /// are created through MakeRb, and velocity and angular velocity are zeroed so objects don't
    /// keep moving after the reset.
    /// </summary>
    void ResetPinsAndBalls()
    {
        //reset bowling ball
        int ballCounter = 0;
        foreach (GameObject go in bowlingBalls)
        {
            BowlingBallRecord bbr = bowlingBallRecords[ballCounter];
            go.transform.position = bbr.initialPosition;
            bbr.pickupTime = 0;
            go.transform.rotation = Quaternion.identity;
            VoxelData vd = go.GetComponent<VoxelData>();
            Rigidbody rb = vd.rb;
            if (vd.rb == null)
            {
                vd.MakeRb();
                rb = vd.rb;
            }
            if (rb)
            {
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }
            ballCounter++;
        }

        //reset pins
        int pinCounter = 0;
        foreach (GameObject go in bowlingPins)
        {
            go.transform.position = initialPinPositions[pinCounter];
            go.transform.rotation = Quaternion.identity;
            VoxelData vd = go.GetComponent<VoxelData>();
            Rigidbody rb = vd.rb;
            if(vd.rb == null)
            {
                vd.MakeRb();
                rb = vd.rb;
            }
            if (rb)
            {
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }
            pinCounter++;
        }
    }

    public static void CountUpAndDownPins(IEnumerable<GameObject> pins, out int upPins, out int downPins)
    {
        upPins = 0;
        downPins = 0;
        foreach (GameObject go in pins)
        {
            // A pin counts as up when its local up axis has a world Y above 0.875, which means
            // tilted less than about 29 degrees from vertical. Everything else, including a pin
            // only leaning, counts as down.
            if (go.transform.up.y > 0.875f)
            {
                upPins++;
            }
            else
            {
                downPins++;
            }
        }
    }
}
