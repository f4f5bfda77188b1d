/*
 * Loot container voxel that opens on contact or damage, plays an open animation, sound and
 * particle effect, and spawns loot objects. It then refuses new spawns for a 30 second cooldown.
 * For a local-only container, contact from the local player or its own gizmo spawns loot directly;
 * otherwise the request is sent through ConstructionManager.CmdSpawnLoot with the voxel id.
 * Treasure bee containers reuse pooled bees and report to RandomLootGroupManager instead of
 * starting the cooldown. Each instance registers with that manager in Awake and unregisters in
 * OnDestroy.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class LootVoxelData : VoxelData {
    const float cooldown = 30;

    public GameObject[] loot;
    public GameObject[] lootForTimeTrial;

    Animator animator;
    /// <summary>
    /// Time.time up to which SpawnLoot does nothing. It is set to now plus cooldown after a non-bee
    /// spawn.
    /// </summary>
    internal float nextSpawnTime;
    
    [SerializeField] private float _lootPositionScale = 1;
    [SerializeField] private bool _localOnly;

    [SerializeField] private bool _spawnRange;
    [SerializeField] private Vector2Int _range;
    [SerializeField] private RandomLootGroup _randomLootGroup;
    GameObject openFx;

    internal RandomLootGroup randomLootGroup => _randomLootGroup;
    /// <summary>
    /// Invoked on every successful open. It starts as an empty action, so it can be called without
    /// a null check.
    /// </summary>
    internal System.Action onOpen = () => { };
    
    protected override void Awake() {
        base.Awake ();
        openFx = transform.Find("OpenFX")?.gameObject;
        animator = GetComponentInChildren<Animator>();
        SingleMonoBehaviour<RandomLootGroupManager>.instance.Register(this);
        // The effect is detached into world space, so it outlives the container's hierarchy and is
        // destroyed explicitly in OnDestroy.
        if (openFx != null) openFx.transform.SetParent(null, true);
    }

    void OnDestroy() {
        if(SingleMonoBehaviour<RandomLootGroupManager>.instance != null)
            SingleMonoBehaviour<RandomLootGroupManager>.instance.Unregister(this);

        if(openFx != null) {
            Destroy(openFx);
        }
    }

    public void OnTriggerEnter(Collider collider) {
        if(!GameStateManager.gameStarted)
            return;

        // Objects on the buff layer never open the container.
        if(Layer.IsLayerBuff(collider.gameObject))
            return;

        if (_localOnly) {
            var localGizmo = PlayerCharacter.localInstance.GetGizmo();
            var otherGizmo = u.GizoStaticHelper.GetGizmo(collider.gameObject);
            // Only the local player's own body, or a collider belonging to the local player's
            // gizmo, opens a local-only container. Contacts from anyone else are ignored.
            if (collider.gameObject == PlayerCharacter.localInstance.gameObject || (localGizmo != null && localGizmo == otherGizmo)) {
                SpawnLoot();
                if (GameStateManager.IsDiscoveryOutpost) {
                    UGen.GALogEvent("HiveSmashed");
                }
            }
        }
        else {
            ConstructionManager.CmdSpawnLoot(id);
        }
    }

    public override void TakeDamage(float damage, WeaponFamily weaponId, Vector3 position, bool syncDeath) {
        // Damage first requests a loot spawn for this voxel id and then applies the normal damage
        // handling.
        ConstructionManager.CmdSpawnLoot(id);
        base.TakeDamage(damage, weaponId, position, syncDeath);
    }

    public void SpawnLoot() {
        // Uses <=, so a call at exactly nextSpawnTime is still refused.
        if(Time.time <= nextSpawnTime) {
            return;
        }
        animator.SetTrigger("open");
        onOpen();
        // The close animation is scheduled 30 seconds out, whichever loot path runs below.
        Invoke(nameof(TriggerCloseAnimation), cooldown);
        MasterAudio.PlaySound3DAtVector3AndForget("OpenLoot", transform.position);

        if(loot.Length > 0) {
            if (!_spawnRange) {
                // Time trial, AI, capture-the-flag and tutorial modes draw from lootForTimeTrial.
                // All other modes draw from loot.
                GameObject lootObject = Instantiate(
                    (!ScoreManager.isTimeTrialOrAi && !ScoreManager.isCaptureTheFlagOrAiOrTutorial) ? UGen.SelectRandom(loot) : UGen.SelectRandom(lootForTimeTrial),
                    transform.position + Vector3.up * 2,
                    Quaternion.identity);

                Rigidbody r = lootObject.GetComponent<Rigidbody>();
                if(r != null) {
                    // Random horizontal push in [-1, 1] on x and z, with a fixed upward speed of
                    // 2.
                    r.velocity = new Vector3(
                        UnityEngine.Random.Range(-1f, 1f),
                        2,
                        UnityEngine.Random.Range(-1f, 1f));
                }

                lootObject.SetActive(true);
            }
            else {
                // The integer Random.Range excludes its upper bound, hence the +1. For example,
                // _range (2, 4) yields 2, 3 or 4, and the result is then capped at loot.Length so
                // that loot[i] stays in bounds.
                int rand = UnityEngine.Random.Range(_range.x, _range.y + 1);
                rand = Mathf.Min(rand, loot.Length);

                for (int i = 0; i < rand; i++)
                {
                    var go = GetLootObject(i);
                    var offset = UnityEngine.Random.insideUnitSphere * _lootPositionScale;
                    // The scatter is flattened so loot spreads only horizontally around the
                    // container.
                    offset.y = 0;
                    go.transform.position += offset;
                    go.SetActive(true);
                }
            }
        }

        var fx = openFx;
        if (fx) {
            fx.SetActive(true);
            fx.GetComponent<ParticleSystem>().Play(false);
            Invoke(nameof(EndOpenFx), 4);
        }

        // Treasure bee containers hand completion to the group manager and set no cooldown here.
        if(voxelType == VoxelType.ffTreasureBee || voxelType == VoxelType.ffTreasureBee2) {
            SingleMonoBehaviour<RandomLootGroupManager>.instance.Collected(this);
        }
        else {
            nextSpawnTime = Time.time + cooldown;
        }
    }

    GameObject GetLootObject(int index) {
        // For treasure bee types, an available pooled bee is moved to the container and rebased.
        // If none is available, a new copy of loot[index] is instantiated.
        if(voxelType == VoxelType.ffTreasureBee || voxelType == VoxelType.ffTreasureBee2) {
            var bee = TryGetPooledBee();
            if(bee != null) {
                bee.gameObject.transform.position = this.transform.position;
                bee.Rebase();
                return bee.gameObject;
            }
        }

        return Instantiate(loot[index], transform.position, Quaternion.identity);
    }

    /// <summary>
    /// Tries to spawn a bee from the pool, taking into account bee availability and global cap.
    /// Returns null if no eligible bee was found.
    /// </summary>
    FindersFallsBee TryGetPooledBee() {
        FindersFallsBee b;

        b = FindersFallsBee.TryGetPooled();
        if(b) return b;

        // Bees already in use are reclaimed only when the allocated count is excessive. Below that
        // count, returning null makes the caller instantiate a fresh bee.
        if(!FindersFallsBee.excessiveOfAllocatedCount)
            return null;

        // An out-of-view bee is preferred; the furthest bee is the last resort.
        b = FindersFallsBee.TryGetOutOfView();
        if(b) return b;

        b = FindersFallsBee.TryGetFurthest();
        if (b) return b;

        return null;
    }

    void EndOpenFx() {
        // Scheduled four seconds after an open, and only when openFx existed at that time.
        openFx.GetComponent<ParticleSystem>().Stop();
        openFx.SetActive(false);
    }

    void TriggerCloseAnimation() {
        animator.SetTrigger("close");
    }
}
