/*
 * Extension methods that query the global PlayerCharacter.allPlayers list relative to an agent's
 * transform position. They find the closest player, test whether a given player is closest, or
 * collect players within a radius or a min/max band taken from the agent's baseStats. Every query
 * works on squared distances, and only entries of PlayerCharacter.allPlayers are ever returned or
 * added, even where the list type is PlayerOrAi. The list overloads append to the caller's list
 * and return how many entries they added.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AI.Util {
    public static class AgentExtensions {
        public static PlayerCharacter GetClosestPlayer(this PlayerOrAi agent) {
            List<PlayerCharacter> targetPlayers = PlayerCharacter.allPlayers;
            int playerCount = targetPlayers.Count;

            // Performance optimization.
            if (playerCount == 1) {
                // With exactly one player it is returned without a distance check. With none, the
                // loop never runs and the result is null.
                return targetPlayers[0];
            }

            PlayerCharacter closestPlayer = null;
            float closestDistance = float.MaxValue;
            Vector3 agentPosition = agent.tr.position;

            for (int i = 0; i < playerCount; i++) {
                PlayerCharacter player = targetPlayers[i];

                // We can use sqrMagnitude as an optimization to avoid sqrt calculation here. 
                float sqrMagnitude = (player.tr.position - agentPosition).sqrMagnitude;
                // A strict comparison keeps the earlier player on a tie in distance.
                if (sqrMagnitude < closestDistance) {
                    closestDistance = sqrMagnitude;
                    closestPlayer = player;
                }
            }

            return closestPlayer;
        }

        // Returns whether player is the closest player relative to this agent.
        public static bool IsClosestPlayer(this PlayerOrAi agent, PlayerCharacter player, int skipOwner) {
            List<PlayerCharacter> targetPlayers = PlayerCharacter.allPlayers;
            int playerCount = targetPlayers.Count;
            
            // Performance optimization.
            if (playerCount == 1) {
                // Returns true with a single player even when the given player is not that one.
                return true;
            }
            
            Vector3 agentPosition = agent.tr.position;
            float sqrDistance = (player.tr.position - agentPosition).sqrMagnitude;
            
            for (int i = 0; i < playerCount; i++) {
                PlayerCharacter comparePlayer = targetPlayers[i];
                // The candidate itself and every player owned by skipOwner are left out of the
                // comparison.
                if (comparePlayer == player || comparePlayer.photonView.ownerId == skipOwner) {
                    continue;
                }
                
                // We can use sqrMagnitude as an optimization to avoid sqrt calculation here.
                float shouldBeSqrMax = (comparePlayer.tr.position - agentPosition).sqrMagnitude;
                // Equal distance still counts as closest. Players at squared distances 25 and 25
                // both pass, while any other player at 24 makes the method return false.
                bool isClosestPlayer = shouldBeSqrMax >= sqrDistance;

                if (!isClosestPlayer) {
                    return false;
                }
            }
            
            return true;
        }

        public static int GetPlayersInRange(this AgentController agent, float range, ref List<PlayerOrAi> targetPlayers) {
            
            float rangeSqr = u.FloatN.Squared(range);
            Vector3 agentPosition = agent.tr.position;
            List<PlayerCharacter> allPlayers = PlayerCharacter.allPlayers;
            int playerCount = allPlayers.Count;
            int playersInRange = 0;

            for (int i = 0; i < playerCount; i++) {

                PlayerCharacter targetPlayer = allPlayers[i];
                Vector3 targetPosition = targetPlayer.tr.position;

                // Only distances strictly greater than the range are skipped, so a player exactly
                // at the range is included.
                if ((targetPosition - agentPosition).sqrMagnitude > rangeSqr) {
                    continue;
                }

                // Entries are appended without clearing the list, so the returned count can be
                // smaller than targetPlayers.Count.
                targetPlayers.Add(targetPlayer);
                playersInRange++;
            }

            return playersInRange;
        }

        public static List<PlayerOrAi> GetPlayersInScanRange(this AgentController agent) {
            // Each call allocates a new list; the ref overload lets callers reuse one instead.
            var targetPossibilities = new List<PlayerOrAi>();
            GetPlayersInScanRange(agent, ref targetPossibilities);
            return targetPossibilities;
        }

        public static int GetPlayersInScanRange(this AgentController agent, ref List<PlayerOrAi> targetPlayers) {

            // Uses the agent's baseStats, so an agent without baseStats throws here.
            float scanRangeSqr = u.FloatN.Squared(agent.baseStats.scanRange);
            Vector3 agentPosition = agent.tr.position;
            List<PlayerCharacter> allPlayers = PlayerCharacter.allPlayers;
            int playerCount = allPlayers.Count;
            int playersInRange = 0;

            for (int i = 0; i < playerCount; i++) {

                PlayerCharacter targetPlayer = allPlayers[i];
                Vector3 targetPosition = targetPlayer.tr.position;

                if ((targetPosition - agentPosition).sqrMagnitude > scanRangeSqr) {
                    continue;
                }

                targetPlayers.Add(targetPlayer);
                playersInRange++;
            }

            return playersInRange;
        }

        public static List<PlayerOrAi> GetPlayersInAttackRange(this AgentController agent) {
            var targetPlayers = new List<PlayerOrAi>();
            GetPlayersInAttackRange(agent, ref targetPlayers);
            return targetPlayers;
        }

        public static int GetPlayersInAttackRange(this AgentController agent, ref List<PlayerOrAi> targetPlayers) {

            float minAttackRangeSqr = u.FloatN.Squared(agent.baseStats.minAttackRange);
            float maxAttackRangeSqr = u.FloatN.Squared(agent.baseStats.maxAttackRange);
            Vector3 agentPosition = agent.tr.position;
            List<PlayerCharacter> allPlayers = PlayerCharacter.allPlayers;
            int playerCount = allPlayers.Count;
            int playersInRange = 0;

            for (int i = 0; i < playerCount; i++) {

                PlayerCharacter targetPlayer = allPlayers[i];
                Vector3 targetPosition = targetPlayer.tr.position;

                float distanceSqr = (targetPosition - agentPosition).sqrMagnitude;

                // Keeps players within the inclusive band from minAttackRange to maxAttackRange.
                // With min 2 and max 10, players at distances 2 and 10 are added, while players at
                // 1.9 and 10.1 are not.
                if (distanceSqr < minAttackRangeSqr || distanceSqr > maxAttackRangeSqr) {
                    continue;
                }

                targetPlayers.Add(targetPlayer);
                playersInRange++;
            }

            return playersInRange;
        }

        public static bool IsPlayerInAttackRange(this AgentController agent, PlayerOrAi player) {

            float minRangeSqr = u.FloatN.Squared(agent.baseStats.minAttackRange);
            float maxRangeSqr = u.FloatN.Squared(agent.baseStats.maxAttackRange);

            // This check uses DistanceSquared, while the projectile checks below use
            // DistanceSquaredXZ, so the two kinds of range can disagree for the same pair of
            // positions.
            float distanceSqr = UGen.DistanceSquared(agent.tr.position, player.tr.position);

            return minRangeSqr <= distanceSqr && distanceSqr <= maxRangeSqr;
        }

        public static bool IsPlayerInProjectileAttackRange(this AgentController agent, PlayerOrAi player) {

            float minRangeSqr = u.FloatN.Squared(agent.baseStats.minProjectileAttackRange);
            float maxRangeSqr = u.FloatN.Squared(agent.baseStats.maxProjectileAttackRange);

            // Same inclusive band test as IsPlayerInAttackRange, but with the projectile range
            // limits and DistanceSquaredXZ.
            float distanceSqr = UGen.DistanceSquaredXZ(agent.tr.position, player.tr.position);

            return minRangeSqr <= distanceSqr && distanceSqr <= maxRangeSqr;
        }
        
        public static bool IsPositionInProjectileAttackRange(this AgentController agent, Vector3 position) {

            float minRangeSqr = u.FloatN.Squared(agent.baseStats.minProjectileAttackRange);
            float maxRangeSqr = u.FloatN.Squared(agent.baseStats.maxProjectileAttackRange);

            // Same test as IsPlayerInProjectileAttackRange, applied to an arbitrary position
            // instead of a player.
            float distanceSqr = UGen.DistanceSquaredXZ(agent.tr.position, position);

            return minRangeSqr <= distanceSqr && distanceSqr <= maxRangeSqr;
        }
    }
}
