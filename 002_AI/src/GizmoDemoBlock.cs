/*
 * When the game enters destruction state, each demo block appends itself to a static registry,
 * takes its position there as a demo index and adds a box collider. A coroutine waits for the demo
 * cache and marketplace, fetches the gizmo record and SKU for that index, and writes the SKU label
 * on both signs. It then downloads the gizmo's voxel data and builds a half-scale copy under
 * gizmoDemoParent with that copy's colliders turned off. Grabbing calls Triggered, which opens the
 * inspector on the gizmo or, on the very first use, deploys it to the player.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvviNex.TRoutines;
using UnityEngine;
using TMPro;
using EvviNex;
using UnityEngine.Networking;

public class GizmoDemoBlock : VoxelData
{
	[SerializeField] Transform gizmoDemoParent;
	[SerializeField] private Vector3 gizmoDemoOffset = Vector3.zero;
	[SerializeField] private float offsetColiderSize = 5.1f;
	[SerializeField] private TextMeshPro demoBlockFrontSign;
	[SerializeField] private TextMeshPro demoBlockBackSign;
	
	/// <summary>
	/// Meta sort values that AdjustDemoGizmo shifts 8 units along -x in a toybox outpost;
	/// commonsIds does the same in a commons outpost.
	/// </summary>
	private int[] toyboxIds = new []{4, 5, 6};
	private int[] commonsIds = new []{9, 10};
	private const int gizmoCount = 10;
	
	/// <summary>
	/// PlayerPrefs key holding how many times any demo block has been triggered; every instance
	/// uses the same key.
	/// </summary>
	private string hasUsedGizmoDemo = "hasUsedGizmoDemoKey";

	/// <summary>
	/// Registry of blocks seen in destruction state; a block's position in it at registration
	/// becomes its demo index.
	/// </summary>
	internal static GizmoDemoBlock[] instances = new GizmoDemoBlock[0];

	private BoxCollider gizmoDemoCollider;
	
	private GizmoRecord gizmoRecord;
	private SkuData gizmoSku;
	/// <summary>
	/// Static, so only one block across all instances downloads its gizmo at a time.
	/// </summary>
	private static bool isLoadingGizmo = false;
	private int gizmoDemoIndex;

	public int GizmoId => gizmoRecord != null ? gizmoRecord.id : 0;

	/// <summary>
	/// In a commons outpost indices start at 6, so the first block registered reads demo record 6
	/// and the second reads 7.
	/// </summary>
	private int idOffset => GameStateManager.IsCommonsOutpost ? 6 : 0;

	private NUXElement nuxElement => gizmoDemoParent.GetComponentInChildren<NUXElement>();
	
	public override bool CanInteract(bool hasWeapon, IHandInteractable currentlyHolding) => true;

	public override GameObject Grabbed()
	{
		Triggered();
		return null;
	}

	[SerializeField] private Material _promptMaterial;
	
	public override void ModeChanged( GameState priorState )
	{
		base.ModeChanged( priorState );
		// The Contains check stops a block from registering twice and adding a second collider
		// when destruction state is entered again.
		if ( GameStateManager.isStateDestruction && !instances.Contains( this ) )
		{
			// For example, with two blocks already registered outside a commons outpost, this
			// block gets index 2.
			gizmoDemoIndex = instances.Length + idOffset; // This block is about to get added at the end of instances
			UGen.Add( ref instances, this );
			gizmoDemoCollider = gameObject.AddComponent<BoxCollider>();
			gizmoDemoCollider.size = new Vector3(offsetColiderSize, offsetColiderSize, offsetColiderSize);
			gizmoDemoCollider.enabled = true;
			GrabGizmoData().Start( true );
		}
	}

	private IEnumerator GrabGizmoData()
	{
		yield return new WaitUntil(() => InventoryManager.DemoCacheIsReady() && SingleMonoBehaviour<MarketplaceController>.instance.IsInitialized);
		
		gizmoRecord = InventoryManager.GetDemoGizmoRecordByIndex(gizmoDemoIndex);

		// The gizmo id is mapped to a marketplace SKU, and that SKU's id is looked up again
		// through SkuData to get the label.
		gizmoSku = SkuData.GetSkuById( SingleMonoBehaviour<MarketplaceController>.instance.GetSkuByGizmoId(gizmoRecord.id).id );

		gizmoRecord.PreloadThumbnail();

		demoBlockFrontSign.SetText( gizmoSku.Label );
		demoBlockBackSign.SetText( gizmoSku.Label );
		// The record's voxels field is used as the download URL.
		TRoutine.Start( this, LoadDemoGizmoAsync( gizmoRecord.voxels ), true );
	}
	
	void OnDestroy()
	{
		UGen.RemoveObject( ref instances, this );
		if(gizmoDemoCollider)
		{
			gizmoDemoCollider.enabled = false;
			Destroy(gizmoDemoCollider);
		}
	}

	private void DisableAllComponents()
	{
		MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>( true );

		if ( meshRenderers.IsGreaterThanZero() )
		{
			meshRenderers.ForEach( r => r.enabled = false );
		}

		TextMeshPro[] textMeshPros = GetComponentsInChildren<TextMeshPro>( true );

		if ( textMeshPros.IsGreaterThanZero() )
		{
			textMeshPros.ForEach( t => t.enabled = false );
		}

		Collider parentCollider = GetComponent<Collider>();
		if( parentCollider != null )
		{
			parentCollider.enabled = false;
		}
	}

	/// <summary>
	/// Records with id 6 or 19 keep their NUX element and get the test-drive material; all others
	/// hide it.
	/// </summary>
	private bool isTutGizmo => gizmoRecord.id == 6 || gizmoRecord.id == 19;

	private IEnumerator LoadDemoGizmoAsync( string url )
	{
		// No yield falls between leaving this wait and setting the flag, so no other block can
		// start a download in between.
		yield return new WaitUntil(() => !isLoadingGizmo);

		UnityWebRequest www = UnityWebRequest.Get( url );

		isLoadingGizmo = true;

		yield return www.SendWebRequest();

		// The flag is cleared before the error check, so a failed download does not hold up other
		// blocks.
		isLoadingGizmo = false;

		if ( !UGen.IsNullOrEmpty( www.error ) )
		{
			UGen.Exception( "FailedToLoadGizmo", new Dictionary<string, string>
				{
					{ "url", url },
					{ "error", www.error }
				} );
			yield break;
		}

		if ( gameObject == null )
		{
			Debug.LogError( "no parent, " + transform + ", " + gizmoDemoParent );
			yield break;
		}

		// AdjustDemoGizmo is passed as a callback to the loader rather than called here.
		GameArchive.LoadGameDataFromVoxelsOntoTransform( www.downloadHandler.data, gizmoDemoParent, 0xFFFFFFFE, AdjustDemoGizmo );

		www.Dispose();

		// Only active colliders under gizmoDemoParent are disabled, so the displayed copy does not
		// collide.
		Collider[] childColliders = gizmoDemoParent.GetComponentsInChildren<Collider>();

		foreach ( Collider col in childColliders )
		{
			col.enabled = false;
		}

		yield return NUXManager.WaitForInstanceToInitialize();

		// Applies only while the test-drive target is incomplete and only to tutorial gizmos,
		// appending the test-drive material to every renderer, inactive ones included.
		if ( !NUXManager.instance.HasCompletedTarget( NUXTarget.GizmoTestDriveAssociation ) && isTutGizmo )
		{
			MeshRenderer[] renderers = gizmoDemoParent.GetComponentsInChildren<MeshRenderer>( true );

			foreach ( MeshRenderer r in renderers )
			{
				List<Material> mats = new List<Material>( r.materials );
				mats.Add( NUXManager.instance.TestDriveMaterial );
				r.materials = mats.ToArray();
			}
		}
	}

	private void AdjustDemoGizmo()
	{
		gizmoDemoParent.localScale = new Vector3( 0.5f, 0.5f, 0.5f );
		gizmoDemoParent.localPosition = gizmoDemoOffset;

		// Raises the box by half its height so it rests on the offset; with size 5.1 and a zero
		// offset, the center is (0, 2.55, 0).
		gizmoDemoCollider.center = new Vector3( gizmoDemoOffset.x, gizmoDemoCollider.size.y * 0.5f + gizmoDemoOffset.y, gizmoDemoOffset.z );

		if ( GameStateManager.IsToyboxOutpost && toyboxIds.Contains( gizmoRecord.meta.sort ) )
		{
			gizmoDemoCollider.center -=  new Vector3(8, 0, 0);
			gizmoDemoParent.localPosition -= new Vector3(8, 0, 0); // Move forward for visual aesthetic
		}
		else if ( GameStateManager.IsCommonsOutpost && commonsIds.Contains( gizmoRecord.meta.sort ) )
		{
			gizmoDemoCollider.center -= new Vector3(8, 0, 0);
			gizmoDemoParent.localPosition -= new Vector3(8, 0, 0); // Move forward for visual aesthetic
		}

		if ( !isTutGizmo )
		{
			nuxElement.ForceSetAchieved();
			nuxElement.gameObject.SetActive( false );
		}
	}

	public void Triggered()
	{
		// Outside destruction state the grab does nothing, and the use count stays the same.
		if ( !GameStateManager.isStateDestruction ) return;

		PlayerCharacter.localInstance.lastUsedDemoBlock = gizmoDemoParent;

		// Once NUX has identified the player, the movement or welcome target advances to test
		// drive; the prompt is stopped whatever the target.
		if ( NUXManager.instance.state != NUXState.NotYetIdentified )
		{
			if ( NUXManager.instance.target == NUXTarget.MovementAssociation || NUXManager.instance.target == NUXTarget.WelcomeAssociation )
			{
				NUXManager.instance.SetTarget( NUXTarget.GizmoTestDriveAssociation );
			}

			NUXManager.instance.StopTestDrivePrompt();
		}

		int index = PlayerPrefs.GetInt( hasUsedGizmoDemo, 0 );
		// The first trigger reads 0 and deploys the gizmo. The count is then stored as 1, so later
		// triggers open the inspector.
		if ( index > 0 ) // player has opened this
		{
			SingleWindow<GizmoInspector>.instance.slideIndices = null;
			SingleWindow<GizmoInspector>.instance.OpenDemo( gizmoRecord.id );
		}
		else
		{
			if ( PlayerCharacter.localInstance )
			{
				GizmoRecord deployedGizmo =
					PlayerCharacter.localInstance.DeployDemoGizmo( gizmoRecord.id, true );

				// The tray is shown with gizmoRecord, and the deployed record is used only if
				// gizmoRecord is null.
				SingleMonoBehaviourAuto<GizmoLoadoutTray>.instance.Show( gizmoRecord ?? deployedGizmo );
			}
		}

		// Incremented on both branches, even when no local player exists to deploy to.
		PlayerPrefs.SetInt( hasUsedGizmoDemo, ++index );
	}
}
