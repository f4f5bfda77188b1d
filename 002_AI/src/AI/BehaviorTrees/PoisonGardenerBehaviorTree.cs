/*
 * Builds the KriosPoison gardener tree. A lookout sequence, serviced every 0.25 seconds, clears
 * the hitOneWaySphere flag with an interrupt and looks for a distressed turret. On a WasAttacked
 * event it raises an interrupt, but only while importantStuff is set. The logic selector waters a
 * found targetTurret; otherwise it walks to a random point and deploys a poison turret. The
 * importantStuff flag brackets the watering and deploying steps, so an attack raises an interrupt
 * only during those steps.
 */
using System.Collections.Generic;
using AI.Actions;
using AI.Core;
using AI.Core.Attributes;
using AI.Components;

namespace AI.BehaviorTrees
{
    /// <summary>
    /// Registers this definition as PoisonGardener for the KriosPoison faction.
    /// </summary>
    [BehaviorTree("PoisonGardener", Factions.KriosPoison)]
    public class PoisonGardenerBehaviorTree : IBehaviorTreeDefinition
    {
        /// <summary>
        /// Returns a new tree on each call.
        /// </summary>
        public Node Create()
        {
            // Each branch clears importantStuff after its work, and the last selector entry clears
            // it again, so the flag is also cleared when an earlier branch fails after setting it.
            // targetTurret is unset after watering so the lookout can pick another turret.
            return new ServiceNode("PoisonGardener", 0.25f, new SequenceNode("LookoutService", new List<Node>
                {
                    new InverterNode("HitOneWaySphere?Inverter", 
                        new BlackboardConditionNode<bool>("HitOneWaySphere?", "hitOneWaySphere", Operator.IsSet, 
                            new SequenceNode("HitSphereInterruptSequence", new List<Node>
                            {
                                new UnsetBlackboardProperty("UnsetHitOneWaySphere", "hitOneWaySphere"),
                                new SetInterrupt("HitSphereInterrupt"),
                            }))),
                    new InverterNode("WasAttacked?Inverter", 
                        new EventConditionNode("WasAttacked?", BehaviorTreeEvent.WasAttacked,
                            new SequenceNode("WasAttackedSequence", new List<Node>
                            {
                                new BlackboardConditionNode<bool>("DoingImportantStuff?", "importantStuff", Operator.IsSet,
                                    new SetInterrupt("WasAttackedInterrupt"))
                            }))),
                    new FindDistressedTurret("FindDistressedTurret"),
                }), //Gets serviced every 0.25f seconds to set any of the blackboard variables we want to go in the logic state
                
                new SelectorNode("GardenerLogic", new List<Node>
                {
                    new BlackboardConditionNode<TurretController>("FoundDistressedTurret?", "targetTurret", Operator.IsSet, 
                        new SequenceNode("WaterTurretSequence", new List<Node>
                        {
                            new SetMoveTargetToTurret("SetMoveTarget"),
                            new Move("MoveToTurret"),
                            new SetBlackboardProperty<bool>("SetIsDoingImportantStuff", "importantStuff", true),
                            new WaterTurret("WaterTurret"),
                            new UnsetBlackboardProperty("WateringComplete", "targetTurret"),
                            new UnsetBlackboardProperty("ImportantStuffComplete", "importantStuff")
                        })),
                    
                    new SequenceNode("FindNewPatrolPoint", new List<Node>
                    {
                        new GetRandomDestination("GetPatrolPosition"),
                        new SetMoveTargetToWaypoint("SetMoveTargetToPatrolPosition"),
                        new Move("MoveToPatrolPosition"),
                        new SetBlackboardProperty<bool>("SetIsDoingImportantStuff", "importantStuff", true),
                        new DeployPoisonTurret("DeployTurret"),
                        new UnsetBlackboardProperty("ImportantStuffComplete", "importantStuff")
                    }),
                    
                    new UnsetBlackboardProperty("ImportantStuffComplete", "importantStuff")
                }));
        }
    }
}
