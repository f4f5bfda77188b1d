/*
 * Behavior-tree leaf nodes for AI agents. Each node's DoEvaluate reads and writes a shared
 * BehaviorTreeContext by string keys and returns Success, Failure or Running. Query nodes such as
 * GetPlayersInRange, FilterClosestPlayer, GetAttacker and FindDistressedTurret publish keys
 * ("playersInRange", "targetPlayer", "targetTurret"), and action nodes read those keys, so the
 * query has to run earlier in the tree. Timed nodes store an end time under a key from Hash(),
 * return Running until Time.time passes it, then remove the key so the next run starts fresh.
 * ChargeAttack is a multi-tick state machine that keeps its per-run state in a
 * ChargeAttackInstanceData object in the context, moves the boss itself while charging, and sends
 * Photon RPCs to players, gizmos and its own view.
 */
using Photon.Pun;
using Sirenix.Serialization;
using u;
using UnityEngine;
using System.Collections.Generic;
using AI.Components;
using AI.Core;
using AI.Util;
using NUnit.Framework;
using Unity.Mathematics;
using Photon.Realtime;

namespace AI.Actions
{
    /// <summary>
    /// Winds up, charges toward a point predicted past the target, tacks players it collides with,
    /// pushes them off, and slams nearby enemies before starting a cooldown. Each tick advances at
    /// most one state. The node returns Running until the slam ends with Success or a check ends it
    /// with Failure. Both exits clear "targetPlayer" and the instance data, so the next run begins
    /// with a fresh wind-up.
    /// </summary>
    public class ChargeAttack : Node
    {
        /// <summary>
        /// Context key for the per-run ChargeAttackInstanceData. Its presence marks a run in
        /// progress, and Fail and Succeed both remove it.
        /// </summary>
        private const string AttackDataKey = "chargeAttackData";

        private static readonly int ChargeWindupAnim = Animator.StringToHash("chargePrep");
        private static readonly int ChargeAnim = Animator.StringToHash("chargeStart");
        private static readonly int PushAnim = Animator.StringToHash("chargePush");
        private static readonly int SlamAnim = Animator.StringToHash("groundSlam");
        private static readonly int ChargeFailed = Animator.StringToHash("chargeFail");

        /// <summary>
        /// Phases in the order the attack walks them, from WindingUpCharge to Slamming. None is
        /// only the initial value from CreateInstanceData, and DoChargeWindup replaces it on the
        /// same tick.
        /// </summary>
        public enum AttackState
        {
            WindingUpCharge = 0,
            Charging = 1,
            Untacking = 2,
            WindingUpSlam = 3,
            Slamming = 4,
            None = 5
        }

        /// <summary>
        /// Durations in seconds, measured against Time.time. Timeout caps Charging, PushTime caps
        /// Untacking, AttackDuration caps Slamming, and SlamTime is the damage offset inside it.
        /// CloseEnough is compared with a squared distance, so 2 stops the charge within about 1.41
        /// units of the point.
        /// </summary>
        private const float ChargeWindUpDuration = 2f;
        private const float PushTime = 1.1f;
        private const float SlamWindUpDuration = 1f;
        private const float FlashDuration = 0.3f;
        private const float AttackDuration = 2f;
        private const float SlamTime = 1f;
        private const float Cooldown = 3f;
        private const float Timeout = 5f;
        private const float CloseEnough = 2f;

        public ChargeAttack(string name) : base(name)
        {
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            // Every tick needs a target. Losing it ends the run through Fail, which also turns the
            // boss's rigidbody back to non-kinematic.
            if (!context.TryGet<PlayerOrAi>("targetPlayer", out var targetPlayer))
            {
                return Fail(context);
            }

            // The cooldown end time is stored under this node's Hash() key and written only on
            // success. A failed attempt therefore leaves no cooldown and may retry on the next
            // evaluation.
            string cooldownKey = Hash();
            if (context.TryGet<float>(cooldownKey, out float cooldownEndTime))
            {
                if (Time.time < cooldownEndTime)
                {
                    return Fail(context);
                }
            }

            Vector3 thisPosition = context.Source.transform.position;
            // On the first tick of a run the state is created and the wind-up starts at once, then
            // control falls through to the switch as WindingUpCharge. The ghost-or-dead check
            // below applies only to later ticks.
            if (!context.TryGet<ChargeAttackInstanceData>(AttackDataKey, out ChargeAttackInstanceData attackData))
            {
                attackData = CreateInstanceData();
                context.Set(AttackDataKey, attackData);
                DoChargeWindup(context, attackData);
            }
            else if (targetPlayer.isGhostOrDead)
            {
                // Plays the failure animation before Fail discards the run state.
                context.Source.SetAnimatorTrigger(ChargeFailed);
                return Fail(context);
            }
            
            AttackState attackState = attackData.State;
            Vector3 targetPosition = attackData.TargetPosition;
            switch (attackState)
            {
                case AttackState.WindingUpCharge:
                {
                    float time = Time.time;
                    // FlashTime is positive only until the flash fires, and setting it to -1 sends
                    // the flash RPC once per wind-up. With the 2 s wind-up and 0.3 s flash, it
                    // fires about 1.7 s after the wind-up starts.
                    if (attackData.FlashTime > 0 && time > attackData.FlashTime)
                    {
                        attackData.FlashTime = -1;
                        context.Source.photonView.RPC("RpcBossFlashFX", RpcTarget.All, false);
                    }
                    // time to charge
                    float elapsedTime = Time.time;
                    // The charge point is computed once, when the wind-up ends, and kept in
                    // TargetPosition for the whole charge. If ComputeTargetPosition rejects the
                    // point, the run fails without a cooldown.
                    if (elapsedTime > attackData.StateEndTime)
                    {
                        if (ComputeTargetPosition(context, targetPlayer, out Vector3 attackTargetPosition))
                        {
                            attackData.TargetPosition = attackTargetPosition;
                            DoCharge(context, attackData);
                        }
                        else
                        {
                            return Fail(context);
                        }
                    }

                    break;
                }
                case AttackState.Charging:
                {
                    // charge towards the target until we reach it or collide with a player
                    float endTime = attackData.StateEndTime;
                    // Reaching the point or passing the 5 s Timeout ends the charge and enters
                    // Untacking through DoSlamWindUp.
                    bool closeEnough = (targetPosition - thisPosition).sqrMagnitude < CloseEnough;
                    bool timeout = Time.time > endTime;
                    if (closeEnough || timeout)
                    {
                        DoSlamWindUp(context, attackData);
                    }
                    else
                    {
                        // if we collided with a player, tack them
                        var collisions = context.Collisions;
                        // context.Collisions holds player ids. A player inside a gizmo hits that
                        // gizmo, and HitGizmoPlayers plus LastHitGizmo keep the same player, or
                        // the gizmo just hit, from being hit again in this run. Any other living
                        // player is tacked, and TackPlayer ignores repeats.
                        int collisionCount = collisions.Count;
                        if (collisionCount > 0)
                        {
                            for (int i = 0; i < collisionCount; i++)
                            {
                                int playerId = collisions[i];
                                PlayerOrAi player = PlayerOrAi.GetFromPlayerId(playerId);
                                if (player == null || player.isDead || attackData.HitGizmoPlayers.Contains(playerId))
                                {
                                    continue;
                                }
                                
                                if (player.isInGizmo)
                                {
                                    Gizmo gizmo = player.GetGizmo();
                                    if (gizmo != null && gizmo != attackData.LastHitGizmo)
                                    {
                                        attackData.LastHitGizmo = gizmo;
                                        attackData.HitGizmoPlayers.Add(playerId); 
                                        HitGizmo(context, gizmo);
                                    }
                                }
                                else
                                {
                                    TackPlayer(context, player, attackData);    
                                }
                            }
                        }
                        
                        // this seems hacky, but it's needed for the charge to work properly.
                        // the ship charge works in a similar way to this but we have more control over this boi
                        float criticalDampingCoefficient = UGen.CritDampingKd(28f);
                        Vector3 currentVelocity = attackData.CurrentVelocity;
                        // A spring pulls the boss toward the target with stiffness 28 and a
                        // damping coefficient that UGen.CritDampingKd derives from 28. Velocity is
                        // updated first and the new velocity moves the transform. Example: from
                        // rest 10 units away with a 0.02 s step, acceleration is 280, velocity
                        // becomes 5.6 and the boss moves 0.112 units. Velocity persists across
                        // ticks in the instance data.
                        Vector3 velocityDelta = (targetPosition - thisPosition) * 28f;
                        Vector3 dampingForce = -currentVelocity * criticalDampingCoefficient;
                        Vector3 acceleration = velocityDelta + dampingForce;
                        Vector3 integratedVelocity = currentVelocity + acceleration * Time.deltaTime;
                        attackData.CurrentVelocity = integratedVelocity;
                        // Moves the transform directly, which works with the rigidbody that
                        // DoCharge made kinematic.
                        context.Source.tr.position += integratedVelocity * Time.deltaTime;
                    }
                    break;
                }
                case AttackState.Untacking:
                {
                    // UntackPhase 0, 1 and 2 each take one tick regardless of time. Phase 0 plays
                    // the push animation and sends the phase-1 RPCs, phase 1 sends the phase-2
                    // RPCs, and phase 2 makes the rigidbody non-kinematic again. At phase -1 the
                    // node waits until PushTime has elapsed since the charge ended, then resets
                    // the phase to 0 and starts the slam wind-up.
                    bool untackTimeout = Time.time > attackData.StateEndTime;
                    if (attackData.UntackPhase == 0)
                    {
                        // kick off the wind-up animation and enable client-side knockback
                        context.Source.SetAnimatorTrigger(PushAnim);
                        UntackPlayersPhase1(attackData);
                        ++attackData.UntackPhase;
                    }
                    else if (attackData.UntackPhase == 1)
                    {
                        // lift the players
                        UntackPlayersPhase2(attackData);
                        ++attackData.UntackPhase;
                    }
                    else if (attackData.UntackPhase > 1)
                    {
                        // disable our client-side authority force boi
                        context.Source.rb.isKinematic = false;
                        attackData.UntackPhase = -1;
                    }
                    else if (untackTimeout)
                    {
                        // run the destroooty (slam) code (it's a bit much in a single update tick)
                        attackData.UntackPhase = 0;
                        SetState(attackData, AttackState.WindingUpSlam, SlamWindUpDuration);    
                    }

                    break;
                }
                case AttackState.WindingUpSlam:
                {
                    // When the one-second slam wind-up is over, DoSlamAttackPhase1 enters Slamming
                    // and schedules the damage.
                    if (Time.time > attackData.StateEndTime)
                    {
                        // destroooty (?!)
                        DoSlamAttackPhase1(context, attackData);
                    }

                    break;
                }
                case AttackState.Slamming:
                {
                    // Slamming lasts 2 s, and damage is scheduled 1 s in. On finishing, the
                    // cooldown end is set 3 s ahead, so the node fails at its start for the next 3
                    // s.
                    if (Time.time > attackData.StateEndTime)
                    {
                        // we're done here. go to sleep
                        context.Set(cooldownKey, Time.time + Cooldown);
                        return Succeed(context);
                    }

                    // destroooty (do your best)
                    if (attackData.SlamTime > 0.0f && Time.time > attackData.SlamTime)
                    {
                        DoSlamAttackPhase2(context, attackData);
                    }

                    break;
                }
            }

            return NodeState.Running;
        }

        /// <summary>
        /// All phase timing goes through here. StateEndTime is an absolute Time.time, so each
        /// state's clock starts at the moment it is entered.
        /// </summary>
        private void SetState(ChargeAttackInstanceData attackData, AttackState state, float stateDuration)
        {
            attackData.State = state;
            attackData.StateEndTime = Time.time + stateDuration;
        }

        
        private void DoChargeWindup(BehaviorTreeContext context, ChargeAttackInstanceData attackData)
        {
            SetState(attackData, AttackState.WindingUpCharge, ChargeWindUpDuration);
            
            // enqueue our flash event
            attackData.FlashTime = attackData.StateEndTime - FlashDuration;
            context.Source.SetAnimatorTrigger(ChargeWindupAnim);
        }

        private void DoCharge(BehaviorTreeContext context, ChargeAttackInstanceData attackData)
        {
            SetState(attackData, AttackState.Charging, Timeout);
            
            // fire the animation, deactivate any server-side authority
            context.Source.SetAnimatorTrigger(ChargeAnim);
            // Kinematic while charging because the Charging case moves the transform itself. Fail,
            // Succeed and the last untack phase turn it back off.
            context.Source.rb.isKinematic = true;
        }

        private void DoSlamWindUp(BehaviorTreeContext context, ChargeAttackInstanceData attackData)
        {
            // Untacking is entered here, with PushTime as its time limit.
            context.Agent.ClearPath(); // one last time...
            SetState(attackData, AttackState.Untacking, PushTime);
        }

        private void DoSlamAttackPhase1(BehaviorTreeContext context, ChargeAttackInstanceData attackData)
        {
            SetState(attackData, AttackState.Slamming, AttackDuration);
            // Damage lands 1 s into the 2 s slam and is picked up by the Slamming case.
            attackData.SlamTime = Time.time + SlamTime;
            context.Source.SetAnimatorTrigger(SlamAnim);
        }

        private void DoSlamAttackPhase2(BehaviorTreeContext context, ChargeAttackInstanceData attackData)
        {
            attackData.SlamTime = -1;
            int viewId = context.Source.photonView.ViewID;
            var players = PlayerOrAi.all;
            Vector3 bossPosition = context.Source.tr.position;
            for (int i = 0, count = players.Count; i < count; i++)
            {
                PlayerOrAi player = players[i];
                // Damage is sent to the view owner of each living player on another team.
                // Because SlamTime is reset to -1 first, this runs once per slam.
                if (player.isGhostOrDead || Team.IsSameTeam(context.Source.team, player.team))
                {
                    continue;
                }

                // A squared distance above 100 means the player is more than 10 units from the
                // boss, so the player is skipped.
                if ((player.tr.position - bossPosition).sqrMagnitude > 100f) // this is how it's described in the GDD :)
                {
                    continue;
                }

                // deal damage, if the player is ungizmo'd or humanoid
                player.photonView.RPC("RpcBossSlamDamage", player.photonView.Owner, false, viewId);
            }

            // The slam effect goes to all clients once per slam, whether or not anyone was in
            // range.
            context.Source.photonView.RPC("RpcBossSlamFX", RpcTarget.All, false);
        }

        private void TackPlayer(BehaviorTreeContext context, PlayerOrAi player, ChargeAttackInstanceData attackData)
        {
            // TackedPlayers makes tacking happen once per player per run. The tack RPC goes only
            // to the player's view owner, and a PlayerCharacter also gets a stun RPC.
            if (attackData.TackedPlayers.Contains(player))
            {
                return;
            }
            
            int viewId = context.Source.photonView.ViewID;
            player.photonView.RPC("TackToBoss", player.photonView.Owner, false, viewId);
            attackData.TackedPlayers.Add(player);
            
            if (player is PlayerCharacter playerCharacter)
            {
                playerCharacter.photonView.RPC("RpcPlayerHitByBossStun", player.photonView.Owner, false, viewId);
            }
        }

        private void UntackPlayersPhase1(ChargeAttackInstanceData attackData)
        {
            // The count is read once before the loop. The list is kept after this pass because
            // phase 2 sends to the same players.
            for (int i = attackData.TackedPlayers.Count, j = 0; j < i; ++j)
            {
                PlayerOrAi player = attackData.TackedPlayers[j];
                player.photonView.RPC("UntackFromBossPhase1", player.photonView.Owner, true);
            }
        }

        private void UntackPlayersPhase2(ChargeAttackInstanceData attackData)
        {
            for (int i = attackData.TackedPlayers.Count, j = 0; j < i; ++j)
            {
                PlayerOrAi player = attackData.TackedPlayers[j];
                player.photonView.RPC("UntackFromBossPhase2", player.photonView.Owner, false);
            }

            // Clearing the list after the phase-2 RPCs leaves TackedPlayers empty for any later
            // tack.
            attackData.TackedPlayers.Clear();
        }

        private void HitGizmo(BehaviorTreeContext context, Gizmo gizmo)
        {
            Vector3 boomForce = Vector3.zero;
            int attackerID = context.Source.playerId; 
            // The force points from the boss's centre of mass toward the gizmo, tilted upward by
            // a quarter of its length, then scaled to 36.
            Vector3 force = gizmo.transform.position - context.Source.rb.worldCenterOfMass;
            force.y += force.magnitude * 0.25f;
            force.Normalize();
            force *= 36f;
            gizmo.photonView.RPC("RPCGizmoHitByMelee", RpcTarget.All, false, force, boomForce, attackerID, 100f, Team.teamIDInvalid);
        }
        
        /// <summary>
        /// Predicts the target 0.4 s ahead and aims 20 units beyond it, then shortens that point to
        /// a wall if one is in the way. Example: boss at the origin, target at (10,0,0) moving at
        /// (5,4,0). The y speed becomes 1, so the predicted point is (12,0.4,0). The sweep length
        /// is about 32, and the point is about (31.99,1.07,0).
        /// </summary>
        private bool ComputeTargetPosition(BehaviorTreeContext context, PlayerOrAi targetPlayer, 
            out Vector3 targetPosition)
        {
            Vector3 start = context.Source.tr.position;
            Vector3 srcTargetPosition = targetPlayer.tr.position;
            
            // just do a super crude velocity prediction and hope for the best
            Vector3 hc2t = srcTargetPosition - start;
            float velPredictTime = 0.4f;
            Vector3 targetVel = targetPlayer.rb.velocity;
            // Vertical velocity is scaled to a quarter, so a jumping target lifts the predicted
            // point less.
            targetVel.y *= 0.25f;
            Vector3 predictedPosition = srcTargetPosition + velPredictTime * targetVel;
            hc2t = predictedPosition - start;
            float chargeDist = hc2t.magnitude;
            hc2t.Normalize();
            // The sweep length grows by the same 20 units as the overshoot, so the cast covers the
            // full path to the aimed point.
            chargeDist += 20f;
            targetPosition = predictedPosition + hc2t * 20f;
            
            // then raycast to see if it hits a wall
            Vector3 bossUp = context.Source.tr.up;
            // A sphere of radius 0.5 is cast from 1.25 units along the boss's up axis against
            // no-path, playspace-bound and kinematic cube layers. A hit replaces the overshoot
            // point.
            if (Physics.SphereCast(start + bossUp * 1.25f, 0.5f, hc2t, out RaycastHit hit, chargeDist, Layer.noPathCubeMask | Layer.playspaceBoundMask | Layer.kinematicCubeMask))
            {
                // target our hit point
                float hitDist = hit.distance;
                // The point is backed off 0.5 along the surface normal, the cast radius, so the
                // boss stops short of the surface, and y is kept at 0 or above.
                Vector3 hitPoint = hit.point + hit.normal * 0.5f;
                hitPoint.y = Mathf.Max(hitPoint.y, 0.0f);
                if ((int) hitDist == 0 && hitPoint.AlmostEquals(Vector3.zero, 0.25f)) // will happen on the gate room for whatever reason
                {
                    return false;
                }
                
                targetPosition = hitPoint;
            }

            return true;
        }

        /// <summary>
        /// Fail and Succeed both discard the target and run data and turn the rigidbody back to
        /// non-kinematic. The cooldown is written only by the Slamming branch before it calls
        /// Succeed.
        /// </summary>
        private NodeState Fail(BehaviorTreeContext context)
        {
            context.Remove("targetPlayer");
            context.Remove(AttackDataKey);
            context.Source.rb.isKinematic = false;
            return NodeState.Failure;
        }

        private NodeState Succeed(BehaviorTreeContext context)
        {
            context.Remove("targetPlayer");
            context.Remove(AttackDataKey);
            context.Source.rb.isKinematic = false;
            return NodeState.Success;
        }

        
        
        /// <summary>
        /// SlamTime and FlashTime start at 0, which the &gt; 0 tests read as nothing scheduled
        /// until the state methods set them.
        /// </summary>
        private static ChargeAttackInstanceData CreateInstanceData()
        {
            return new ChargeAttackInstanceData()
            {
                TackedPlayers = new List<PlayerOrAi>(),
                HitGizmoPlayers = new List<int>(),
                StateEndTime = 0f, // 0 = no end state
                State = AttackState.None, // use this to distinguish between prep and charge phase
                UntackPhase = 0,
                CurrentVelocity = Vector3.zero
            };
        }
    }

    /// <summary>
    /// Per-run record stored in the context under "chargeAttackData". It is a class and so is held
    /// by reference, which means field changes made by ChargeAttack persist without setting the key
    /// again.
    /// </summary>
    public class ChargeAttackInstanceData
    {
        /// <summary>
        /// Tacked players, and ids of players whose gizmo has been hit, both gathered during
        /// Charging.
        /// </summary>
        public List<PlayerOrAi> TackedPlayers;
        public List<int> HitGizmoPlayers;
        /// <summary>
        /// Absolute Time.time values. A SlamTime or FlashTime of 0 or less means nothing is
        /// pending.
        /// </summary>
        public float StateEndTime;
        public float SlamTime;
        public float FlashTime;

        public ChargeAttack.AttackState State;
        public Vector3 TargetPosition;
        public Vector3 CurrentVelocity;
        /// <summary>
        /// Runs 0, 1, 2 on successive Untacking ticks, then -1 while the node waits for the untack
        /// time limit.
        /// </summary>
        public int UntackPhase;
        public Gizmo LastHitGizmo;
    }
    
    /// <summary>
    /// Succeeds, setting "leash" to true, when the agent is farther than the leash distance from
    /// "leashPosition". It fails when within range or when no leash position is stored, and it
    /// never sets "leash" back to false.
    /// </summary>
    public class CheckLeash : Node
    {
        [OdinSerialize] protected readonly float leashDistanceSq;

        public CheckLeash(string name, float leashDistance) : base(name)
        {
            // The distance is squared once here so each check compares squared distances without a
            // square root. A leash of 30 becomes 900.
            leashDistanceSq = leashDistance.Squared();
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            if (!context.TryGet<Vector3>("leashPosition", out Vector3 leashPosition))
            {
                return NodeState.Failure;
            }

            if (UGen.DistanceSquared(context.Source.tr.position, leashPosition) > leashDistanceSq)
            {
                context.Set("leash", true);
                return NodeState.Success;
            }

            return NodeState.Failure;
        }
    }

    /// <summary>
    /// Succeeds when the target is in projectile range or in attack range, checked in that order.
    /// Either one is enough, and a missing target fails.
    /// </summary>
    public class CheckTargetInRange : Node
    {
        public CheckTargetInRange(string name) : base(name)
        {
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            if (!context.TryGet<PlayerOrAi>("targetPlayer", out var player))
            {
                return NodeState.Failure;
            }

            if (context.Source.IsPlayerInProjectileAttackRange(player))
            {
                return NodeState.Success;
            }

            if (context.Source.IsPlayerInAttackRange(player))
            {
                return NodeState.Success;
            }

            return NodeState.Failure;
        }
    }

    /// <summary>
    /// The first evaluation stores time + delay under Hash() through GetOrSet, and later
    /// evaluations read that stored end. The key is removed on success so the next run starts a new
    /// wait. A delay of 0 or less succeeds on the first tick.
    /// </summary>
    public class Delay : Node, IInterruptibleNode
    {
        [OdinSerialize] protected float delay;

        public Delay(string name, float delay) : base(name)
        {
            this.delay = delay;
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            string key = Hash();
            float time = Time.time;
            float desiredEnd = context.GetOrSet(key, time + delay);
            if (time >= desiredEnd)
            {
                context.Remove(key);
                return NodeState.Success;
            }

            return NodeState.Running;
        }
    }

    /// <summary>
    /// The duration is drawn once per wait and kept under Hash(). With minDelay 1 and maxDelay 3, a
    /// draw of 2.2 keeps the node Running for about 2.2 s.
    /// </summary>
    public class RandomDelay : Node, IInterruptibleNode
    {
        [OdinSerialize] protected float minDelay;
        [OdinSerialize] protected float maxDelay;

        public RandomDelay(string name, float minDelay, float maxDelay) : base(name)
        {
            this.minDelay = minDelay;
            this.maxDelay = maxDelay;
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            string key = Hash();
            float time = Time.time;
            if (!context.TryGet<float>(key, out float desiredEnd))
            {
                float delay = Random.Range(minDelay, maxDelay);
                desiredEnd = time + delay;
                context.Set(key, desiredEnd);
            }

            if (time >= desiredEnd)
            {
                context.Remove(key);
                return NodeState.Success;
            }

            return NodeState.Running;
        }

        /// <summary>
        /// Dropping the key on interrupt means re-entering the node draws a new random delay.
        /// </summary>
        protected override void HandleInterrupt(BehaviorTreeContext context, string interrupt)
        {
            string key = Hash();
            context.Remove(key);
        }
    }

    /// <summary>
    /// CanSpawnTurret is consulted only when a deployment starts. Once the end time is stored, the
    /// node waits 5 s and then calls DeployTurret. The key is cleared on success and on interrupt.
    /// </summary>
    public class DeployPoisonTurret : Node, IInterruptibleNode
    {
        private const float DeployDuration = 5.0f;

        public DeployPoisonTurret(string name) : base(name)
        {
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            string key = Hash();
            if (!context.TryGet<float>(key, out float endTime))
            {
                if (!TurretController.CanSpawnTurret())
                {
                    return NodeState.Failure;
                }

                // start the deployment sequence
                endTime = Time.time + DeployDuration;
                context.Set(key, endTime);
            }

            if (Time.time >= endTime)
            {
                context.Source.DeployTurret();
                context.Remove(key);
                return NodeState.Success;
            }

            // wait until we're finished deploying this thing
            return NodeState.Running;
        }

        protected override void HandleInterrupt(BehaviorTreeContext context, string interrupt)
        {
            // Removes the "importantStuff" key as well as the pending end time, so a later run
            // starts a full 5 s deployment.
            context.Remove("importantStuff");
            context.Remove(Hash());
        }
    }

    public class Fly : Node
    {
        public Fly(string name) : base(name)
        {
        }

        /// <summary>
        /// Returns Failure on every evaluation.
        /// </summary>
        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            return NodeState.Failure;
        }
    }

    public class Liftoff : Node
    {
        public Liftoff(string name) : base(name)
        {
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            // The bool stored under Hash() records that Liftoff() was accepted. The key is left
            // set, so later evaluations skip the call and only poll IsAtCruisingAltitude,
            // returning Running until it is true.
            string key = Hash();
            if (!context.TryGet<bool>(key, out bool takingOff))
            {
                if (!context.Source.Liftoff())
                {
                    return NodeState.Failure;
                }

                context.Set(key, true);
            }

            if (context.Source.IsAtCruisingAltitude)
            {
                return NodeState.Success;
            }

            return NodeState.Running;
        }
    }

    /// <summary>
    /// Uses fixed context keys rather than Hash(). Starting an attack needs a target in attack
    /// range; DoFire is called once, the node stays Running for 0.5 s, and then it succeeds.
    /// </summary>
    public class GadgetAttack : Node
    {
        private const string AttackInProgress = "attackInProgress";
        private const string AttackEndTime = "attackEndTime";
        private const float AttackDuration = 0.5f;

        public GadgetAttack(string name) : base(name)
        {
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            // GetOrSet stores false on first use, so the flag key exists from the first
            // evaluation.
            if (!context.GetOrSet(AttackInProgress, false)) // start the attack sequence
            {
                if (!context.TryGet<PlayerOrAi>("targetPlayer", out var targetPlayer))
                {
                    return NodeState.Failure;
                }

                if (!context.Source.IsPlayerInAttackRange(targetPlayer))
                {
                    return NodeState.Failure;
                }

                context.Set(AttackInProgress, true);
                context.Set(AttackEndTime, Time.time + AttackDuration);
                context.Source.DoFire();
            }
            else // check for the end of the attack
            {
                // If the end time were missing, the default of 0 is already in the past, so the
                // attack would finish on this check.
                float attackEndTime = context.GetOrSet(AttackEndTime, 0.0f);
                if (Time.time > attackEndTime)
                {
                    context.Remove(AttackInProgress);
                    context.Remove(AttackEndTime);
                    // Clearing the target on success means another node must choose a target
                    // before the next attack.
                    context.Remove("targetPlayer");
                    return NodeState.Success;
                }
            }

            return NodeState.Running;
        }
    }

    /// <summary>
    /// Walks the turrets in list order and picks the first one not at max HP for which no other
    /// poison gardener is strictly closer. Equal distances go to this AI. It sets "targetTurret" on
    /// success and removes it on failure.
    /// </summary>
    public class FindDistressedTurret : Node
    {
        public FindDistressedTurret(string name) : base(name)
        {
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            List<TurretController> turrets = TurretController.allTurrets;
            if (turrets.Count == 0)
            {
                return NodeState.Failure;
            }

            TurretController targetTurret = null;
            int thisAiId = context.Source.id;
            // The pooled list is returned through Free before either result is returned.
            List<PlayerOrAi> otherGardeners = Pool<List<PlayerOrAi>>.Alloc();
            for (int i = 0, count = AIManager.allAis.Count; i < count; i++)
            {
                AgentController ai = AIManager.allAis[i];
                if (ai.AIType == AIType.PoisonGardener && ai.id != thisAiId)
                {
                    otherGardeners.Add(ai);
                }
            }
            
            int numTurrets = turrets.Count;
            int numGardeners = otherGardeners.Count;
            for (int i = 0; i < numTurrets; i++)
            {
                TurretController turret =  turrets[i];
                if (turret.isMaxHP)
                {
                    continue;
                }
                
                Vector3 turretPosition = turret.tr.position;
                float distanceSq = (turretPosition - context.Source.tr.position).sqrMagnitude;
                bool closestToMe = true;
                for (int j = 0; j < numGardeners; j++)
                {
                    PlayerOrAi gardener = otherGardeners[j];
                    if ((turretPosition - gardener.tr.position).sqrMagnitude < distanceSq)
                    {
                        closestToMe = false;
                        break;
                    }
                }

                if (closestToMe)
                {
                    targetTurret = turret;
                    break;
                }
            }
            
            otherGardeners.Free(1024);
            if (targetTurret != null)
            {
                context.Set("targetTurret", targetTurret);
                return NodeState.Success;
            }

            context.Remove("targetTurret");
            return NodeState.Failure;
        }
    }

    public class WaterTurret : Node, IInterruptibleNode
    {
        public WaterTurret(string name) : base(name)
        {
        }

        /// <summary>
        /// On the first tick a dead turret fails. Otherwise the stored start time marks watering in
        /// progress and StartWateringTurret goes to all clients. Later ticks succeed once the
        /// turret is at max HP or dead.
        /// </summary>
        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            if (!context.TryGet<TurretController>("targetTurret", out TurretController targetTurret))
            {
                return NodeState.Failure;
            }

            string key = Hash();
            float time = Time.time;
            if (!context.TryGet<float>(key, out float startTime))
            {
                if (targetTurret.isDead)
                {
                    return NodeState.Failure;
                }

                startTime = time;
                context.Set(key, startTime);
                context.Source.photonView.RPC("StartWateringTurret", RpcTarget.All, false, targetTurret.id);
            } else if (targetTurret.isMaxHP || targetTurret.isDead)
            {
                Complete(context);
                return NodeState.Success;
            }

            return NodeState.Running;
        }

        protected override void HandleInterrupt(BehaviorTreeContext context, string interrupt)
        {
            context.Remove("importantStuff");
            Complete(context);
        }

        /// <summary>
        /// Shared by success and interrupt, so any exit after watering started sends
        /// StopWateringTurret and clears the key.
        /// </summary>
        private void Complete(BehaviorTreeContext context)
        {
            context.Remove(Hash());
            context.Source.photonView.RPC("StopWateringTurret", RpcTarget.All, false);
        }
    }
    
    public class GetAttacker : Node
    {
        public GetAttacker(string name) : base(null)
        {
        }

        /// <summary>
        /// "lastHitBy" is removed before the lookup, so each recorded hit is consumed once even
        /// when no player matches the id. A match becomes "targetPlayer".
        /// </summary>
        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            if (!context.TryGet("lastHitBy", out int lastHitBy))
            {
                return NodeState.Failure;
            }
            
            context.Remove("lastHitBy");
            PlayerOrAi player = PlayerCharacter.GetPlayerFromPhotonPlayerId(lastHitBy);
            if (player == null)
            {
                return NodeState.Failure;
            }
            
            context.Set("targetPlayer", player);
            return NodeState.Success;
        }
    }

    public class GetClosestAmmo : Node
    {
        public GetClosestAmmo(string name) : base(name)
        {
        }

        /// <summary>
        /// Stores the GameObject of the closest ammo-pickup voxel that DestructionGameStateManager
        /// finds within scanRange of the agent. On failure "targetAmmo" is left as it was.
        /// </summary>
        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            if (DoGetClosestAmmo(context, out GameObject ammoGO))
            {
                context.Set("targetAmmo", ammoGO);
                return NodeState.Success;
            }

            return NodeState.Failure;
        }

        private bool DoGetClosestAmmo(BehaviorTreeContext context, out GameObject ammoGO)
        {
            // used to cache ammo voxels, but too much logic around
            // determining what we want to target, so just scan for them
            // every time, the server will be OK
            Vector3 thisPos = context.Source.transform.position;
            float scanRangeSq = context.Source.baseStats.scanRange;
            VoxelData ammoData = DestructionGameStateManager.FindClosestVoxelOfTypeInRange(VoxelType.ammoPickup, scanRangeSq, thisPos);
            if (ammoData == null)
            {
                ammoGO = null;
                return false;
            }

            ammoGO = ammoData.gameObject;
            return true;
        }
    }

    public class GetClosestBuff : Node
    {
        public GetClosestBuff(string name) : base(name)
        {
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            if (DoGetClosestBuff(context, out GameObject buffGO))
            {
                context.Set("targetBuff", buffGO);
                return NodeState.Success;
            }

            return NodeState.Failure;
        }

        /// <summary>
        /// Linear scan of Buff.all. A buff must be strictly closer than scanRange to count, and
        /// equal distances keep the earlier buff. With scanRange 20 the limit is 400, so a buff
        /// exactly 20 away is not chosen.
        /// </summary>
        private bool DoGetClosestBuff(BehaviorTreeContext context, out GameObject buffGO)
        {
            Vector3 selfPosition = context.Source.transform.position;
            float maxDistSq = context.Source.baseStats.scanRange.Squared();
            float closestDistSq = maxDistSq;
            GameObject closestBuff = null;
            var allBuffs = Buff.all;
            int size = allBuffs.Count;
            for (int i = 0; i < size; i++)
            {
                Buff buff = allBuffs[i];
                Vector3 buffPosition = buff.transform.position;
                float distSq = UGen.DistanceSquared(selfPosition, buffPosition);
                if (distSq > maxDistSq || distSq >= closestDistSq)
                {
                    continue;
                }

                closestDistSq = distSq;
                closestBuff = buff.gameObject;
            }

            if (closestBuff != null)
            {
                buffGO = closestBuff;
                return true;
            }

            buffGO = null;
            return false;
        }
    }

    public class GetNextWaypoint : Node
    {
        private bool HasFlagOrQuirkballOrKeepAway(BehaviorTreeContext context)
        {
            return SingletonPhotonMonoBehaviour<FlagHandler>.instance
                   && SingletonPhotonMonoBehaviour<FlagHandler>.instance.capturedMe == context.Source;
        }
        
        public GetNextWaypoint(string name) : base(name)
        {
        }

        /// <summary>
        /// Writes "targetWaypoint" only on success and leaves any earlier value in place on
        /// failure.
        /// </summary>
        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            if (DoGetNextWaypoint(context, out Vector3 waypointPosition))
            {
                context.Set("targetWaypoint", waypointPosition);
                return NodeState.Success;
            }

            return NodeState.Failure;
        }

        /// <summary>
        /// Checks in priority order: the closest bait position first, then the closest score pad
        /// when this agent carries the flag and the game has not ended. Otherwise it returns false
        /// with Vector3.zero.
        /// </summary>
        private bool DoGetNextWaypoint(BehaviorTreeContext context, out Vector3 waypointPosition)
        {
            // determine where we should go
            Vector3 selfPosition = context.Source.transform.position;
            
            if (BaitGunBullet.bait.Count > 0)
            {
                waypointPosition = BaitGunBullet.bait.SelectClosest(selfPosition).transform.position;
                return true;
            }

            if (HasFlagOrQuirkballOrKeepAway(context) && !ScoreManager.hasGameEnded)
            {
                // go to the closest scoring pad
                GameObject[] validPads = ScoreManager.GetScorePads();
                int numPads = validPads.Length;
                // NUnit assertion that at least one score pad exists. closestPad stays null only
                // when the array is empty.
                Assert.IsTrue(numPads != 0);
                float closestDistSq = float.MaxValue;
                GameObject closestPad = null;
                for (int i = 0; i < numPads; i++)
                {
                    GameObject pad = validPads[i];
                    float distSq = UGen.DistanceSquared(selfPosition, pad.transform.position);
                    if (distSq < closestDistSq)
                    {
                        closestDistSq = distSq;
                        closestPad = pad;
                    }
                }
                
                if (closestPad != null)
                {
                    waypointPosition = closestPad.transform.position;
                    return true;
                }
            }

            waypointPosition = Vector3.zero;
            return false;
        }
    }

    /// <summary>
    /// Filters PlayerCharacter.allPlayers. A player must be alive and visible, within scan range on
    /// the ground plane, in line of sight, outside the OneWaySphere, and inside the view cone when
    /// one is configured. Each success stores a new list, and failure removes the key so no earlier
    /// list is read.
    /// </summary>
    public class GetPlayersInRange : Node
    {
        
        public GetPlayersInRange(string name) : base(name)
        {
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            if (DoGetPlayersInRange(context, out List<PlayerOrAi> players))
            {
                context.Set("playersInRange", players);
                return NodeState.Success;
            }

            context.Remove("playersInRange");
            return NodeState.Failure;
        }

        private bool DoGetPlayersInRange(BehaviorTreeContext context, out List<PlayerOrAi> players)
        {
            players = null;
            OneWaySphere oneWaySphere = SingleMonoBehaviour<OneWaySphere>.instance;
            Vector3 selfPosition = context.Source.transform.position;
            float maxPlayerDistanceSq = context.Source.baseStats.scanRange.Squared();
            for (int i = 0, count = PlayerCharacter.allPlayers.Count; i < count; i++)
            {
                PlayerCharacter player = PlayerCharacter.allPlayers[i];
                if (player.isGhostOrDead || player.isInvisible)
                {
                    continue;
                }
                
                Vector3 playerPosition = player.tr.position;
                // XZ distance ignores height, so players above or below still count if they are
                // horizontally in range.
                if (UGen.DistanceSquaredXZ(selfPosition, playerPosition) > maxPlayerDistanceSq)
                {
                    continue;
                }

                Vector3 bossUp = context.Source.tr.up;
                Vector3 selfToPlayerDir = playerPosition - selfPosition;
                selfToPlayerDir.Normalize();
                const int layerMask = Layer.dynamicCubeMask | Layer.noPathCubeMask | Layer.kinematicCubeMask;
                // The ray starts one unit along the boss's up axis. A hit on the dynamic, no-path
                // or kinematic cube layers blocks sight unless the collider belongs to a gizmo.
                if (Physics.Raycast(selfPosition + bossUp, selfToPlayerDir, out RaycastHit hit, maxPlayerDistanceSq, layerMask)
                    && Gizmo.Get(hit.collider.transform) == null)
                {
                    // the view is blocked by something that isn't a gizmo
                    continue;
                }

                if (oneWaySphere != null)
                {
                    Vector3 origin = oneWaySphere.centerPos;
                    float radiusSq = oneWaySphere.squaredExtendedMag;
                    // Players within the OneWaySphere's squared extended radius of its centre are
                    // excluded.
                    if ((origin - playerPosition).sqrMagnitude <= radiusSq)
                    {
                        continue;
                    }
                }

                if (context.Source.baseStats.hasViewCone)
                {
                    float viewConeAngle = context.Source.baseStats.viewConeAngle;
                    Vector3 toPlayerDir = playerPosition - selfPosition;
                    toPlayerDir.Normalize();
                    float dirDot = UGen.Dot(toPlayerDir, context.Source.transform.forward);
                    // Cones of 90 degrees or less reject any player behind the agent. The angle
                    // from acos of the dot is then compared with half the cone. With a cone of
                    // 120, a player at 45 degrees passes and one at 70 degrees does not.
                    if (viewConeAngle <= 90 && dirDot < 0.0f)
                    {
                        continue;
                    }

                    float toPlayerAngle = math.degrees(math.acos(dirDot));
                    if (toPlayerAngle > (viewConeAngle * 0.5f))
                    {
                        continue;
                    }
                }

                // The list is created only when the first player passes, so a null list, and
                // failure, means no player passed.
                players ??= new List<PlayerOrAi>();
                players.Add(player);

            }

            return players != null;
        }
    }

    public class FilterClosestPlayer : Node
    {
        public FilterClosestPlayer(string name) : base(name)
        {
        }

        /// <summary>
        /// Picks the nearest living, visible player from "playersInRange", rechecking state because
        /// the list may have been built on an earlier tick. It uses full 3D distance, unlike the XZ
        /// range filter, and the strict &lt; keeps the first of equally close players.
        /// "targetPlayer" is removed when none qualifies.
        /// </summary>
        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            if (!context.TryGet<List<PlayerOrAi>>("playersInRange", out var players))
            {
                return NodeState.Failure;
            }
            
            if (DoGetClosestPlayer(context, players, out PlayerOrAi targetPlayer))
            {
                context.Set("targetPlayer", targetPlayer);
                return NodeState.Success;
            }

            context.Remove("targetPlayer");
            return NodeState.Failure;
        }

        private bool DoGetClosestPlayer(BehaviorTreeContext context, List<PlayerOrAi> players, out PlayerOrAi targetPlayer)
        {
            Vector3 thisPosition = context.Source.transform.position;
            float closestDistSq = float.MaxValue;
            PlayerOrAi closestPlayer = null;
            for (int i = 0, count = players.Count; i < count; i++)
            {
                PlayerOrAi player = players[i];
                if (player.isGhostOrDead || player.isInvisible)
                {
                    continue;
                }
                
                Vector3 playerPosition = player.tr.position;
                float distSq = UGen.DistanceSquared(thisPosition, playerPosition);
                if (distSq >= closestDistSq)
                {
                    continue;
                }

                closestDistSq = distSq;
                closestPlayer = player;
            }
            
            targetPlayer = closestPlayer;
            return closestPlayer != null;
        }
    }
}
