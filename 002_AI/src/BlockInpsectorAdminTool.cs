/*
 * Lets an admin point at a placed block, by touch or by holding the left mouse button, and shows
 * who created it. Each frame, Update raycasts from the screen point, takes the VoxelData on the
 * hit collider, and either labels it a commons block or fetches the creator's profile. That
 * profile becomes the shared selection: its blocks are outlined, the previous user's outlines are
 * cleared, and UE_DeleteBlocks and UE_Unpin act on it.
 */
using System;
using TMPro;
using UI.Systems.Social.Profile;
using UnityEngine;
using UnityEngine.UI;

public class BlockInpsectorAdminTool : MonoBehaviour
{
	[SerializeField]
	private Components _components;
	[SerializeField]
	private Data _data;

	#region Unity Lifecycle Methods

	private void OnEnable()
	{
		// Starting with no selection means the first block inspected after enabling always fetches
		// a profile.
		_data.selectedProfile = null;

		_components.inspectedItemText.text = string.Empty;
		_components.inspectedItemAvatarImage.sprite = null;
	}

	private void Update()
	{
		UpdateInspection();
	}

    #endregion Unity Lifecycle Methods

    #region Inspection Methods

	private void UpdateInspection()
	{
		VoxelData voxelData = null;

		// Check mouse position on PC and Mobile
		foreach (Touch touch in Input.touches)
		{
			voxelData = GetVoxelData(touch.position);

			if (voxelData != null)
			{
				break;
			}
		}

		// The mouse is read only when no touch hit a block, so a touch that hits a block takes
		// priority.
		if (voxelData == null && Input.GetMouseButton(0))
		{
			voxelData = GetVoxelData(Input.mousePosition);
		}

		PopulateDetails(voxelData);
    }

	private VoxelData GetVoxelData(Vector2 screenPosition)
	{
		if (Physics.Raycast(SingleMonoBehaviour<CameraManager>.instance.ScreenPointToRay(screenPosition), out RaycastHit raycastHit))
		{
			VoxelData voxelData = raycastHit.collider.gameObject.GetComponent<VoxelData>();

			if (voxelData != null)
			{
				return voxelData;
			}
		}

		return null;
	}

	private void PopulateDetails(VoxelData voxelData)
	{
		// A frame with no hit keeps the last shown name, image and outlines.
		if (voxelData == null)
		{
			return;
		}

		// A creatorUgid of -1 gets a fixed label, and the current selection and its outlines are
		// left unchanged.
		if (voxelData.creatorUgid == -1)
		{
			_components.inspectedItemText.text = "COMMONS BLOCK";
			_components.inspectedItemAvatarImage.sprite = null;

			return;
		}

		// Update calls this every frame while the pointer is held, so this check stops the same
		// creator's profile from being fetched again.
		if (_data.selectedProfile != null && _data.selectedProfile.ugid == voxelData.creatorUgid)
		{
			return;
		}

		ProfileData.Get(voxelData.creatorUgid, (profileData) => { PopulateDetails(profileData, voxelData); });
	}

	private void PopulateDetails(ProfileData profileData, VoxelData voxelData)
	{
		// Clears the old user's outlines before the swap, so only one user's blocks are
		// highlighted.
		if (_data.selectedProfile != null)
		{
			SelectBlocks(_data.selectedProfile, false);
			_data.selectedProfile = null;
		}

		_data.selectedProfile = profileData;
		SelectBlocks(_data.selectedProfile, true);

		_components.inspectedItemText.text = $"[{profileData.ugid}] {profileData.name}";

		// The sprite arrives in a callback and replaces the image shown at that moment.
		profileData.GetAvatarImage(sprite =>
		{
			_components.inspectedItemAvatarImage.sprite = sprite;
		});
    }

	#endregion Inspection Methods

	#region Public Utility Methods

	/// <summary>
	/// Deletes the blocks of the selected user.
	/// </summary>
	public void UE_DeleteBlocks()
	{
		if (_data.selectedProfile == null)
		{
			return;
		}

		ConstructionManager.RemoveBlocksBelongingToUserAdmin(_data.selectedProfile.ugid);
	}

	/// <summary>
	/// Hides the tool and clears the selection.
	/// </summary>
	public void UE_Unpin()
	{
		// Deactivating also stops Update, so no new selection can start while the outlines are
		// being cleared.
		gameObject.SetActive(false);

		if (_data.selectedProfile != null)
		{
			SelectBlocks(_data.selectedProfile, false);
			_data.selectedProfile = null;
		}
	}

	/// <summary>
	/// Toggles the outline for the blocks of a user.
	/// </summary>
	/// <param name="profileData">Profile data.</param>
	/// <param name="state">If set to <c>true</c> state.</param>
	private void SelectBlocks(ProfileData profileData, bool state)
	{
		var blockObjects = ConstructionManager.GetAllBlockObjectsForUser(profileData.ugid);

		foreach (var blockObject in blockObjects)
		{
			if (state)
			{
				UGen.SetOutline(blockObject, 6f, _data.selectionColor, true);
			}
			else
			{
				UGen.ClearOutline(blockObject);
			}
		}
	}

	#endregion Public Utility Methods

	#region Serialized Fields

	[Serializable]
	private class Components
	{
		#region Serialized Fields

		/// <summary>
		/// The _inspected item avatar image.
		/// </summary>
		[SerializeField]
		internal Image inspectedItemAvatarImage;

		/// <summary>
		/// The inspected item text.
		/// </summary>
		[SerializeField]
		internal TextMeshProUGUI inspectedItemText;

		#endregion Serialized Fields
	}

	[Serializable]
	private class Data
	{
		#region Serialized Fields

		/// <summary>
		/// The _selection color.
		/// </summary>
		[SerializeField]
		internal Color selectionColor;

		#endregion Serialized Fields

		internal ProfileData selectedProfile;
	}

	#endregion Serialized Fields
}
