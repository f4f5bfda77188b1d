/*
 * Asset describing one gadget: mesh and effect prefabs, UI sprites, display data and a tier/index
 * identity. Tier and IndexInTier give the friendly id, "g" plus a two-digit tier and a three-digit
 * index, cached after the first read; in the editor both can be filled in from an asset name like
 * GadgetItemData3-7. The two mesh getters either return the prefab asset itself or build an
 * inactive copy on the UI layer with its network view disabled and gameplay parts removed.
 */
using Sirenix.OdinInspector;
using FlatBuffers;
using Photon.Pun;
using EvviNex;
using UnityEngine;
using UnityEngine.Serialization;
using EvviNex.DataTypes;
using UnityEngine.UI;
using PhysicMaterial = UnityEngine.PhysicMaterial;


[CreateAssetMenu(fileName = "GadgetItemData", menuName = "UGenData/Objects/GadgetItemData", order = 2)]
public class GadgetItemData : SerializedScriptableObject
{
	private const string verticalGroup1Prefix = "v1";
	private const string verticalGroup2Prefix = "v2";
	private const string verticalGroup3Prefix = "v3";

	private const string verticalGroup4Prefix = "v4";
	
	private const string prefabsCollectionString = verticalGroup1Prefix + "/Gadget Mesh Prefabs Collection";
	
	private const string prefabsEffectsString = verticalGroup2Prefix + "/Gadget Effects Prefabs";
	
	private const string uiString = verticalGroup3Prefix + "/Gadget UI";
	
	private const string dataString = verticalGroup4Prefix + "/Gadget Data";

	[PropertySpace(16)]
	[VerticalGroup(verticalGroup1Prefix, PaddingBottom = 20)]
	[AssetsOnly]
	[BoxGroup(prefabsCollectionString)]
	public GameObject PrimaryGadgetMeshPrefab;

	[VerticalGroup(verticalGroup1Prefix, PaddingBottom = 20)]
	[AssetsOnly]
	[PropertySpace(16)]
	[BoxGroup(prefabsCollectionString)]
	public GameObject[] AdditionalGadgetMeshPrefabs;

	[VerticalGroup(verticalGroup1Prefix, PaddingBottom = 20)]
	[BoxGroup(prefabsCollectionString)]
	public bool AutoPopulatePrimaryMeshPrefabInEditor = true;

	[PropertySpace(16)]
	[VerticalGroup(verticalGroup2Prefix, PaddingBottom = 20)]
	[AssetsOnly]
	[BoxGroup(prefabsEffectsString)]
	public GameObject ProjectilePrefab;

	[VerticalGroup(verticalGroup2Prefix, PaddingBottom = 20)]
	[PropertySpace(16)]
	[AssetsOnly]
	[BoxGroup(prefabsEffectsString)]
	public GameObject MuzzleflashPrefab;
	
	[VerticalGroup(verticalGroup2Prefix, PaddingBottom = 20)]
	[PropertySpace(16)]
	[AssetsOnly]
	[BoxGroup(prefabsEffectsString)]
	public Transform ProjectileTransform;
	
	[VerticalGroup(verticalGroup2Prefix, PaddingBottom = 20)]
	[AssetsOnly]
	[BoxGroup(prefabsEffectsString)]
	public Transform AmmoCounterTransform;
	
	[VerticalGroup(verticalGroup2Prefix, PaddingBottom = 20)]
	[PropertySpace(16)]
	[AssetsOnly]
	[BoxGroup(prefabsEffectsString)]
	public GameObject TrajectoryMarkerPrefab;
	
	[VerticalGroup(verticalGroup2Prefix, PaddingBottom = 20)]
	[AssetsOnly]
	[BoxGroup(prefabsEffectsString)]
	public GameObject TrajectoryMarkerEndPrefab;
	
	[VerticalGroup(verticalGroup2Prefix, PaddingBottom = 20)]
	[AssetsOnly]
	[BoxGroup(prefabsEffectsString)] 
	public GameObject TrajectoryMarkerEndEnemyPrefab;
	

	[VerticalGroup(verticalGroup2Prefix, PaddingBottom = 20)]
	[AssetsOnly]
	[BoxGroup(prefabsEffectsString)]
	public GameObject CollisionEffectPrefab;
	
	/// <summary>
	/// FormerlySerializedAs keeps values saved under the old field name TrailEffectPrefab when
	/// existing assets load.
	/// </summary>
	[VerticalGroup(verticalGroup2Prefix, PaddingBottom = 20)]
	[AssetsOnly]
	[FormerlySerializedAs("TrailEffectPrefab")]
	[BoxGroup(prefabsEffectsString)]
	public GameObject AirborneDetionationPrefab;

	[VerticalGroup(verticalGroup2Prefix, PaddingBottom = 20)]
	[BoxGroup(prefabsEffectsString)]
	public bool AutoPopulateProjectileMeshPrefabInEditor = true;

	[VerticalGroup(verticalGroup2Prefix, PaddingBottom = 20)]
	[BoxGroup(prefabsEffectsString)]
	public bool UsesGravity = true;
	
	[VerticalGroup(verticalGroup3Prefix, PaddingBottom = 20)]
	[PropertySpace(16)]
	[AssetsOnly]
	[BoxGroup(uiString)]
	public Sprite GadgetSprite;
	
	[VerticalGroup(verticalGroup3Prefix, PaddingBottom = 20)]
	[AssetsOnly]
	[BoxGroup(uiString)]
	public Sprite[] AmmoSprites;
	
	public Sprite PrimaryAmmoSprite => CollectionEx.FirstElement(AmmoSprites);

	[VerticalGroup(verticalGroup4Prefix, PaddingBottom = 20)]
	[ShowInInspector]
	[PropertySpace(16)]
	[BoxGroup(dataString)]
	[ReadOnly]
	public string FriendlyId
	{
		get => GetFriendlyId();
		// Assignments are discarded; the value always comes from GetFriendlyId.
		set { }
	}
	
	/// <summary>
	/// The 0 to 99 range fits the two tier digits of the friendly id; the slider allows 0, but
	/// TierInvalid then shows the error InfoBox.
	/// </summary>
	[VerticalGroup(verticalGroup4Prefix, PaddingBottom = 20)]
	[PropertySpace(16)]
	[BoxGroup(dataString)]
	[Range(0, 99)]
	[InfoBox("Tier Must Be Greater Than 0!!!!", InfoMessageType.Error, nameof(TierInvalid))]
	public int Tier;
	
	private bool TierInvalid() {
		return Tier <= 0; 
	}

	
	/// <summary>
	/// The 0 to 999 range fits the three index digits of the friendly id; 0 shows the error InfoBox
	/// through IndexInTierInvalid.
	/// </summary>
	[VerticalGroup(verticalGroup4Prefix, PaddingBottom = 20)]
	[BoxGroup(dataString)]
	[Range(0, 999)]
	[InfoBox("IndexInTier Must Be Greater Than 0!!!!", InfoMessageType.Error, nameof(IndexInTierInvalid))]
	public int IndexInTier;
	
	[VerticalGroup(verticalGroup4Prefix, PaddingBottom = 20)]
	[BoxGroup(dataString)]
	public GadgetFeatureType[] GadgetFeatures;

	[ListDrawerSettings(Expanded = true)]
	[ReadOnly]
	[FormerlySerializedAs("ScreenShotSettings")]
	public ScreenshotSettings GadgetScreenShotSettings;

	[ListDrawerSettings(Expanded = true)]
	[ReadOnly]
	public ScreenshotSettings AmmoScreenShotSettings;

	[ListDrawerSettings(Expanded = true)]
	[ReadOnly]
	public GadgetMenuSettings GadgetMenuSettings;

	[ListDrawerSettings(Expanded = true)]
	[ReadOnly]
	public GadgetMenuSettings ProjectileMenuSettings;

	[VerticalGroup(verticalGroup4Prefix, PaddingBottom = 20)]
	[BoxGroup(dataString)]
	public InventorySlotColorType RarityType = InventorySlotColorType.Basic;

	[VerticalGroup(verticalGroup4Prefix, PaddingBottom = 20)]
	[BoxGroup(dataString)]
	public string TextName = "";
	
	[VerticalGroup(verticalGroup4Prefix, PaddingBottom = 20)]
	[BoxGroup(dataString)]
	public float SpriteImageScale = 1.6f;

	/// <summary>
	/// Cache for GetFriendlyId; empty means not built yet, and the inspector hook rebuilds it in
	/// edit mode.
	/// </summary>
	private string friendlyId = "";
	
	private string assetName = "";

	[LabelText("Gadget Category")]
	[VerticalGroup(verticalGroup4Prefix, PaddingBottom = 20)]
	[PropertySpace(16)]
	[BoxGroup(dataString)]
	public WeaponFamily WeaponFamilyId = WeaponFamily.none;

	private bool IndexInTierInvalid()
	{
		return IndexInTier <= 0;
	}

	public System.ValueTuple<int, int> TierAndTierIndex => (Tier, IndexInTier);

	/// <summary>
	/// Acts only when Tier or IndexInTier is below 1, because the unbraced inner if is the body of
	/// the outer one. It then parses both from the asset name: GadgetItemData3-7 strips to 3-7 and
	/// splits on the dash into 3 and 7. Convert.ToInt32 throws on a non-numeric piece such as
	/// GadgetItemDataA-7.
	/// </summary>
	public void AutoSetTierAndIndex()
	{
		if(Tier < 1 || IndexInTier < 1)
		if(!name.Replace("GadgetItemData", "").IsNullOrEmpty())
		{
			var tierAndIndexString = name.Replace("GadgetItemData", "");
			var arr = tierAndIndexString.Split(new[]{ "-" }, System.StringSplitOptions.RemoveEmptyEntries);
			// Tier and IndexInTier change only when the split pieces pass IsEqualToValue(2); other
			// names leave them as they are.
			if (arr.IsEqualToValue(2))
			{
				Tier = System.Convert.ToInt32(arr[0]);
				IndexInTier = System.Convert.ToInt32(arr[1]); 
			}
		}
	}
	
	/// <summary>
	/// Reverses the friendly id layout: characters 1-2 are the tier and 3-5 the index, so g03007
	/// gives (3, 7). A part that fails to parse comes back as -1, and Substring throws if the id is
	/// shorter than six characters.
	/// </summary>
	public static Tuple<int, int> FriendlyIdToTierAndIndex(string friendlyId)
	{
		int tier = -1;
		int index = -1;
		var tierString = friendlyId.Substring(1, 2);
		var indexString = friendlyId.Substring(3, 3);
		if (!int.TryParse(tierString, out tier))
		{
			tier = -1;
		}
		if (!int.TryParse(indexString, out index))
		{
			index = -1;
		}
		return new Tuple<int, int>(tier, index);
	}
	
	/// <summary>
	/// Builds the unpadded tier-index key, for example 3-7, which is the same suffix that
	/// AutoSetTierAndIndex reads from asset names.
	/// </summary>
	public static string GetTierAndIndexLookupString(GadgetItemData data)
	{
		string tier = data.Tier.ToString();
		string index = data.IndexInTier.ToString();
		return $"{tier}-{index}";
	}
	
	/// <summary>
	/// Returns null when there is no primary prefab. For non-UI use it returns the prefab asset
	/// itself, so any change to the result alters the asset. For UI it returns a new instance under
	/// parent, or at the scene root when parent is null.
	/// </summary>
	public GameObject GetPrimaryMeshGameObject(bool isUIElement, Transform parent = null)
	{
		GameObject newGameObject = null;
		if (PrimaryGadgetMeshPrefab != null )
		{
			if (isUIElement)
			{
				// The prefab's PhotonView and active flag are turned off before Instantiate, so
				// the copy starts inactive with a disabled PhotonView; only the prefab gets both
				// back afterwards, and the copy's view stays disabled.
				var pview = PrimaryGadgetMeshPrefab.GetComponent<PhotonView>();
				if (pview != null)
				{
					pview.enabled = false;
				}

				PrimaryGadgetMeshPrefab.SetActive(false);
				
				if (parent != null)
				{
					newGameObject = Instantiate(PrimaryGadgetMeshPrefab, parent);
				}
				else
				{
					newGameObject = Instantiate(PrimaryGadgetMeshPrefab);
				}

				if (pview != null)
				{
					pview.enabled = true;
				}
				
				// The copy gets a new material with _Speed set to 0 and its line renderer is
				// hidden, so the original material is left unchanged.
				var lineRenderer = newGameObject.GetComponentInChildren<LineRenderer>(true);
				if (lineRenderer != null)
				{
					var copyMaterial = new Material(lineRenderer.material);
					copyMaterial.SetFloat("_Speed", 0f);
					lineRenderer.material = copyMaterial;
					lineRenderer.enabled = false;
				}

				PrimaryGadgetMeshPrefab.SetActive(true);
				newGameObject.SetLayer(Layer.ui, includeChildren: true);
				// DestroyImmediate removes the Weapon component at once, before the copy is
				// activated below.
				var weapon = newGameObject.GetComponent<Weapon>();
				if(weapon != null)
				{
					GameObject.DestroyImmediate(weapon);
				}
				
				// The mobile ammo counter child is found by name at any depth and hidden in the UI
				// copy.
				var ammoCounter = newGameObject.transform.FindDeepChild("AmmoCounterMobile");
				if (ammoCounter != null)
				{
					ammoCounter.SetActive(false);
				}

				float y = GadgetScreenShotSettings.Rotation.y;
				// Only the copy is rotated, so the caller's parent keeps its orientation.
				newGameObject.transform.SetLocalEulerAngleY(-90f);
				newGameObject.SetActive(true);
			}
			else
			{
				newGameObject = PrimaryGadgetMeshPrefab;
			}
		}
		return newGameObject;
	}
	
	/// <summary>
	/// Follows the same pattern as GetPrimaryMeshGameObject for the projectile prefab. Here the
	/// copy's root keeps only its Transform and LineRenderer, and the line stays visible.
	/// </summary>
	public GameObject GetProjectileMeshGameObject(bool isUIElement, Transform parent = null)
	{
		GameObject go = null;
		if (ProjectilePrefab != null )
		{
			if (isUIElement)
			{
				var pview = ProjectilePrefab.GetComponent<PhotonView>();
				if (pview != null)
				{
					pview.enabled = false;
				}

				ProjectilePrefab.SetActive(false);
				
				if (parent != null)
				{
					go = Instantiate(ProjectilePrefab, parent);
				}
				else
				{
					go = Instantiate(ProjectilePrefab);
				}

				if (pview != null)
				{
					pview.enabled = true;
				}
				
				ProjectilePrefab.SetActive(true);
						
				go.SetLayer(Layer.ui, includeChildren: true);
				// Only components on the root are collected; children keep theirs. Each one is
				// destroyed immediately, before the copy activates.
				Component[] components = go.GetComponents<Component>();
				var lineRenderer = go.GetComponent<LineRenderer>();
				
				
				components?.ForEach((item) =>
				{
					if (item != null && item != go.transform && item != lineRenderer)
					{
						GameObject.DestroyImmediate(item);
					}
				});
				
				if (lineRenderer != null)
				{
					// A new material with _Speed set to 0 replaces sharedMaterial on the copy.
					// Widths of 1 or more drop to 0.8, so 1.5 becomes 0.8 while 0.5 stays 0.5.
					var copyMaterial = new Material(lineRenderer.sharedMaterial);
					copyMaterial.SetFloat("_Speed", 0f);
					lineRenderer.sharedMaterial = copyMaterial;
					if (lineRenderer.widthMultiplier >= 1f)
						lineRenderer.widthMultiplier = 0.8f;
					lineRenderer.enabled = true;
				}
			
				go.SetActive(true);
			}
			else
			{
				go = ProjectilePrefab;
			}
		}
		return go;
	}
	
	/// <summary>
	/// Builds g plus the zero-padded tier and index, so tier 3 and index 7 give g03007. It builds
	/// only while the cache is empty, so later changes to Tier don't reach the cached value.
	/// </summary>
	private string GetFriendlyId()
	{
		if (friendlyId.IsNullOrEmpty())
		{
			friendlyId = $"g{Tier:00}{IndexInTier:000}".ToLower();
		}
		return friendlyId;
	}

	/// <summary>
	/// Odin calls this each time the inspector draws. In the editor outside play mode, it derives
	/// Tier and IndexInTier from the name again, rebuilds friendlyId and assetName, and logs an
	/// error for each value below 1.
	/// </summary>
	[OnInspectorGUI]
	private void InitializeFriendlyId()
	{
		if (Application.isEditor && !Application.isPlaying)
		{
			AutoSetTierAndIndex();
			
			friendlyId = "g";
			if (Tier < 1)
			{
				Debug.LogError($"Tier must be greater than 0.");
				friendlyId = "No Tier Set For: " + name;
			}

			if (IndexInTier < 1)
			{
				Debug.LogError($"IndexInTier must be greater than 0.");
				friendlyId = "No IndexInTier Set For: " + name;
			}
			
			friendlyId += string.Format("{0:00}", Tier).ToLower();
			friendlyId += string.Format("{0:000}", IndexInTier).ToLower();
			assetName = $"GadgetItemData{Tier}-{IndexInTier}";
		}
	}

	/// <summary>
	/// Calls the initializer, which does nothing unless the editor is outside play mode.
	/// </summary>
	protected void Start()
	{
		Debug.LogWarning($"InitializeFriendlyId");
		InitializeFriendlyId();
	}
}
