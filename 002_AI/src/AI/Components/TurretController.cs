/*
 * Runs a networked, stationary turret as an AgentController with no movement agent. On Photon
 * instantiation it reads its id and team, sets HP, and registers itself in allAlivePlayers,
 * allTurrets and AIManager.allAis. After growthTime has passed, the authoritative instance turns
 * its yaw and barrel pitch toward the behavior-tree context's "targetPlayer" and evaluates the
 * behavior tree. Other clients receive the pitch and yaw through serialization. CanSpawnTurret
 * compares the static list against a limit of three, and OnDestroy removes the instance from that
 * list.
 */
using System.Collections;
using System.Collections.Generic;
using AI.Core;
using MiniGame;
using Pathfinding;
using Photon.Pun;
using UnityEngine;
using u;
using static UnityEngine.Mathf;
using Unity.Mathematics;
using static UGen;
using Debug = UnityEngine.Debug;

namespace AI.Components
{
    public class TurretController : AgentController
    {
        public float rotationSpeed = 3f;
        private enum State { Growing, Ready }
        private const string Name = "Poison Turret";

        private SuperArtillery artillery;
        private Transform barrelTransform;

        private State state;
        private const int MaxTurrets = 3;
        /// <summary>
        /// One shared empty array is returned for every turret's appearance.
        /// </summary>
        private static readonly byte[] dummyAppearance = new byte[0];
        public static readonly List<TurretController> allTurrets = new List<TurretController>();
        private float fullyGrownTime;
        private MeshRenderer meshRenderer;
        private MeshRenderer _meshRendererCached, _gooRenderer;
        public float growthTime;

        /// <summary>
        /// Callers must check this before spawning, because OnPhotonInstantiate adds to the list
        /// without a limit.
        /// </summary>
        public static bool CanSpawnTurret() => allTurrets.Count < MaxTurrets;

        internal override string GetPortraitUrl() => string.Empty;

        internal override byte[] GetAppearance() => dummyAppearance;

        public override bool isGhost => false;

        public override string GetName() => Name;
        
        public override void OnPhotonInstantiate(PhotonMessageInfo info)
        {
            tr = transform;
            barrelTransform = tr.FindBreadthFirst("barrel")?.transform;
            artillery = GetComponent<SuperArtillery>();
            var data = photonView.InstantiationData;
            // The sender must put an int id at index 0 and a byte team at index 1, or these casts
            // throw.
            id = (int)data[0];
            team = (byte)data[1];
            artillery.owner = this;
            
            maxHp = baseStats.maxHp;
            SetHP(maxHp);
            if (healthbar != null)
            {
                healthbar.SetSource(this);
                healthbar.Refresh();
            }
            
            meshRenderer = GetComponentInChildren<MeshRenderer>();
            // Cleared on each instantiation so no stale renderers from a reused object remain.
            _meshRendererCached = _gooRenderer = null;
            atlasedMeshMaterial = meshRenderer.sharedMaterial;
            
            rb = GetComponent<Rigidbody>();
            
            CreateBehaviorTreeContext();
            
            weaponId = WeaponId.SpawnerPoison;
            weaponList.Add(artillery);
            
            fullyGrownTime = Time.time + growthTime;
            state = State.Growing;

            allAlivePlayers.Add(this);
            allTurrets.Add(this);
            AIManager.allAis.Add(this);
        }

        protected override void CreateBehaviorTreeContext()
        {
            // Agent is null because the turret has no motion agent.
            context = new BehaviorTreeContext
            {
                Agent = null,
                Source = this,
                Logger = Log,
                ErrorLogger = LogError
            };
        }

        public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {
                BitStreamWriter w = new BitStreamWriter();
                w.WriteFraction(viewPitch, 7, -2);
                // Only yaw is sent, so receivers rebuild the rotation as a pure rotation about Y.
                w.WriteEulerAngle(tr.rotation.eulerAngles.y);
                stream.SendNext(w.GetBuffer());
            }
            else if (!hasAuthority)
            {
                BitStreamReader r = new BitStreamReader((byte[])stream.ReceiveNext());

                viewPitch = r.ReadFraction(7, -2);
                var eulerAngleY = r.ReadEulerAngle();
                tr.rotation = Quaternion.Euler(0, eulerAngleY, 0);
                
                artillery.SetPitch(viewPitch);
            }
        }

        private void Update()
        {
            if (isDead) return;
            if (!hasAuthority) return;
            
            switch (state)
            {
                case State.Growing:
                    // While growing, the turret neither aims nor changes pitch.
                    if (Time.time >= fullyGrownTime)
                    {
                        state = State.Ready;
                    }
                    else return;
                    break;
            }
                
            var pitch = 0f;
            var dt = Time.deltaTime * rotationSpeed;
            if (context.TryGet("targetPlayer", out PlayerOrAi user))
            {
                if (!user.isDead)
                {
                    var toTarget = user.tr.position - tr.position;
                    // Elevation angle toward the target, negated: a target 1 unit higher at
                    // distance 2 gives asin(0.5) = 30°, so pitch is -30.
                    pitch = (math.asin(toTarget.y / toTarget.magnitude) * -Mathf.Rad2Deg);
                    toTarget.y = 0;
                    toTarget.Normalize();
                    var rot = Quaternion.LookRotation(toTarget, tr.up);
                    // Yaw only, because y was zeroed, so the turret does not tilt.
                    tr.rotation = Quat.Slerp(tr.rotation, rot, dt);
                }
            }
            
            // Exponential approach: with rotationSpeed 3 at 60 fps, viewPitch moves about 5%
            // toward the goal each frame. Without a live target the goal is 0, so the barrel
            // returns to level.
            viewPitch += (pitch - viewPitch) * dt;
            artillery.SetPitch(viewPitch);
        }

        private void FixedUpdate()
        {
            if (!hasAuthority)
                return;

            if (isDead)
                return;

            if (state != State.Ready)
                return;
                
            if (behaviorTree == null)
                return;
                
            behaviorTree.Evaluate(context);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            allTurrets.Remove(this);
        }

        internal override void UpdateMeshRenderer()
        {
            ToggleAvatarVisibility(true);
        }

        internal override IEnumerator ShowDamageMaterial()
        {
            var list = u.Pool<List<Material>>.Alloc();
            meshRenderer.GetSharedMaterials(list);
            if (list.Count == 1)
            {
                var mainMat = list[0];
                // The pooled list is freed before the yield so it is not held for the half second.
                list.Free();
                meshRenderer.SetTwoMaterials(mainMat, _damageMaterial);
                yield return waitForHalfSecond;
                // Restores the single original material after the damage flash. Renderers with
                // more than one material are left unchanged.
                meshRenderer.ReplaceMaterialsWith(mainMat);
            }
            else
                list.Free();
        }

        protected override void OnDeath(bool isAssist, int hitByPlayerId)
        {
            var target = BackyardBrawlTarget.Turret;
            
            if (isAssist)
                BackyardBrawlMiniGame.instance?.RegisterAssist(target);
            else if (PlayerCharacter.localInstance && PlayerCharacter.localInstance.playerId == hitByPlayerId)
                BackyardBrawlMiniGame.instance?.RegisterKill(target);

            // Only the master client spawns the boss, so in PvP outposts it is created once.
            if (GameStateManager.IsPvPOutpost && PhotonNetwork.IsMasterClient)
                BackyardBrawlMiniGame.instance.TrySpawnBoss(AIType);
        }
    }
}
