/*
 * Drives the invite-a-friend panel. SyncWithServer fetches the reward tiers and fills each tier's
 * credit and crystal labels from the matching marketplace SKU. It then starts a routine that waits
 * for the logged-in player before highlighting the current invite count. A social-server event
 * reports an invitee who has arrived, and the profile is held in _dynamics until the user sends
 * that invitee a friend request.
 */
using System.Collections;
using TMPro;
using EvviNex.TRoutines;
using UI.Systems.Social;
using UI.Systems.Social.Friends;
using UI.Systems.Social.Profile;
using UnityEngine;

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

	private void Populate(InviteAFriendRewardResponse data)
	{
		// Tier labels read rewards[1] through [3] unconditionally, so the response needs at least
		// four entries; index 0 is not used here.
		SkuRecord firstTierSku = SingleMonoBehaviour<MarketplaceController>.instance.GetSkuById(data.rewards[1].sku);
		_components.firstTierCreditText.text = firstTierSku.package.credit.ToString();
		_components.firstTierCrystalText.text = firstTierSku.package.crystal.ToString();
		SkuRecord secondTierSku = SingleMonoBehaviour<MarketplaceController>.instance.GetSkuById(data.rewards[2].sku);
		_components.secondTierCreditText.text = secondTierSku.package.credit.ToString();
		_components.secondTierCrystalText.text = secondTierSku.package.crystal.ToString();
		SkuRecord thirdTierSku = SingleMonoBehaviour<MarketplaceController>.instance.GetSkuById(data.rewards[3].sku);
		_components.thirdTierCreditText.text = thirdTierSku.package.credit.ToString();
		_components.thirdTierCrystalText.text = thirdTierSku.package.crystal.ToString();
		// Tiers four and five are optional. With six or more entries both are filled, with five
		// only the fourth, and with four neither, which leaves their labels unchanged.
		if (data.rewards.Length > 4) {
			SkuRecord fourthTierSku = SingleMonoBehaviour<MarketplaceController>.instance.GetSkuById(data.rewards[4].sku);
			_components.fourthTierCreditText.text = fourthTierSku.package.credit.ToString();
			_components.fourthTierCrystalText.text = fourthTierSku.package.crystal.ToString();
			if (data.rewards.Length > 5) {
				SkuRecord fifthTierSku = SingleMonoBehaviour<MarketplaceController>.instance.GetSkuById(data.rewards[5].sku);
				_components.fifthTierCreditText.text = fifthTierSku.package.credit.ToString();
				_components.fifthTierCrystalText.text = fifthTierSku.package.crystal.ToString();
			}
		}
		// The routine is restarted on each sync, and the handle it returns is stored back into the
		// field.
		_displayInviteCountOnPlayerRetrieved = _displayInviteCountOnPlayerRetrieved.Restart(DisplayInviteCountOnPlayerRetrieved());
	}

	private IEnumerator DisplayInviteCountOnPlayerRetrieved()
	{
		// Waits across frames until login has produced a player, since the invite count is read
		// from it.
		yield return new WaitUntil(() => LoginManager.player != null);
		for (int i = 0; i < _components.selectionItems.Length; i++) {
			// Only the item whose index equals the invite count is active, so with 2 invites only
			// item 2 shows.
			_components.selectionItems[i].SetActive(i == LoginManager.player.invites);
		}
		// Up to 5 invites shows the tier view; 6 or more switch to the max view.
		_components.tierContainer.SetActive(LoginManager.player.invites <= 5);
		_components.maxContainer.SetActive(LoginManager.player.invites > 5);
	}

	private void InviteeArrived(ProfileData profileData)
	{
		UGen.GALogEvent("InviteeAccepted");
		_components.inviteeArrivedContainer.SetActive(value: true);
		// Kept for UE_AddFriendClaimReward, which sends the friend request to this profile.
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
		// SendInvites is handed to SafeGuard as a callback instead of being called directly, so
		// whether it runs is up to SafeGuard.
		SingleWindow<YoungUserProtectionManager>.instance.SafeGuard(delegate {
			u.BellaRenFirebase.SendInvites();
		});
	}

	public void UE_AddFriendClaimReward()
	{
		// Hides the arrival popup, then requests friendship with the profile stored by the latest
		// InviteeArrived.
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
