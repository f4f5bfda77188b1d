/*
 * Runs the Rampage mini-game, where teams score by destroying voxel blocks. Static counters track
 * progress: RefreshBlockStatus recounts them on enable, and BlockDestroyed raises them, credits
 * the hitter and notifies listeners. At set thresholds it also closes matchmaking or ends the
 * match through MatchComplete. SetupPulsingMaterials collects the materials of destructible voxel
 * types, Update pulses their colors each frame, and OnDisable restores the base colors.
 */
using System;
using UnityEngine;
using u;

namespace MiniGame
{
    class Rampage : MiniGameS<Rampage>
    {
        internal static Action<PlayerOrAi> onBlockDestroyed;
        internal static Action<PlayerOrAi> onEnergyCollected;

        internal static int totalDestroyableBlocks;
        internal static int blocksDestroyed;

        internal override bool EvaluateEligability()
        {
            return ScoreManager.isRampage;
        }

        internal static void RefreshBlockStatus()
        {
            totalDestroyableBlocks = 0;
            blocksDestroyed = 0;
            foreach (var v in VoxelLevel.voxels)
            {
                // Null slots and indestructible voxels are ignored. A destructible voxel that is
                // not active and enabled counts as already destroyed, so a recount keeps earlier
                // progress.
                if (v != null && !v.GetMeta().isIndestructible)
                {
                    totalDestroyableBlocks++;
                    if (!v.isActiveAndEnabled)
                    {
                        blocksDestroyed++;
                    }
                }
            }
        }

        void OnEnable()
        {
            RefreshBlockStatus();
        }

        void OnDisable()
        {
            if (pulsingMaterials != null)
            {
                foreach (var mat in pulsingMaterials)
                {
                    mat.mat0.color = mat.baseColor;
                    mat.mat1.color = mat.baseColor;
                }
            }

            StopAllCoroutines();
        }

        internal static void BlockDestroyed(PlayerOrAi hitter)
        {
            // In preview mode nothing is counted or scored and no listeners are told.
            if (GameStateManager.isPreviewMode)
            {
                return;
            }

            if (hitter != null)
            {
                hitter.stats.blocksDestroyed++;
            }
            blocksDestroyed++;

            // Stats and the shared counter rise for any hitter, but team points are added only
            // when the hitter has authority.
            if (hitter != null && hitter.hasAuthority)
            {
                ScoreManager.AddTeamPoints(hitter.team);
            }

            onBlockDestroyed?.Invoke(hitter);

            // if all destroyable blocks were destroyed, then the match is won
            if (blocksDestroyed >= totalDestroyableBlocks)
            {
                // With no destructible blocks at all, the first counted destruction already
                // completes the match.
                MatchComplete();
            }
            // if 3/4 or more of the destroyable blocks were destroyed, then no one else can join the match
            else if (blocksDestroyed >= totalDestroyableBlocks * 3 / 4)
            {
                // Integer division sets this limit. With 10 destructible blocks it is 10 * 3 / 4 =
                // 7, so matchmaking ends at the 7th block and the match completes at the 10th.
                NetworkManager.EndFurtherMatchmaking();
            }
        }

        internal static void MatchComplete()
        {
            byte winningTeamId = 0;
            int highestScore = 0;
            bool isTie = false;

            // Scans the four team ids. A team takes the lead with any score at least the current
            // highest, and isTie records whether it merely equalled it. Scores 5, 3, 5, 0 leave
            // team 2 leading with isTie true, so everyone loses.
            for (byte i = 0; i < 4; i++)
            {
                int teamScore = Team.GetScore(i);
                if (teamScore >= highestScore)
                {
                    isTie = teamScore == highestScore;
                    highestScore = teamScore;
                    winningTeamId = i;
                }
            }

            if (!isTie)
            {
                // The win is reported through the first player found on the winning team. If
                // nobody is on it, control falls through to the everyone-lost outcome.
                foreach (var p in PlayerCharacter.allPlayers)
                {
                    if (p.team == winningTeamId)
                    {
                        p.CmdFinished(FinishedSelection.teamWon);
                        return;
                    }
                }
            }

            if (PlayerCharacter.allPlayers.Count > 0)
            {
                PlayerCharacter.allPlayers[0].CmdFinished(FinishedSelection.everyoneLost);
                return;
            }

            // With no players at all the game exits to the pre-lobby instead.
            GameStateManager.instance.ExitToPreLobby();
        }

        struct PulsingMaterial
        {
            public Material mat0;
            public Material mat1;
            public float tOffset;
            public Color baseColor;
        }

        static PulsingMaterial[] pulsingMaterials;

        internal static void SetupPulsingMaterials(LodManager.MaterialPair[] materials)
        {
            var pulsingMats = new System.Collections.Generic.List<PulsingMaterial>();
            for (var i = 0; i < materials.Length; i++)
            {
                var pair = materials[i];

                // Materials are indexed by voxel type, so index i is read as that type. Empty
                // slots and indestructible types get no pulse.
                if (pair.mat == null || ((VoxelType)i).GetMeta().isIndestructible)
                {
                    continue;
                }

                var p = new PulsingMaterial();
                p.mat0 = pair.mat;
                p.mat1 = pair.lodMat;
                p.baseColor = pair.mat.color;
                // A random phase between -π and π keeps the materials from pulsing in step.
                p.tOffset = UnityEngine.Random.Range(-Mathf.PI, Mathf.PI);
                pulsingMats.Add(p);
            }

            pulsingMaterials = pulsingMats.ToArray();
        }

        void Update()
        {
            if (pulsingMaterials != null)
            {
                var count = pulsingMaterials.Length;
                for (var i = 0; i < count; i++)
                {
                    // The scale swings between 0.75 and 1.25 with a period of about 1.57 seconds
                    // (2π / 4). Multiplying a Color scales its alpha as well.
                    var scale = Mathf.Sin(Time.time * 4 + pulsingMaterials[i].tOffset) * 0.25f + 1;
                    var c = pulsingMaterials[i].baseColor * scale;
                    pulsingMaterials[i].mat0.color = c;
                    pulsingMaterials[i].mat1.color = c;
                }
            }
        }
    }
}
