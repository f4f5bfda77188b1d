/*
 * Runs a swoop over several ticks as a state machine held in instance data keyed by Hash(). The
 * agent lifts to a point 5 units above the target along the target's up vector and hovers for a
 * random 1 to 3 seconds. It then dives at the target's ground point with a higher acceleration
 * gain and finishes once its height is at or below 1. Wind immunity and the flight controller
 * settings changed along the way are restored in Complete.
 */
using AI.Components;
using AI.Core;
using Photon.Pun;
using u;
using UnityEngine;

namespace AI.Actions
{
    public class SwoopAttack : Node
    {
        /// <summary>
        /// Context flag set from the start of the dive until Complete removes it.
        /// </summary>
        public const string SwoopKey = "swoopAttackSwooping";
        private const float MinHoverTime = 1f;
        private const float MaxHoverTime = 3f;
        private const float Kd = 2f;
        private const string CoolDownKey = "swoopAttackCooldown";
        private const float CooldownDuration = 3f;
        
        public enum AttackState
        {
            None,
            Liftoff,
            HoverOverTarget,
            Swoop,
            Complete
        }
        
        public SwoopAttack(string name) : base(name)
        {
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            if (!context.TryGet("targetPlayer", out PlayerOrAi targetPlayer))
            {
                return NodeState.Failure;
            }

            // Instance data is stored under Hash(), so a swoop in progress survives between ticks.
            var key = Hash();
            if (!context.TryGet(key, out SwoopAttackInstanceData attackData))
            {
                attackData = CreateInstanceData();
                context.Set(key, attackData);
            }
            
            // Do we start eval-ing the swoop? Do we continue?
            var state = attackData.State;
            switch (state)
            {
                // The first tick only sets up liftoff and returns Running; the move toward the
                // point happens on later ticks.
                case AttackState.None:
                {
                    // Wind immunity stays on through every state until Complete turns it off.
                    context.Source.immuneToWind = true;
                    var up = targetPlayer.tr.up;
                    // A player at (10, 0, 5) with up (0, 1, 0) gives a liftoff point of (10, 5,
                    // 5).
                    var targetPosition = targetPlayer.tr.position + up * 5;
                    context.Agent.ClearPath();
                    // ClearPath followed by SetTargetNoPath gives the agent a direct target with
                    // no computed path.
                    context.Agent.SetTargetNoPath(targetPosition);
                    
                    attackData.TargetPositon = targetPosition;
                    attackData.State = AttackState.Liftoff;
                    break;
                }
                case AttackState.Liftoff:
                    // Once we have reached our liftoff position...
                    if (IsAtTarget(context, attackData))
                    {
                        // Begin the hover.
                        var hoverTime = Random.Range(MinHoverTime, MaxHoverTime);
                        // With Time.time at 20 and a roll of 2.4, hovering lasts until 22.4.
                        attackData.HoverEndTime = Time.time + hoverTime;
                        attackData.State = AttackState.HoverOverTarget;
                    }

                    break;
                case AttackState.HoverOverTarget:
                    if (Time.time >= attackData.HoverEndTime)
                    {
                        var agentFlight = context.Agent as AgentFlightController;
                        // Only an AgentFlightController can dive, and any other agent returns
                        // Failure here.
                        if (agentFlight == null)
                        {
                            return NodeState.Failure;
                        }

                        // The current gain is saved so that Complete can put it back after the
                        // dive's value of 4.
                        attackData.PreviousAccelerationKd = agentFlight.accelerationKd;
                        // Setting y to 0 aims the dive at ground level below the liftoff point,
                        // not at where the player is now.
                        attackData.TargetPositon.y = 0;

                        attackData.State = AttackState.Swoop;
                        agentFlight.accelerationKd = 4;
                        agentFlight.SetWantsGround(true);
                        context.Agent.ClearPath();
                        context.Agent.SetTargetNoPath(attackData.TargetPositon);
                        context.Set(SwoopKey, true);
                    }

                    break;
                case AttackState.Swoop:
                    // The swoop ends on height alone, so an agent at y 0.8 completes even if it is
                    // far from the dive target.
                    if (context.Source.tr.position.y <= 1)
                    {
                        attackData.State = AttackState.Complete;
                    }
                    break;
                // Complete runs one tick after it is set, because the Swoop case breaks and
                // returns Running first.
                case AttackState.Complete:
                {
                    context.Remove(key);
                    context.Remove(SwoopKey);
                    context.Source.immuneToWind = false;
                    var agentFlight = context.Agent as AgentFlightController;
                    agentFlight.SetWantsGround(false);
                    agentFlight.accelerationKd = attackData.PreviousAccelerationKd;
                    context.Agent.ClearPath();
                    return NodeState.Success;
                }
            }
            
            // Every state except Complete returns Running, so the tree evaluates this node again
            // on the next tick.
            return NodeState.Running;
        }

        private SwoopAttackInstanceData CreateInstanceData()
        {
            return new SwoopAttackInstanceData
            {
                State = AttackState.None,
            };
        }

        private bool IsAtTarget(BehaviorTreeContext context, SwoopAttackInstanceData attackData)
        {
            // Return if we are within a certain distance of the target position. 
            var position = context.Source.tr.position;
            
            // A squared threshold of 4 means within 2 units in 3D, height included.
            return UGen.DistanceSquared(attackData.TargetPositon, position) <= 4f;
        }

        private void SetControllerGains(BehaviorTreeContext context, float kp, float ki, float kd)
        {
            var agentFlight = context.Agent as AgentFlightController;
            if (agentFlight == null)
            {
                return;
            }

            agentFlight.ConfigureVelocityController(kp, ki, kd, false);
        }
    }
}
