/*
 * Loads the block, weapon and emote prefabs and hands them to SaveLoadManager once at startup.
 * Awake starts a routine that waits for AssetBundleDownloadManager to initialize. Without voxel
 * bundles, the block prefabs come from the serialized collection. The routine then passes them on
 * through UpdateBlockPrefabs, which calls SetupPrefabs. That hands off the weapon prefabs,
 * notifies listeners and updates the splash screen. With bundles in use, this routine ends without
 * loading blocks.
 */
using UnityEngine;
using EvviNex.TRoutines;
using System.Collections;
using Sirenix.OdinInspector;

public class PrefabLoader : SingleMonoBehaviour<PrefabLoader>
{
    private const string voxelPrefabTabGroup = "Voxel Blocks Prefabs";
    private const string otherPrefabTabGroup = "Other Prefabs & Data";

    [TabGroup(voxelPrefabTabGroup)]
    [SerializeField]private VoxelPrefabCollection voxelPrefabCollection;

    [ReadOnly]
    [TabGroup(voxelPrefabTabGroup)]
    public GameObject[] prefabs;

    [TabGroup(otherPrefabTabGroup, false, 10)]
    public GameObject[] weaponPrefabs;

    [TabGroup(otherPrefabTabGroup, false, 10)]
    public GameObject[] emoteParticlePrefabs;

    public static System.Action onPrefabsLoaded;

    [TabGroup(otherPrefabTabGroup, false, 10)]
    public GameObject raceSpawnMesh;

    [TabGroup(otherPrefabTabGroup, false, 10)]
    public GameObject skidFx;

    [TabGroup(otherPrefabTabGroup, false, 10)]
    public Texture3D dissolveTexture3d;

    [TabGroup(otherPrefabTabGroup, false, 10)]
    public Shader simpleShader;

    [TabGroup(otherPrefabTabGroup, false, 10)]
    public PlayerAvatar crashTestDummyMale;

    [TabGroup(otherPrefabTabGroup, false, 10)]
    public PlayerAvatar crashTestDummyFemale;

    /// <summary>
    /// The remove before the add keeps a delegate registered only once, so calling this twice with
    /// the same handler still fires it a single time. Removing a handler that is not registered
    /// does nothing.
    /// </summary>
    public static void AddListener(System.Action onLoaded)
    {
        onPrefabsLoaded -= onLoaded;
        onPrefabsLoaded += onLoaded;
    }

    protected override void Awake()
    {
        base.Awake();
        TRoutine.Start(SetupPrefabsRoutine());
    }

    /// <summary>
    /// It must wait for the download manager, because IsUsingVoxelBundles is read from it and
    /// decides where the block prefabs come from.
    /// </summary>
    private IEnumerator SetupPrefabsRoutine()
    {
        yield return SingleMonoBehaviour<AssetBundleDownloadManager>.WaitForInstanceToInitialize();
        if (!AssetBundleDownloadManager.IsUsingVoxelBundles)
        {
            prefabs = voxelPrefabCollection.GetCollection();
            UpdateBlockPrefabs(ref prefabs);
        }
    }

    /// <summary>
    /// weaponPrefabs is nulled after the handoff, so a second call would hand SaveLoadManager null.
    /// Listeners run before the splash status changes.
    /// </summary>
    void SetupPrefabs()
    {
        SaveLoadManager.weaponPrefabs = weaponPrefabs;
        weaponPrefabs = null;

        onPrefabsLoaded?.Invoke();
        if (SingleMonoBehaviour<SplashScreen>.instance)
        {
            SingleMonoBehaviour<SplashScreen>.instance.blockStatus = "Blocks"; 
        }
    }

    /// <summary>
    /// This clears both the local array and the collection reference after SaveLoadManager receives
    /// the blocks, so this component keeps no reference to them afterwards.
    /// </summary>
    public void UpdateBlockPrefabs(ref GameObject[] newPrefabs)
    {
        SaveLoadManager.SetBlockPrefabs(newPrefabs);
        this.prefabs = null;
        voxelPrefabCollection = null;

        SetupPrefabs();
    }
}
