/*
 * A hand-held beam weapon: each Fire casts a ray that passes through the owner and the owner's
 * gizmo, damages the first other hit, then chains to nearby targets within chainRange that are in
 * line of sight. The main hit and the chain points become LineRenderer positions, drawn locally
 * and sent to other clients by RPC. Fire sets countDown, and Update hides the beam once it runs
 * out after the trigger is released, also stopping a looped fire sound. ApplyDamage routes damage
 * by what was hit.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Pathfinding;
using Photon.Pun;
using UnityEngine;
using u;
using static u.GizoStaticHelper;
using Random = UnityEngine.Random;

public class ZapGun : HandHeldWeapon 
{
    const float timeBetweenDamageEvents = 0.5f;
    float nextDamageEvent;

    public bool loopFireSound;

    [Sirenix.OdinInspector.HideIf("HasGadgetItemData", true)]
    public float damage;
    [Sirenix.OdinInspector.HideIf("HasGadgetItemData", true)]
	public float hpHeal;
    [Sirenix.OdinInspector.HideIf("HasGadgetItemData", true)]
    public float effectDuration;
    [Sirenix.OdinInspector.HideIf("HasGadgetItemData", true)]
    public float fireDamage;

    [Sirenix.OdinInspector.HideIf("HasGadgetItemData", true)]
    public float chainRange;
    [Sirenix.OdinInspector.HideIf("HasGadgetItemData", true)]
    public float chainDamageGain;

    [System.NonSerialized]
    public LineRenderer line;
    public string fireSound = "stunGunFire";
    const float particleSpeed = 60;

    /// <summary>
    /// Chain target centers from the current Fire, cleared at the start of each beam shot and
    /// appended after the main beam's end point in the line.
    /// </summary>
    List<Vector3> extraPoints = new List<Vector3>();
    float countDown;
    float remoteNextShotT;
    ParticleSystem particleSystem;

    int cachedLine = -1;
    bool loopedSoundPlaying;

    public override void UpdateStats()
    {
        base.UpdateStats();
    }
    protected override void Awake()
    {
        base.Awake();
        line = bulletTransform.GetComponent<LineRenderer>();
        if (line)
        {
            line.enabled = false;
        }
        cachedLine = 0;
        particleSystem = GetComponent<ParticleSystem>();
    }

    public override Transform GetActiveBulletTransform()
    {
        if (line)
        {
            return line.transform;
        }
        return bulletTransform;
    }

    /// <summary>
    /// Returns early when id matches the cached one; otherwise turns the line's object off and on
    /// and records id. Fire passes 0, the value Awake stores.
    /// </summary>
    public void UpdateLineRenderer(int id)
    {
        if (cachedLine == id) { return; }
        if (line)
        {
            line.gameObject.SetActive(false);
        }
        cachedLine = id;
        line.gameObject.SetActive(true);
    }

    public override void Update()
    {
        base.Update();
        // While the trigger stays held countDown is not reduced, so the beam stays visible; after
        // release it hides once the 0.375 s set by Fire has elapsed.
        if (line.enabled)
        {
            if (ownerPc == null || !ownerPc.triggerPressed)
            {
                countDown -= Time.deltaTime;
                if (countDown <= 0)
                {
                    line.enabled = false;
                    if (loopFireSound)
                    {
                        // Clearing loopedSoundPlaying lets the next Fire start the tracked sound
                        // again.
                        owner.photonView.RPC(nameof(PlayerOrAi.RpcStopTrackedSound), RpcTarget.All, false, fireSound);
                        loopedSoundPlaying = false;
                    }
                }
            }
        }
    }

    public override void TriggerChange(bool newTriggerPressed)
    {
        base.TriggerChange(newTriggerPressed);
        
    }

    public override Bullet Fire(GameObject ignoreCollisions, bool hasBfg, List<int> otherBullets, bool isReentry)
    {
        if (PlayerHelpers.IsLocalPlayer(this.owner))
        {
            SingleMonoBehaviour<CameraManager>.instance.AddShake(_cameraShake, 1f);
            Vibration.Vibrate(32);
        }

        var (shotOrigin, aimDir, maxDistance, shotDir) = GetProjectileInfo();
        // Gatling mode only emits one particle moving along shotDir at particleSpeed and plays the
        // sound locally; it does no raycast, damage, line update or UpdateShotsLeft.
        if (isGattlingGun)
        {
            
            if (particleSystem)
            {
                var emitParams = new ParticleSystem.EmitParams();
                emitParams.position = shotOrigin;
                emitParams.rotation3D = Random.insideUnitSphere * 180;
                emitParams.velocity = shotDir * particleSpeed;
                emitParams.angularVelocity3D = Random.onUnitSphere * 12;
                particleSystem.Emit(emitParams, 1);
                MasterAudio.PlaySound3DAtVector3AndForget(fireSound, shotOrigin);
            }
            return null;
        }
        countDown = 0.375f;
        // fireForce serves as the beam's range.
        float maxShotDistance = fireForce;

        extraPoints.Clear();
        var castOrigin = shotOrigin;
        var owner = this.owner;

        // The tracked sound starts on all clients until Update clears the flag; while it is
        // flagged as playing, each shot sends the one-shot RpcPlaySound instead.
        if (loopFireSound && !loopedSoundPlaying)
        {
            owner.photonView.RPC(nameof(PlayerOrAi.RpcPlayTrackedSound), RpcTarget.All, false, fireSound, shotOrigin);
            loopedSoundPlaying = true;
        }
        else
        {
            owner.photonView.RPC(nameof(PlayerOrAi.RpcPlaySound), RpcTarget.All, false, fireSound, shotOrigin);
        }

        var ownerGizmoTrans = owner.GetGizmo()?.transform;
        var ownerGizmoObj = ownerGizmoTrans?.gameObject;
        var lineIndex = 0;
        UpdateLineRenderer(lineIndex);
        // Positive aimAssist steers toward a found target; negative aimAssist adds random spread
        // along Cross(up, shotDir), shaped by a Bezier of Random.value over -0.5..0.5, plus up to
        // 0.5 upward, then renormalizes.
        if (aimAssist > 0)
        {
            var (target, result) = GetAimAssistTarget(shotOrigin, shotDir, maxShotDistance);
            if (target)
            {
                shotDir = result.normalized;
            }
        }
        else if (aimAssist < 0)
        {
            shotDir += u.FloatN.Bezier(Random.value, -0.5f, -0.5f, 0.5f, 0.5f) * UGen.Cross(Vector3.up, shotDir);
            shotDir.y += Random.value * 0.5f;
            shotDir.Normalize();
        }

        RaycastHit hitInfo;
        bool doChain = false;
        // Each hit on the owner or the owner's gizmo moves the origin past the hit point by
        // shotDir and takes hit distance plus 1 from the remaining range; for example, range 20
        // with its own gizmo hit at 3 leaves 16. The loop ends on a miss, on any other hit, or
        // when range runs out.
        do
        {
            if (Physics.Raycast(castOrigin, shotDir, out hitInfo, maxShotDistance, Layer.constructionLayersMask | Layer.bulletMask | Layer.playerMask | Layer.botMask, QueryTriggerInteraction.Ignore))
            {
                GameObject go = hitInfo.collider.gameObject;
                if (go == owner.gameObject || u.GizoStaticHelper.IsChildOf(go, ownerGizmoObj))
                {
                    castOrigin = hitInfo.point + shotDir;
                    maxShotDistance -= (hitInfo.distance + 1);
                }
                else
                {
                    doChain = true;
                    break;
                }
            }
            else
            {
                break;
            }
        } while (maxShotDistance > 0);

        if (doChain)
        {
            // The drawn beam ends at the hit distance; without a hit, maxShotDistance keeps the
            // range left after the last cast.
            maxShotDistance = hitInfo.distance;
            GameObject hitGO = hitInfo.collider.gameObject;
            ApplyDamage(shotDir, hitInfo.point, hitInfo.collider, 1f);
            u.MatExplosion.Add(gadgetItemData.CollisionEffectPrefab, hitInfo.point, u.Quat.LookRotationWithRandomRoll(hitInfo.normal));

            int chainCount = Physics.OverlapSphereNonAlloc(hitInfo.point, chainRange, u.Geometry.physicsOverlapBuffer, Layer.bulletMask | Layer.playerMask | Layer.botMask, QueryTriggerInteraction.Ignore);
            // Line-of-sight rays start slightly behind the hit surface, opposite the hit normal.
            var point = hitInfo.point - hitInfo.normal * 0.0625f;

            for (int i = 0; i < chainCount; i++)
            {
                var col = u.Geometry.physicsOverlapBuffer[i];
                var go = col.gameObject;
                if (go == hitGO || go == owner.gameObject || u.GizoStaticHelper.IsChildOf(go, ownerGizmoObj))
                {
                    continue;
                }

                var direct = col.bounds.center - point;
                RaycastHit hitInfo2;
                // A candidate is skipped only when the ray hits some other collider first; a ray
                // that hits nothing still lets it chain.
                if (Physics.Raycast(point, direct, out hitInfo2, direct.magnitude, Layer.cubeMask | Layer.bulletMask | Layer.playerMask | Layer.botMask, QueryTriggerInteraction.Ignore))
                {
                    if (hitInfo2.collider != col) { continue; }
                }
                Vector3 chainPoint = col.bounds.center;
                u.MatExplosion.Add(gadgetItemData.CollisionEffectPrefab, chainPoint, u.Quat.LookRotationWithRandomRoll(chainPoint - hitInfo.point));
                extraPoints.Add(chainPoint);
                // Chained hits deal damage scaled by chainDamageGain instead of 1.
                ApplyDamage(shotDir, chainPoint, col, chainDamageGain);
            }
        }

        int lineCount = extraPoints.Count;
        // Positions are in bulletTransform space: index 0 is its origin, index 1 the main beam
        // end, then each chained center in order, so the line runs from the main end through each
        // chain target in turn; two chained targets give four positions.
        var points = new Vector3[2 + lineCount];
        points[0] = Vector3.zero;
        points[1] = bulletTransform.InverseTransformVector(shotDir) * maxShotDistance;
        for (int i = 0; i < lineCount; i++)
        {
            points[2 + i] = bulletTransform.InverseTransformPoint(extraPoints[i]);
        }

        line.enabled = true;
        line.positionCount = 2 + lineCount;
        line.SetPositions(points);
        // Other clients get the same local-space points plus viewPitch and the line index; the
        // local line is already set above.
        owner.photonView.RPC(nameof(PlayerCharacter.RPCSetZapGunPoints), RpcTarget.Others, false, points, owner.viewPitch, lineIndex);
        UpdateShotsLeft(false);

        // On about a quarter of beam shots, the same analytics event is logged for three outpost
        // types.
        if (Random.value < 0.25f)
        {
            UGen.GALogEventByOutpostType("BackyardZapgun", OvermapOutpostType.PVP_0);
            UGen.GALogEventByOutpostType("BackyardZapgun", OvermapOutpostType.PVP_1);
            UGen.GALogEventByOutpostType("BackyardZapgun", OvermapOutpostType.PVP_2);
        }

        // No Bullet object is made; the hit is resolved by raycast.
        return null;
    }
    /// <summary>
    /// Damage is damage times the owner's BFG multiplier times damageScale, so 10, 1 and
    /// chainDamageGain 0.5 give 5. Targets are tried in order: gizmo through the collider's
    /// effective rigidbody, voxel, bot layer, bullet layer, player layer, and only the first match
    /// is handled.
    /// </summary>
    void ApplyDamage(Vector3 direction, Vector3 point, Collider collider, float damageScale)
    {
        var owner = this.owner;
        GameObject go = collider.gameObject;
        var rb = collider.GetEffectiveRigidBody();
        var gizmo = rb == null ? null : rb.GetComponent<u.Gizmo>();

        float bfgDamage = damage * owner.GetBfgDamageMultiplyer() * damageScale;
        var voxelData = go.GetComponent<VoxelData>();

        if (gizmo)
        {
            // Skipped when the owner is on the gizmo or on its team.
            if (!gizmo.HasPlayer(owner) && !Team.IsSameTeam(gizmo.team, owner.team))
            {
                gizmo.photonView.RPC(nameof(u.Gizmo.RpcGizmoTakeDamage), RpcTarget.All, false, bfgDamage, this.owner.playerId, effectDuration, fireDamage, weaponId.idAsByte, false);
            }
        }
        else if (voxelData)
        {
            var noteVoxel = voxelData as NoteVoxel;
            if (noteVoxel) { noteVoxel.Trigger(); }
            else
            {
                var sound = voxelData._actionSound;
                if (sound != SoundEvent.NONE)
                {
                    owner.CmdPlaySound(SoundManager.Id(sound), collider.bounds.center);
                }
            }
            // The note trigger or action sound happens regardless, but damage only after the game
            // has started; voxels have no team check.
            if (GameStateManager.gameStarted)
            {
                voxelData.SetLastHitBy(owner.playerId);
                voxelData.TakeDamage(bfgDamage, weaponId, collider.bounds.center, true);
            }
        }
        else if (Layer.IsLayerBot(go))
        {
            var aiWander = go.GetComponent<AiWander>();
            if (aiWander)
            {
                if (!Team.IsSameTeam(aiWander.team, owner.team))
                {
                    aiWander.photonView.RPC(nameof(AiWander.RPCAITakeDamage), RpcTarget.All, false, bfgDamage, owner.playerId, weaponId.data, effectDuration, fireDamage);
                    // With hpHeal above zero the owner also starts StealHpCoroutine for hpHeal
                    // times the damage over effectDuration.
                    if (hpHeal > 0)
                    {
                        owner.StartCoroutine(owner.StealHpCoroutine(bfgDamage * hpHeal, effectDuration));
                    }
                }
            }
            else
            {
                var aiController = go.GetComponent<AI.AgentController>();
                if (aiController && !Team.IsSameTeam(aiController.team, owner.team))
                {
                    aiController.photonView.RPC(nameof(AI.AgentController.RPCAITakeDamage), RpcTarget.All, false, bfgDamage, owner.playerId, weaponId.data, effectDuration, fireDamage);
                    if (hpHeal > 0)
                    {
                        owner.StartCoroutine(owner.StealHpCoroutine(bfgDamage * hpHeal, effectDuration));
                    }
                }
            }

        }
        else if (Layer.IsLayerBullet(go))
        {
            Bullet hitBullet = go.GetComponent<Bullet>();
            if (hitBullet)
            {
                // Bait gun bullets are destroyed outright; other bullets get the melee-hit RPC
                // with the reversed beam direction.
                var baitBullet = hitBullet as BaitGunBullet;
                if (baitBullet)
                {
                    baitBullet.CmdDestroy();
                }
                else
                {
                    hitBullet.photonView.RPC(nameof(Bullet.RPCBulletHitByMelee), RpcTarget.All, false, owner.playerId, weaponId.data, point, -direction);
                }
            }
        }
        else if (Layer.IsLayerPlayer(go))
        {
            var playerCharacter = go.GetComponent<PlayerCharacter>();
            // Teammates and players protected by a flag against this horizontal direction at the
            // hit point take no damage.
            if (!Team.IsSameTeam(playerCharacter.team, owner.team) && !playerCharacter.IsProtectedByFlag(direction.xz(), point))
            {
                playerCharacter.photonView.RPC(nameof(PlayerCharacter.RpcPlayerTakeDamage), RpcTarget.All, false, bfgDamage, owner.playerId, effectDuration, fireDamage, weaponId.data, point, -direction);
            }
        }
    }
}
