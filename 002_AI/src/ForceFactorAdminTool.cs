using System;
using System.Collections;
using TMPro;
using u;
using UnityEngine;

/// <summary>
/// The admin tool for managing force factors.
/// </summary>
public class ForceFactorAdminTool : MonoBehaviour
{
	/// <summary>
	/// The _components.
	/// </summary>
	[SerializeField]
	private Components _components;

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
		/// The apply juice.
		/// </summary>
		[SerializeField]
		internal GameObject applyJuice;

		/// <summary>
		/// The ugid input.
		/// </summary>
		[SerializeField]
		internal TMP_InputField ugidInput;

		/// <summary>
		/// The play field input.
		/// </summary>
		[SerializeField]
		internal TMP_InputField playInput;

		/// <summary>
		/// The build field input.
		/// </summary>
		[SerializeField]
		internal TMP_InputField buildInput;

		/// <summary>
		/// The citizen field input.
		/// </summary>
		[SerializeField]
		internal TMP_InputField citizenInput;

		#endregion Serialized Fields
	}

	#endregion Serialized Fields

	#region Unity Lifecycle Methods

	/// <summary>
	/// Awake method.
	/// </summary>
	private void Awake()
	{
		// Defaults the target to the local user once, at Awake.
		_components.ugidInput.text = LoginManager.ugid.ToString();
	}

	#endregion Unity Lifecycle Methods

	#region Public Utility Methods

	/// <summary>
	/// Applies this instance.
	/// </summary>
	public void UE_Apply()
	{
		// Needs a ugid and at least one non-empty amount; "0" counts as non-empty, yet zero is not
		// sent.
		if (!CanApply())
		{
			return;
		}

		SendToServer();

		StartCoroutine(AppliedDelayed());
	}

	/// <summary>
	/// Resets the force factors.
	/// </summary>
	public void UE_Reset()
	{
		ServerResetForceFactor();

		StartCoroutine(AppliedDelayed());
	}

	#endregion Public Utility Methods

	#region Server Methods

	/// <summary>
	/// Sends to server.
	/// </summary>
	private void SendToServer()
	{
		_components.applyJuice.SetActive(true);

		WWWForm parameters = new WWWForm();

		int playAmount = _components.playInput.text == string.Empty ? 0 : int.Parse(_components.playInput.text);
		int citizenAmount = _components.citizenInput.text == string.Empty ? 0 : int.Parse(_components.citizenInput.text);
		int buildAmount = _components.buildInput.text == string.Empty ? 0 : int.Parse(_components.buildInput.text);

		// Only positive amounts are sent; this path never lowers XP.
		if (playAmount > 0)
		{
			parameters.AddField("play", playAmount);
		}

		if (buildAmount > 0)
		{
			parameters.AddField("build", buildAmount);
		}

		if (citizenAmount > 0)
		{
			parameters.AddField("citizen", citizenAmount);
		}

		Server.Send<AddXpResponse>("player/" + _components.ugidInput.text + "/xp/give", parameters, data => { });
	}

	/// <summary>
	/// Server reset call
	/// </summary>
	private void ServerResetForceFactor()
	{
		WWWForm parameters = new WWWForm();
		// Adds an empty field, presumably so the form body is not empty.
		parameters.AddField("", "");

		// Always resets the local user regardless of the ugid field, and the path ends with a
		// space.
		Server.Send<ResetForceFactorResponse>($"player/{LoginManager.ugid}/forcefactor/reset ", parameters, data =>
		{
			SingleMonoBehaviour<MarketplaceController>.instance.RefreshAfterClaim();
			InventoryManager.SetAllGadgetsUnlockedForAdmins(false);
			InventoryManager.UpdateInventory(InventoryType.None, true);

			// Sets the cached level back to 1 to match the server reset.
			SettingsManager.forceFactorLevelCache = 1;
		});
	}

	#endregion Server Methods

	#region Appliance Methods

	/// <summary>
	/// Applies the delayed.
	/// </summary>
	/// <returns></returns>
	private IEnumerator AppliedDelayed()
	{
		yield return new WaitForSeconds(1.5f);

		_components.appliedScreen.SetActive(true);
		_components.applyJuice.SetActive(false);

		ClearAll();
	}

	#endregion Appliance Methods

	#region Utility Methods

	/// <summary>
	/// Determines whether this instance can apply.
	/// </summary>
	/// <returns><c>true</c> if this instance can apply; otherwise, <c>false</c>.</returns>
	private bool CanApply()
	{
		if (_components.ugidInput.text == string.Empty)
		{
			return false;
		}

		if (_components.playInput.text != string.Empty)
		{
			return true;
		}

		if (_components.buildInput.text != string.Empty)
		{
			return true;
		}

		if (_components.citizenInput.text != string.Empty)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Clears all.
	/// </summary>
	private void ClearAll()
	{
		// Fills the fields with "0" rather than empty, so CanApply accepts them next time and
		// sends an empty form.
		_components.playInput.text = "0";
		_components.citizenInput.text = "0";
		_components.buildInput.text = "0";
	}

	#endregion Utility Methods
}
