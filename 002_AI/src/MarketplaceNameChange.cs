/*
 * A marketplace tile for changing the display name that shows the player's avatar and either a
 * free-rename button or a crystal-priced purchase button. The price comes from the SKU of the
 * controller's first special record. The buttons are rebuilt each time the tile is enabled.
 * Clicking opens the name change screen only when a free rename or enough crystals is available.
 */
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

internal class MarketplaceNameChange : MonoBehaviour
{
	[System.Serializable]
	private struct Components
	{
		[SerializeField]
		internal Image avatarImage;

		[SerializeField]
		internal GameObject freeButton;

		[SerializeField]
		internal Button purchaseButton;

		[SerializeField]
		internal string purchaseTextPrefix;

		[SerializeField]
		internal TextMeshProUGUI purchaseButtonText;
	}

	[SerializeField]
	private Components _components;

	/// <summary>
	/// Returns 0 when the controller, its special records or the SKU is missing. With a cost of 0,
	/// hasEnoughCrystals holds for any player with zero or more crystals.
	/// </summary>
	private int _renameCost
	{
		get
		{
			if (SingleMonoBehaviour<MarketplaceController>.instance == null || SingleMonoBehaviour<MarketplaceController>.instance.specialRecords == null)
			{
				return 0;
			}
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

	internal bool hasEnoughCrystals
	{
		get
		{
			if (LoginManager.player == null)
			{
				return false;
			}
			return LoginManager.player.crystals >= _renameCost;
		}
	}

	internal bool hasFreeRename
	{
		get
		{
			if (LoginManager.player == null)
			{
				return false;
			}
			// Any positive rename count counts as a free rename.
			return LoginManager.player.renames > 0;
		}
	}

	private void OnEnable()
	{
		Refresh();
	}

	public void UE_Click()
	{
		// With neither a free rename nor enough crystals, the click does nothing.
		if (hasFreeRename || hasEnoughCrystals)
		{
			SingleMonoBehaviour<MarketplaceController>.instance.CloseCurrencyPurchase();
			SingleWindow<NameChangeScreen>.instance.Push();
		}
	}

	internal void Refresh()
	{
		// Does nothing until a player is loaded. The avatar sprite is applied later through the
		// cache callback.
		if (LoginManager.playerIsLoaded)
		{
			AvatarPortraitCache.Get(LoginManager.character.avatar_url, SetAvatarSprites);
			SetOpenButton();
		}
	}

	private void SetOpenButton()
	{
		_components.freeButton.SetActive(hasFreeRename);
		_components.purchaseButton.gameObject.SetActive(!hasFreeRename);
		if (!hasFreeRename)
		{
			// Example: a prefix "Cost: " and a cost of 50 give "Cost: 50".
			_components.purchaseButtonText.text = _components.purchaseTextPrefix + _renameCost;
			// The purchase button stays visible but not interactable when crystals fall short.
			_components.purchaseButton.interactable = hasEnoughCrystals;
		}
	}

	private void SetAvatarSprites(Sprite sprite)
	{
		_components.avatarImage.sprite = sprite;
	}

	public static MarketplaceNameChange Create(MarketplaceNameChange prefab, Transform parent)
	{
		GameObject tileObject = Object.Instantiate(prefab.gameObject, parent, worldPositionStays: false);
		MarketplaceNameChange tile = tileObject.GetComponent<MarketplaceNameChange>();
		// Activating the instance here turns it on even if the prefab was inactive, and OnEnable
		// then runs Refresh.
		tileObject.SetActive(value: true);
		Transform tileTransform = tileObject.transform as RectTransform;
		// The tile is placed first among its siblings.
		tileTransform.SetAsFirstSibling();
		tileTransform.localScale = Vector3.one;
		return tile;
	}
}
