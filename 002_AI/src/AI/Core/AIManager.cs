/*
 * Spawns networked AI agents and turrets through Photon and keeps static shared state about
 * agents: the allAis list, a cap and spawn and despawn callbacks. Spawn checks the cap,
 * SpawnNoLimit skips it, and both go through DoSpawn, which picks a team, a name index and an id
 * no listed agent already uses. DoSpawn then instantiates the prefab and fires the spawn callbacks
 * once an AgentController is found. SpawnTurret uses the same team and id rules but packs its data
 * differently and fires no callback. Remove and DespawnAll fire despawn callbacks only for agents
 * that were actually in allAis.
 */
using System;
using AI.Components;
using System.Collections.Generic;
using Photon.Pun;
using UG = UGen;
using UnityEngine;

namespace AI.Core {
    public static class AIManager {
        /// <summary>
        /// Name pool indexed by the byte nameId that DoSpawn sends with each agent; it holds 25
        /// entries, so every index fits in a byte.
        /// </summary>
        private static readonly string[] names = {"Slate", "Gneiss", "Chert", "Flint", "Schist", "Gravel", "Paver", "Grit", "Pebble", "Agate", "Amber", "Clay", "Jasper", "Mica", "Skarn", "Umber", "Cairn", "Crag", "Ferris", "Rocky", "Stoney", "Crystal", "Tufa", "Opal", "Petra"};
        public static List<AgentController> allAis = new List<AgentController>();
        private static Action<AgentController> onSpawn;
        private static Action<AgentController> onDespawn;

        private static int _maxAis;
        /// <summary>
        /// Cap read by Spawn only. It starts at 0, so until it is set, Spawn refuses every request
        /// because allAis.Count &gt;= 0 always holds.
        /// </summary>
        public static int maxAis {
            get => _maxAis;
            set => _maxAis = value;
        }

        /// <summary>
        /// Entries that are null or have no baseStats are skipped rather than counted, so the
        /// result can be lower than allAis.Count.
        /// </summary>
        public static int CountByType(AIType type) {
            int count = 0;
            for (int i = 0; i < allAis.Count; i++) {
                if (allAis[i] == null || allAis[i].baseStats == null)
                    continue;
                if (allAis[i].baseStats.aiType == type)
                    count++;
            }
            return count;
        }


        public static bool Spawn(string prefabName, Vector3 position) {
            // The cap is compared against the current registry size. With maxAis 10 and 10 listed
            // agents, this returns false without instantiating anything.
            if (allAis.Count >= maxAis) {
                return false;
            }
            return DoSpawn(prefabName, position);
        }
        
        public static bool SpawnTurret(string prefabName, Vector3 position, Quaternion rotation) {
            // A PvP outpost forces team 1 and free-for-all forces team 0. Otherwise
            // Random.Range(0,3) yields 0, 1 or 2, so the team is 1, 2 or 3.
            int teamNum = GameStateManager.IsPvPOutpost ? 1 : Team.isFreeForAll ? 0 : UnityEngine.Random.Range(0,3) + 1;
            int id;
            // Redraws until no agent in allAis carries the id. The integer Random.Range excludes
            // its upper bound, so the subtracted amount is between 1 and 268435454 and the id is
            // always below playerIdAIStart.
            do {
                id = PlayerOrAi.playerIdAIStart - UnityEngine.Random.Range(1, 268435455);
            } while (allAis.Find(ai => ai.id == id));
            
            
            // Turret data puts the id first and the team second, while DoSpawn sends team, nameId,
            // id. Receivers of each prefab get the elements in exactly this order.
            object[] data = {id, (byte) teamNum};
            GameObject turretInstance = PhotonNetwork.Instantiate(prefabName, position, rotation, 0, data);
            
            if (turretInstance == null) {
                return false;
            }
            // A prefab without a TurretController is destroyed over the network and reported as a
            // failed spawn.
            if (turretInstance.GetComponent<TurretController>() == null) {
                PhotonNetwork.Destroy(turretInstance);
                return false;
            }
            
            return true;
        }

        public static bool SpawnNoLimit(string prefabName, Vector3 position) {
            return DoSpawn(prefabName, position);
        }

        /// <summary>
        /// Shared by Spawn and SpawnNoLimit. It returns false when instantiation yields nothing or
        /// the instance lacks an AgentController, and in that second case it destroys the instance
        /// first.
        /// </summary>
        private static bool DoSpawn(string prefabName, Vector3 position) {
            int teamNum = GameStateManager.IsPvPOutpost ? 1 : Team.isFreeForAll ? 0 : UnityEngine.Random.Range(0,3) + 1;
            // The integer Random.Range excludes the upper bound, so nameId is 0 to 24 and GetName
            // can always resolve it.
            byte nameId = (byte)UnityEngine.Random.Range(0, names.Length);
            int id;
            do {
                id = PlayerOrAi.playerIdAIStart - UnityEngine.Random.Range(1, 268435455);
            } while (allAis.Find(ai => ai.id == id));
            
            object[] data = { (byte)teamNum, nameId, id };
            GameObject aiInstance = PhotonNetwork.Instantiate(prefabName, position, Quaternion.identity, 0, data);
            if (aiInstance == null) {
                return false;
            }
            // The instance is null-checked before use. The spawn callback only fires once the
            // AgentController component is confirmed.
            AgentController controller = aiInstance.GetComponent<AgentController>();
            if (controller == null) {
                PhotonNetwork.Destroy(aiInstance);
                return false;
            }

            onSpawn?.Invoke(controller);
            return true;
        }

        /// <summary>
        /// NPC agents are also dropped from PlayerOrAi.all. The despawn callback fires only when
        /// the agent was actually in allAis, so removing the same agent twice notifies listeners
        /// once.
        /// </summary>
        public static void Remove(AgentController agentController) {
            if (agentController.isNPC) {
                PlayerOrAi.all.Remove(agentController);
            }
            if (allAis.Remove(agentController)) {
                onDespawn?.Invoke(agentController);
            }
        }

        public static void DespawnAll() {
            // reverse order to allow removal from list while iterating
            for (int i = allAis.Count - 1; i >= 0; i--) {
                var ai = allAis[i];
                if (ai == null) {
                    continue;
                }
                // Remove runs before the network destroy, so despawn listeners get the agent while
                // its GameObject still exists. Null entries are left in the list.
                Remove(ai);
                PhotonNetwork.Destroy(ai.gameObject);
            }
        }

        /// <summary>
        /// No bounds check: an id outside 0 to 24 throws IndexOutOfRangeException.
        /// </summary>
        public static string GetName(int nameId) {
            return names[nameId];
        }

        /// <summary>
        /// Unsubscribing first keeps each delegate registered at most once, so repeated Add calls
        /// with the same delegate still produce a single callback.
        /// </summary>
        public static void AddSpawnDelegate(Action<AgentController> d) {
            onSpawn -= d;
            onSpawn += d;
        }

        public static void RemoveSpawnDelegate(Action<AgentController> d) {
            onSpawn -= d;
        }

        public static void AddDespawnDelegate(Action<AgentController> d) {
            onDespawn -= d;
            onDespawn += d;
        }

        public static void RemoveDespawnDelegate(Action<AgentController> d) {
            onDespawn -= d;
        }
    }
}
