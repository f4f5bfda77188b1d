using System;
using System.Collections;
using TMPro;
using u;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Admin tool for setting admin items on users.
/// </summary>
public class CheatAdminTool : MonoBehaviour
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
		/// The avatar shader.
		/// </summary>
		[SerializeField]
		internal Shader avatarShader;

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
		/// The credits input.
		/// </summary>
		[SerializeField]
		internal TMP_InputField creditsInput;

		/// <summary>
		/// The crystals input.
		/// </summary>
		[SerializeField]
		internal TMP_InputField crystalsInput;

		/// <summary>
		/// The basic token input.
		/// </summary>
		[SerializeField]
		internal TMP_InputField basicTokenInput;

		/// <summary>
		/// The common token input.
		/// </summary>
		[SerializeField]
		internal TMP_InputField commonTokenInput;

		/// <summary>
		/// The uncommon token input.
		/// </summary>
		[SerializeField]
		internal TMP_InputField uncommonTokenInput;

		/// <summary>
		/// The treasure token input.
		/// </summary>
		[SerializeField]
		internal TMP_InputField treasureInput;

		/// <summary>
		/// The fashion common token input.
		/// </summary>
		[SerializeField]
		internal TMP_InputField fFCommonInput;

		/// <summary>
		/// The fashion uncommon token input.
		/// </summary>
		[SerializeField]
		internal TMP_InputField fFUncommonInput;

		/// <summary>
		/// The win match button.
		/// </summary>
		[SerializeField]
		internal GameObject winMatch;

		/// <summary>
		/// The lose match button.
		/// </summary>
		[SerializeField]
		internal GameObject loseMatch;

		/// <summary>
		/// The male player prefab
		/// </summary>
		[SerializeField]
		internal PlayerCharacter playerCharacter;

		/// <summary>
		/// The player prefab
		/// </summary>
		[SerializeField]
		internal PlayerCharacter playerCharacterFemale;

		#endregion Serialized Fields
	}

	#endregion Serialized Fields

	#region Unity Lifecycle Methods

	/// <summary>
	/// Awake method.
	/// </summary>
	private void Awake()
	{
		// Defaults the target to the local user; Awake runs once, so later logins do not refresh
		// it.
		_components.ugidInput.text = LoginManager.ugid.ToString();
	}

	/// <summary>
	/// Called when GameObject is enabled.
	/// </summary>
	private void OnEnable()
	{
		// Forced match results are offered only while a match is active, checked each time the
		// panel opens.
		_components.winMatch.SetActive(GameStateManager.isInActiveMatch);
		_components.loseMatch.SetActive(GameStateManager.isInActiveMatch);
	}

	#endregion Unity Lifecycle Methods

	#region Server Methods

	/// <summary>
	/// Adds the tokens on server.
	/// </summary>
	private void AddTokensOnServer()
	{
		WWWForm parameters = new WWWForm();

		// An empty field counts as 0; non-numeric text makes int.Parse throw and nothing is sent.
		int basicAmount = _components.basicTokenInput.text == string.Empty ? 0 : int.Parse(_components.basicTokenInput.text);
		int commonAmount = _components.commonTokenInput.text == string.Empty ? 0 : int.Parse(_components.commonTokenInput.text);
		int uncommonAmount = _components.uncommonTokenInput.text == string.Empty ? 0 : int.Parse(_components.uncommonTokenInput.text);
		int treasureAmount = _components.treasureInput.text == string.Empty ? 0 : int.Parse(_components.treasureInput.text);
		int fashionCommonAmount = _components.fFCommonInput.text == string.Empty ? 0 : int.Parse(_components.fFCommonInput.text);
		int fashionUncommonAmount = _components.fFUncommonInput.text == string.Empty ? 0 : int.Parse(_components.fFUncommonInput.text);

		// Only positive counts are sent, so this path never removes tokens.
		if (basicAmount > 0)
		{
			parameters.AddField("4", basicAmount);
		}

		if (commonAmount > 0)
		{
			parameters.AddField("1", commonAmount);
		}

		if (uncommonAmount > 0)
		{
			parameters.AddField("2", uncommonAmount);
		}

		if (treasureAmount > 0)
		{
			parameters.AddField("5", treasureAmount);
		}

		if (fashionCommonAmount > 0)
		{
			parameters.AddField("6", fashionCommonAmount);
		}

		if (fashionUncommonAmount > 0)
		{
			parameters.AddField("7", fashionUncommonAmount);
		}

		// Sent even when every count is zero, with an empty form and an ignored reply.
		Server.Send<ModifyTokensResponse>("player/" + _components.ugidInput.text + "/token", parameters, data => { });
	}

	#endregion Server Methods

	#region Appliance Methods

	/// <summary>
	/// Applieds the delayed.
	/// </summary>
	/// <returns>The delayed.</returns>
	private IEnumerator AppliedDelayed()
	{
		yield return new WaitForSeconds(1.5f);

		_components.appliedScreen.SetActive(true);
		_components.applyJuice.SetActive(false);

		ClearAll();
	}

	/// <summary>
	/// Clears all.
	/// </summary>
	private void ClearAll()
	{
		_components.creditsInput.text = string.Empty;
		_components.crystalsInput.text = string.Empty;
		_components.basicTokenInput.text = string.Empty;
		_components.commonTokenInput.text = string.Empty;
		_components.uncommonTokenInput.text = string.Empty;
		_components.treasureInput.text = string.Empty;
		_components.fFCommonInput.text = string.Empty;
		_components.fFUncommonInput.text = string.Empty;
	}

	#endregion Appliance Methods

	#region Public Utility Methods

	/// <summary>
	/// Applies this instance.
	/// </summary>
	public void UE_Apply()
	{
		_components.applyJuice.SetActive(true);

		// Throws on an empty or non-numeric ugid after the spinner is shown, leaving it on.
		int ugid = int.Parse(_components.ugidInput.text);

		if (_components.creditsInput.text != string.Empty)
		{
			int value = int.Parse(_components.creditsInput.text);

			// Zero takes the remove branch with amount 0; negatives remove their absolute value,
			// e.g. -50 removes 50.
			if (value > 0)
			{
				AdminUtils.AddCredits(value, ugid);
			}
			else
			{
				AdminUtils.RemoveCredits(Mathf.Abs(value), ugid);

			}
		}

		if (_components.crystalsInput.text != string.Empty)
		{
			int value = int.Parse(_components.crystalsInput.text);

			if (value > 0)
			{
				AdminUtils.AddCrystal(value, ugid);
			}
			else
			{
				AdminUtils.RemoveCrystal(Mathf.Abs(value), ugid);
			}
		}

		AddTokensOnServer();

		// Only the local marketplace is refreshed; another target's client is not told here.
		if (ugid == LoginManager.ugid)
		{
			SingleMonoBehaviour<MarketplaceController>.instance.RefreshAfterClaim();
		}

		// The applied screen is shown on a timer and the fields cleared after 1.5 seconds, not
		// once the requests finish.
		StartCoroutine(AppliedDelayed());
	}

	public void UE_UnlockAllAvatarItems()
	{
		AdminUtils.ownAllItems = true;
	}

	/// <summary>
	/// Wins the match.
	/// </summary>
	public void UE_WinMatch()
	{
		SingleWindow<AdminTool>.instance.Pop();

		AdminUtils.AddMatchWin();
	}

	/// <summary>
	/// Loses the match.
	/// </summary>
	public void UE_LoseMatch()
	{
		SingleWindow<AdminTool>.instance.Pop();

		AdminUtils.AddMatchLoss();
	}

	/// <summary>
	/// Clears this instance.
	/// </summary>
	public void UE_Clear()
	{
		ClearAll();
	}

	/// <summary>
	/// Spawns the jetpack.
	/// </summary>
	public void UE_SpawnJetpack()
	{
		SingleWindow<AdminTool>.instance.Pop();

		Vector3 position = PlayerCharacter.localInstance.transform.position + (Vector3.up * 1);
		// Spawned one unit above the local player and owned by the local ugid.
		SingletonPhotonMonoBehaviour<ConstructionManager>.instance.CmdSpawnVoxel(position, Quaternion.identity, VoxelType.jetpack, LoginManager.ugid);
	}

	/// <summary>
	/// Spawns the plunger.
	/// </summary>
	public void UE_SpawnPlunger()
	{
		SingleWindow<AdminTool>.instance.Pop();

		Vector3 position = PlayerCharacter.localInstance.transform.position + (Vector3.up * 1);
		SingletonPhotonMonoBehaviour<ConstructionManager>.instance.CmdSpawnVoxel(position, Quaternion.identity, VoxelType.grapplingHook, LoginManager.ugid);
	}

	/// <summary>
	/// Controls getting master client
	/// </summary>
	public void UE_TakeHost()
	{
		// Returns whether Photon accepted the request; the switch itself takes effect
		// asynchronously.
		bool result = Photon.Pun.PhotonNetwork.SetMasterClient(Photon.Pun.PhotonNetwork.LocalPlayer);

		Debug.Log($"Host Taken: {result}");
	}

	public void UE_GiveHostToRandom()
	{
		// Picks the first non-local player in list order, not a random one; a room with only the
		// local player does nothing.
		foreach (var avatar in NetworkManager.roomPlayers)
		{
			// Find another player in the room
			if (!avatar.IsLocal)
			{
				Photon.Pun.PhotonNetwork.SetMasterClient(avatar);
				return;
			}
		}
	}

	public void UE_ClearPlayerPrefs()
	{
		// Removes every stored preference for this app, not only admin settings.
		PlayerPrefs.DeleteAll();
	}

	#region Easy Testing Feature Flags

	public void UE_AllowIsolatedMatchmacking()
	{
		ScoreManager.allowSingleQM = true;
	}
	public void UE_AllowShortMatches()
	{
		ScoreManager.allowShortQM = true;
	}

	#endregion Easy Testing Feature Flags

	public void UE_SpawnRandomAvatar()
	{
		SingleWindow<AdminTool>.instance.Pop();

		SpawnAvatar();
	}

	public void UE_ReloadForAll()
	{
		PlayerCharacter.localInstance.ReloadPrelobbyForAll();
	}

	public void UE_SkipNUX()
	{
		PersistantSingletonMonobehaviour<NUXManager>.instance.Exit();
	}

	private void SpawnAvatar()
	{
		// Appearance slot 0 equal to 1 picks the first prefab, anything else the female one; the
		// prefab name is the Photon resource name.
		PlayerCharacter spawnedAvatar = Photon.Pun.PhotonNetwork.Instantiate(PhotonProps.GetAppearance(PlayerCharacter.GetByUgid(LoginManager.user.ugid).GetPhotonPlayer())[0] == 1 ? _components.playerCharacter.gameObject.name : _components.playerCharacterFemale.gameObject.name, PlayerCharacter.localInstance.transform.position, PlayerCharacter.localInstance.transform.rotation).GetComponent<PlayerCharacter>();

		// Disable Player functionality since this is just a visual instance
		spawnedAvatar.enabled = false;
		spawnedAvatar.GetComponent<PlayerAvatar>().UpdateAvatar(spawnedAvatar);
		CorrectAvatarMaterialShaders(spawnedAvatar);

		// Turn off stuff so this doesn't interfere with other things
		spawnedAvatar.GetComponent<Rigidbody>().isKinematic = true;
		// Kinematic with its collider off, so it neither moves nor blocks other players.
		spawnedAvatar.GetComponent<SphereCollider>().enabled = false;
	}

	/// <summary>
	/// As we are using prefabs for replica vehicle/character modes, we 
	/// need to do so to ensure that they so not change depth buffer.
	/// </summary>
	/// <param name="playerCharacter">PlayerCharacter.</param>
	private void CorrectAvatarMaterialShaders(PlayerCharacter playerCharacter)
	{
		// Get all skinned mesh renders from player - 'head / body / etc'
		var renderers = new System.Collections.Generic.List<SkinnedMeshRenderer>();
		// Both queries walk the same hierarchy, so each renderer is listed twice and given the
		// shader twice.
		var tempRenders = playerCharacter.GetComponentsInChildren<SkinnedMeshRenderer>();
		renderers.AddRange(tempRenders);
		tempRenders = playerCharacter.GetComponentsInChildren<SkinnedMeshRenderer>();
		renderers.AddRange(tempRenders);

		// Apply new shader
		foreach (var skinnedMeshRenderer in renderers)
		{
			// Renderer.material makes a per-renderer material copy, so the shared prefab material
			// is unchanged.
			skinnedMeshRenderer.material.shader = _components.avatarShader;
		}
	}

	#endregion Public Utility Methods
}
