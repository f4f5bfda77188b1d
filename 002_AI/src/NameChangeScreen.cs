/*
 * The display name change window. Saving trims the input, ignores empty names, rejects the current
 * name, locks input and asks the server whether the name is available. If it is, a free rename
 * goes straight to the rename request. Otherwise the rename SKU from the controller's first
 * special record is bought, the local rename count goes up by one, and the rename request follows.
 * A successful rename updates the player's name, the Photon nickname and the options display, then
 * shows the success screen. Each failure unlocks input and shows an error message.
 */
using Photon.Pun;
using Daldatec;
using TMPro;
using UI.Systems.Social.Chat;
using UnityEngine;
using UnityEngine.UI;

public class NameChangeScreen : SingleWindow<NameChangeScreen>
{
	[System.Serializable]
	private struct Components
	{
		[SerializeField]
		internal GameObject container;

		[SerializeField]
		internal TMP_InputField nameInputField;

		[SerializeField]
		internal Image mainAvatarImage;

		[SerializeField]
		internal Button freeButton;

		[SerializeField]
		internal Button buyButton;

		[SerializeField]
		internal Button cancelButton;

		[SerializeField]
		internal GameObject successScreenContainer;

		[SerializeField]
		internal Image successAvatarImage;

		[SerializeField]
		internal TextMeshProUGUI successScreenUsernameText;

		[SerializeField]
		internal TextMeshProUGUI errorText;
	}

	[SerializeField]
	private Components _components;

	/// <summary>
	/// This is reset to false on every Push, so a caller that wants the profile view after closing
	/// must set it after pushing.
	/// </summary>
	internal bool showProfileOnClose;

	/// <summary>
	/// Holds the trimmed name from the last save, which is reused after the rename purchase and on
	/// rename success.
	/// </summary>
	private string _nameAttempt;

	private int _renameCost
	{
		get
		{
			int sku = SingleMonoBehaviour<MarketplaceController>.instance.specialRecords[0].sku;
			SkuRecord skuById = SingleMonoBehaviour<MarketplaceController>.instance.GetSkuById(sku);
			if (skuById == null)
			{
				return 0;
			}
			_ = skuById.BasePrice;
			return skuById.BasePrice;
		}
	}

	private bool _hasFreeRename => LoginManager.player.renames > 0;

	public override void Push(bool isModal = false)
	{
		base.Push(isModal);
		showProfileOnClose = false;
		Populate();
	}

	public override void Pop()
	{
		base.Pop();
		// Every Pop reopens currency purchase, so callers that need it closed must close it
		// afterwards, as UE_ConfirmSuccess does.
		SingleMonoBehaviour<MarketplaceController>.instance.OpenCurrencyPurchase();
	}

	private void Populate()
	{
		ClearErrorLog();
		ShowSuccessScreen(state: false);
		SetSaveFreeButton(_hasFreeRename);
		_components.nameInputField.text = LoginManager.player.name;
		AvatarPortraitCache.Get(LoginManager.character.avatar_url, SetAvatarSprites);
	}

	private void SetUserInputText(string name)
	{
		_components.nameInputField.text = name;
	}

	private void SetAvatarSprites(Sprite sprite)
	{
		_components.mainAvatarImage.sprite = sprite;
		_components.successAvatarImage.sprite = sprite;
	}

	private void ClearErrorLog()
	{
		LogError("");
	}

	private void LogError(string text)
	{
		_components.errorText.text = text;
	}

	public void UE_TrySave()
	{
		_nameAttempt = _components.nameInputField.text.Trim();
		TryRenameTo(_nameAttempt);
	}

	public void UE_ConfirmSuccess()
	{
		Pop();
		// Closes the currency purchase that Pop just reopened, then refreshes the names shown in
		// chat.
		SingleMonoBehaviour<MarketplaceController>.instance.CloseCurrencyPurchase();
		SingleWindow<ChatManager>.instance.RefreshNames();
		if (showProfileOnClose)
		{
			SingleMonoBehaviour<MarketplaceController>.instance.CloseCurrencyPurchase();
			SingleWindow<PersonalProfileView>.instance.Push();
		}
	}

	public void UE_Cancel()
	{
		UGen.GALogEvent("NmChange_Cancel");
		Pop();
		if (showProfileOnClose)
		{
			SingleMonoBehaviour<MarketplaceController>.instance.CloseCurrencyPurchase();
			SingleWindow<PersonalProfileView>.instance.Push();
		}
	}

	public void UE_TryRandomizeName()
	{
		LockInput(state: true);
		GetRandomNameFromServer();
	}

	public void TryRenameTo(string name)
	{
		// Null or empty names are ignored with no message, and input stays unlocked.
		if (!UGen.IsNullOrEmpty(name))
		{
			// The comparison is exact and case-sensitive, so a change in letter case alone goes on
			// to the server check.
			if (name == LoginManager.player.name)
			{
				LogError("The name entered is the same as your current name. Please choose another name.");
				return;
			}
			// Input stays locked until a success or failure callback in the server chain unlocks
			// it.
			LockInput(state: true);
			ClearErrorLog();
			TryVerifyNameOnServer(name);
		}
	}

	private void GetRandomNameFromServer()
	{
		u.Server.Send<RandomUsernameResponse>("random/name", delegate(RandomUsernameResponse data)
		{
			OnRandomNameSucess(data);
		}, delegate
		{
			OnRandomNameFailure();
		});
	}

	private void OnRandomNameSucess(RandomUsernameResponse data)
	{
		// On success the random name only fills the input field; saving still needs UE_TrySave.
		LockInput(state: false);
		SetUserInputText(data.name);
	}

	private void OnRandomNameFailure()
	{
		LockInput(state: false);
	}

	private void TryChangeNameOnServer(string name)
	{
		WWWForm form = new WWWForm();
		form.AddField("dname", name);
		// Posts the new name as the dname field to the rename endpoint of the user's ugid.
		u.Server.Send<NewUserNameResponse>("player/" + LoginManager.user.ugid + "/rename", form, delegate(NewUserNameResponse data)
		{
			OnNameChangeSuccess(data);
		}, delegate
		{
			OnNameChangeFailure();
		});
	}

	private void OnNameChangeSuccess(NewUserNameResponse data)
	{
		LockInput(state: false);
		// The client is updated with the stored _nameAttempt, not with data from the response.
		SetNameInClient(_nameAttempt);
	}

	private void OnNameChangeFailure()
	{
		LogError("An unknown error occured. Please choose another name.");
		LockInput(state: false);
	}

	private void TryVerifyNameOnServer(string name)
	{
		WWWForm form = new WWWForm();
		form.AddField("dname", name);
		u.Server.Send<VerifyUsernameResponse>("availability/dname", form, delegate
		{
			OnVerificationSuccess(name);
		}, delegate(ErrorMap errorMap)
		{
			OnVerificationFailure(errorMap);
		});
	}

	private void OnVerificationSuccess(string name)
	{
		// A free rename skips the purchase.
		if (_hasFreeRename)
		{
			TryChangeNameOnServer(name);
			return;
		}
		MarketplaceItemsResponse.SpecialRecord specialRecord = SingleMonoBehaviour<MarketplaceController>.instance.specialRecords[0];
		// Buys one unit of the rename SKU at the special record's price id.
		u.Server.PostSkuBuy(specialRecord.sku, specialRecord.PriceId, 1, OnPurchasedRenameSuccess, OnPurchasedRenameFailure);
	}

	private void OnVerificationFailure(ErrorMap errors)
	{
		LockInput(state: false);
		LogError("An unknown error occured. Please choose another name.");
		// The generic message stays if neither the name field nor the dname field has an entry.
		// Example: a dname code "USED" replaces it with the unavailable-name message.
		System.Collections.Generic.Dictionary<string, string[]> formErrors = errors["form"];
		if (formErrors.TryGetValue("name", out var errorCodes) || formErrors.TryGetValue("dname", out errorCodes))
		{
			// Only the first error code for the field is used, and it is also logged as an event.
			string errorCode = errorCodes[0];
			UGen.GALogEvent("Rename" + errorCode);
			if (errorCode == "USED")
			{
				LogError("This display name is unavailable. Please choose another name.");
			}
			else if (errorCode == "PROFANE")
			{
				LogError("This display name contains profane words. Please choose another name.");
			}
			else if (errorCode == "RESERVED")
			{
				LogError("This display name contains reserved words. Please choose another name.");
			}
			else if (errorCode == "INVALID")
			{
				LogError("This display name contains invalid characters. Only letters, numbers, and spaces are permitted.");
			}
			else
			{
				LogError("An unknown error occured. Please choose another name.");
			}
		}
	}

	private void OnPurchasedRenameSuccess(SkuBuyResponse skuBuyResponse)
	{
		// The purchased rename is added locally, and for non-admin users the decrement in
		// SetNameInClient then uses it up.
		LoginManager.player.renames++;
		TryChangeNameOnServer(_nameAttempt);
	}

	private void OnPurchasedRenameFailure(ErrorMap errorMap)
	{
		LogError("An unknown error occured. Please choose another name.");
		LockInput(state: false);
	}

	private void LockInput(bool state)
	{
		// One flag drives the input field and all three buttons, so when locked none of them can
		// be used.
		_components.nameInputField.interactable = !state;
		_components.buyButton.interactable = !state;
		_components.freeButton.interactable = !state;
		_components.cancelButton.interactable = !state;
	}

	private void SetSaveFreeButton(bool free)
	{
		_components.freeButton.gameObject.SetActive(free);
		_components.buyButton.gameObject.SetActive(!free);
	}

	private void ShowSuccessScreen(bool state)
	{
		_components.successScreenContainer.SetActive(state);
	}

	private void SetNameInClient(string name)
	{
		// Admin users keep their rename count.
		if (!LoginManager.user.is_admin)
		{
			LoginManager.player.renames--;
		}
		LoginManager.player.name = name;
		// The Photon nickname is updated as well, so the networked name matches the new one.
		PhotonNetwork.NickName = name;
		SingleWindow<OptionsManager>.instance.DisplayUsername();
		_components.successScreenUsernameText.text = name;
		ShowSuccessScreen(state: true);
	}
}
