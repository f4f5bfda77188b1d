using System.Collections;
using TMPro;
using EvviNex.TRoutines;
using UI.Systems.Social;
using UI.Systems.Social.Friends;
using UI.Systems.Social.Profile;
using UnityEngine;

/// <summary>
/// Shows invite-a-friend reward tiers and the player's invite progress, and reacts when an invitee
/// arrives.
/// </summary>
public class UserAcquisitionManager : SingleMonoBehaviour<UserAcquisitionManager>
{
	[SerializeField]
	private Components _components = default(Components);

	[SerializeField]
	private Dynamics _dynamics = default(Dynamics);

	private TRoutine _displayInviteCountOnPlayerRetrieved = TRoutine.Null;

	protected override void Awake()
	{
		base.Awake();
		u.SocialServer.onInviteeArrived += InviteeArrived;
	}

	internal void SyncWithServer()
	{
		u.Server.Send("social/rewards", delegate(InviteAFriendRewardResponse data) {
			Populate(data);
		});
	}

	/// <summary>
	/// Reward index 0 is never read; tiers one to three need indices 1 to 3, so the array must hold
	/// at least four entries. Tiers four and five fill only if present.
	/// </summary>
	private void Populate(InviteAFriendRewardResponse data)
	{
		SkuRecord skuById = SingleMonoBehaviour<MarketplaceController>.instance.GetSkuById(data.rewards[1].sku);
		string text = skuById.package.credit.ToString();
		string text2 = skuById.package.crystal.ToString();
		_components.firstTierCreditText.text = text;
		_components.firstTierCrystalText.text = text2;
		SkuRecord skuById2 = SingleMonoBehaviour<MarketplaceController>.instance.GetSkuById(data.rewards[2].sku);
		string text3 = skuById2.package.credit.ToString();
		string text4 = skuById2.package.crystal.ToString();
		_components.secondTierCreditText.text = text3;
		_components.secondTierCrystalText.text = text4;
		SkuRecord skuById3 = SingleMonoBehaviour<MarketplaceController>.instance.GetSkuById(data.rewards[3].sku);
		string text5 = skuById3.package.credit.ToString();
		string text6 = skuById3.package.crystal.ToString();
		_components.thirdTierCreditText.text = text5;
		_components.thirdTierCrystalText.text = text6;
		if (data.rewards.Length > 4) {
			SkuRecord skuById4 = SingleMonoBehaviour<MarketplaceController>.instance.GetSkuById(data.rewards[4].sku);
			string text7 = skuById4.package.credit.ToString();
			string text8 = skuById4.package.crystal.ToString();
			_components.fourthTierCreditText.text = text7;
			_components.fourthTierCrystalText.text = text8;
			if (data.rewards.Length > 5) {
				SkuRecord skuById5 = SingleMonoBehaviour<MarketplaceController>.instance.GetSkuById(data.rewards[5].sku);
				string text9 = skuById5.package.credit.ToString();
				string text10 = skuById5.package.crystal.ToString();
				_components.fifthTierCreditText.text = text9;
				_components.fifthTierCrystalText.text = text10;
			}
		}
		// Restarting replaces any earlier wait, so repeated syncs leave one pending display.
		_displayInviteCountOnPlayerRetrieved = _displayInviteCountOnPlayerRetrieved.Restart(DisplayInviteCountOnPlayerRetrieved());
	}

	private IEnumerator DisplayInviteCountOnPlayerRetrieved()
	{
		// The login player may not exist yet when rewards arrive.
		yield return new WaitUntil(() => LoginManager.player != null);
		for (int i = 0; i < _components.selectionItems.Length; i++) {
			// Only the marker whose index equals the invite count is active; with 5 invites, item
			// 5 lights.
			_components.selectionItems[i].SetActive(i == LoginManager.player.invites);
		}
		// Above five invites the tier view gives way to the max view.
		_components.tierContainer.SetActive(LoginManager.player.invites <= 5);
		_components.maxContainer.SetActive(LoginManager.player.invites > 5);
	}

	/// <summary>
	/// Keeps the invitee's profile so the claim button can send them a friend request.
	/// </summary>
	private void InviteeArrived(ProfileData profileData)
	{
		UGen.GALogEvent("InviteeAccepted");
		_components.inviteeArrivedContainer.SetActive(value: true);
		_dynamics.profileData = profileData;
		_components.recentPlayer.Populate(profileData);
	}

	public void UE_ShowHelpPage()
	{
		_components.helpPage.SetActive(value: true);
	}

	public void UE_HideHelpPage()
	{
		_components.helpPage.SetActive(value: false);
	}

	public void UE_Invite()
	{
		UGen.GALogEvent("InviteSent");
		// The invite send runs only through the young user protection check.
		SingleWindow<YoungUserProtectionManager>.instance.SafeGuard(delegate {
			u.BellaRenFirebase.SendInvites();
		});
	}

	public void UE_AddFriendClaimReward()
	{
		_components.inviteeArrivedContainer.SetActive(value: false);
		FriendManager.instance.SendRequest(FriendManagerRequestArgs.Create(_dynamics.profileData));
	}

	[System.Serializable]
	private struct Components
	{
		[SerializeField]
		internal RecentPlayer recentPlayer;

		[SerializeField]
		internal GameObject inviteeArrivedContainer;

		[SerializeField]
		internal GameObject container;

		[SerializeField]
		internal GameObject helpPage;

		[SerializeField]
		internal GameObject[] selectionItems;

		[SerializeField]
		internal GameObject tierContainer;

		[SerializeField]
		internal GameObject maxContainer;

		[SerializeField]
		internal TextMeshProUGUI firstTierAvatarItemText;

		[SerializeField]
		internal TextMeshProUGUI firstTierCreditText;

		[SerializeField]
		internal TextMeshProUGUI firstTierCrystalText;

		[SerializeField]
		internal TextMeshProUGUI secondTierCreditText;

		[SerializeField]
		internal TextMeshProUGUI secondTierCrystalText;

		[SerializeField]
		internal TextMeshProUGUI thirdTierCreditText;

		[SerializeField]
		internal TextMeshProUGUI thirdTierCrystalText;

		[SerializeField]
		internal TextMeshProUGUI fourthTierCreditText;

		[SerializeField]
		internal TextMeshProUGUI fourthTierCrystalText;

		[SerializeField]
		internal TextMeshProUGUI fifthTierCreditText;

		[SerializeField]
		internal TextMeshProUGUI fifthTierCrystalText;
	}

	[System.Serializable]
	private struct Dynamics
	{
		internal ProfileData profileData;
	}
}
