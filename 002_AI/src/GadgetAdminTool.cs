using System;
using System.Collections;
using System.Collections.Generic;
using u;
using UI.Systems.Social.Profile;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Admin tool for setting gadgets.
/// </summary>
public class GadgetAdminTool : MonoBehaviour
{
	/// <summary>
	/// The _components.
	/// </summary>
	[SerializeField]
	private Components _components;

	/// <summary>
	/// The _prefabs.
	/// </summary>
	[SerializeField]
	private Prefabs _prefabs;

	#region Serialized Fields

	[Serializable]
	private class Components
	{
		#region Serialized Fields

		/// <summary>
		/// The applied screen.
		/// </summary>
		[SerializeField]
		internal GameObject appliedScreen;

		/// <summary>
		/// The unlocking juice.
		/// </summary>
		[SerializeField]
		internal GameObject unlockJuice;

		/// <summary>
		/// The gadget container.
		/// </summary>
		[SerializeField]
		internal RectTransform gadgetContainer;

		/// <summary>
		/// Constant magazine checkbox.
		/// </summary>
		[SerializeField]
		internal GameObject bottomlessClip;

		#endregion Serialized Fields
	}

	[Serializable]
	private class Prefabs
	{
		#region Serialized Fields

		/// <summary>
		/// The gadget admin tool gadget.
		/// </summary>
		[SerializeField]
		internal GadgetAdminToolGadget gadgetAdminToolGadget;

		#endregion Serialized Fields
	}

	#endregion Serialized Fields

	/// <summary>
	/// Initializes the instance.
	/// </summary>
	internal void Initialize()
	{
		// Registers these toggles to be run by AdminTool among its startup actions.
		AdminTool.RegisterProspectStartupAction(StartupAdminAction.gadgetsBottomlessClip, UE_BottomlessClip);
		AdminTool.RegisterProspectStartupAction(StartupAdminAction.gadgetsUnlockAll, UE_UnlockAll);
	}

	#region Unity Lifecycle Methods

	/// <summary>
	/// Awake method.
	/// </summary>
	private void Awake()
	{
		PopulateGadgets();
	}

	#endregion Unity Lifecycle Methods

	#region Public Utility Methods

	/// <summary>
	/// Unlocks all.
	/// </summary>
	public void UE_UnlockAll()
	{
		ServerUnlockAllGadgets();

		StartCoroutine(AppliedDelayed());
	}

	/// <summary>
	/// Locks all.
	/// </summary>
	public void UE_LockAll()
	{
		ServerLockAllGizmos();

		StartCoroutine(AppliedDelayed());
	}

	/// <summary>
	/// Endless ammo
	/// </summary>
	public void UE_BottomlessClip()
	{
		_components.bottomlessClip.SetActive(!_components.bottomlessClip.activeSelf);

		// The flag follows the checkbox, so each call flips unlimited ammo.
		Weapon.bottomlessClip = _components.bottomlessClip.activeSelf;
	}

	#region Server Actions

	/// <summary>
	/// Server call for unlocking the gadgets.
	/// </summary>
	private void ServerUnlockAllGadgets()
	{
		WWWForm parameters = new WWWForm();

		// Requests only gadgets not already owned, one repeated "gadget" field each.
		foreach (var gadgetRecord in InventoryManager.GadgetRecordCache)
		{
			if (gadgetRecord.State != GadgetState.OWNED)
			{
				parameters.AddField("gadget", gadgetRecord.friendlyId);
			}
		}

		// Unlocks for the local user only; there is no target field.
		Server.Send<GadgetsInventoryPostResponse>($"player/{LoginManager.ugid}/gadgets/give", parameters, data =>
		{
			SingleMonoBehaviour<MarketplaceController>.instance.RefreshAfterClaim();
			InventoryManager.SetAllGadgetsUnlockedForAdmins(true);
			InventoryManager.UpdateInventory(InventoryType.None, true);
		});
	}

	/// <summary>
	/// Server call for locking inventory.
	/// </summary>
	private void ServerLockAllGizmos()
	{
		WWWForm parameters = new WWWForm();

		// Only these two gadget IDs are sent to the reset endpoint.
		parameters.AddField("gadget", "g01001");
		parameters.AddField("gadget", "g01002");

		Server.Send<GizmoResetResponse>($"player/{LoginManager.ugid}/gadgets/reset", parameters, data =>
		{
			SingleMonoBehaviour<MarketplaceController>.instance.RefreshAfterClaim();
			InventoryManager.UpdateInventory(InventoryType.None, true);
		});
	}

	#endregion Server Actions

	/// <summary>
	/// Unlockings the delayed.
	/// </summary>
	/// <returns>The delayed.</returns>
	private IEnumerator AppliedDelayed()
	{
		yield return new WaitForSeconds(1.5f);

		_components.appliedScreen.SetActive(true);
		_components.unlockJuice.SetActive(false);
	}

	#endregion Public Utility Methods

	#region Appliance Methods

	/// <summary>
	/// Populates all gadgets.
	/// </summary>
	private void PopulateGadgets()
	{
		foreach (var gadgetRecord in InventoryManager.GadgetRecordCache)
		{
			// One row per cached gadget, built once in Awake, so later cache changes are not
			// shown.
			Instantiate(_prefabs.gadgetAdminToolGadget.gameObject, _components.gadgetContainer, false).GetComponent<GadgetAdminToolGadget>().Populate(gadgetRecord);
		}
	}

	#endregion Appliance Methods
}

/// <summary>
/// One clickable row in the gadget list that equips its gadget on the local player.
/// </summary>
public class GadgetAdminToolGadget : MonoBehaviour
{
	[SerializeField]
	private Components _components;
	private Data _data = new Data();

	#region Serialized Fields

	[Serializable]
	private class Components
	{
		#region Serialized Fields

		/// <summary>
		/// The image.
		/// </summary>
		[SerializeField]
		internal Image image;

		/// <summary>
		/// The text.
		/// </summary>
		[SerializeField]
		internal TMPro.TextMeshProUGUI text;

		#endregion Serialized Fields
	}

	private class Data
	{
		internal GadgetRecord gadgetRecord;
	}

	#endregion Serialized Fields

	/// <summary>
	/// Populate the weapon.
	/// </summary>
	/// <param name="gadgetRecord">Gadget record.</param>
	internal void Populate(GadgetRecord gadgetRecord)
	{
		_data.gadgetRecord = gadgetRecord;

		_components.image.sprite = gadgetRecord.GadgetSprite;

		(int level, int xp) = gadgetRecord.GetTierAndTierIndex();

		_components.text.text = string.Format("{0} : [{1}] -> [{2}]", gadgetRecord.GadgetLabelText, level, xp);
	}

	#region Public Utility Methods

	/// <summary>
	/// Equips the gadget and closes the admin tool.
	/// </summary>
	public void UE_Click()
	{
		// Equips with index 0 and null, then closes the admin window.
		PlayerCharacter.localInstance.CmdSetWeapon(_data.gadgetRecord, 0, null);

		SingleWindow<AdminTool>.instance.Pop();
	}

	#endregion Public Utility Methods
}
