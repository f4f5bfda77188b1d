/*
 * Modal content that lists the items granted by a multi-buy purchase. The response must be stored
 * with SetMultiPurchaseResponse before Push, because Push populates right away. Populating
 * destroys earlier item displays and creates one display per yield whose id resolves to a valid
 * avatar catalog item. Ids that don't resolve are logged and skipped.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultiPurchaseSuccessModal : ModalContent
{
	[SerializeField]
	private SimplifiedCatalogItemDisplay itemDisplayPrefab;

	[SerializeField]
	private Transform itemParent;

	private List<SimplifiedCatalogItemDisplay> itemDisplayList = new List<SimplifiedCatalogItemDisplay>();

	/// <summary>
	/// Nullable so Populate can tell that no response has been set.
	/// </summary>
	private SkuMultiBuyResponse? multiBuyResponse;

	private void OnDisable()
	{
		_ = LoginManager.player;
	}

	public override void Push(bool hideTopBar = true, bool clearStack = false)
	{
		base.Push(hideTopBar, clearStack);
		Populate();
	}

	public void Close()
	{
		// Closes every stacked modal, not only this one.
		SingleWindow<ModalWindow>.instance.PopAll();
	}

	public void SetMultiPurchaseResponse(SkuMultiBuyResponse _response)
	{
		multiBuyResponse = _response;
	}

	private void Populate()
	{
		// Without a response or yields, the displays from the previous population are left in
		// place.
		if (!multiBuyResponse.HasValue || multiBuyResponse.Value.yields == null)
		{
			Debug.LogError("multiBuyResponse or its contents is null!");
			return;
		}
		ClearItemDisplays();
		for (int i = 0; i < multiBuyResponse.Value.yields.Length; i++)
		{
			PurchaseYieldRecord purchaseYieldRecord = multiBuyResponse.Value.yields[i];
			CatalogItemData? validAvatarItem = SingleMonoBehaviour<CatalogManager>.instance.GetValidAvatarItem(purchaseYieldRecord.Id);
			if (!validAvatarItem.HasValue)
			{
				Debug.LogError("No CatalogItemData for id <" + purchaseYieldRecord.Id + ">");
			}
			else
			{
				CreateItemDisplay(validAvatarItem.Value);
			}
		}
	}

	private void CreateItemDisplay(CatalogItemData itemData)
	{
		GameObject displayObject = Object.Instantiate(itemDisplayPrefab.gameObject);
		// With worldPositionStays false the prefab keeps its local layout under the parent.
		displayObject.transform.SetParent(itemParent, worldPositionStays: false);
		SimplifiedCatalogItemDisplay itemDisplay = displayObject.GetComponent<SimplifiedCatalogItemDisplay>();
		itemDisplay.SetData(itemData);
		itemDisplayList.Add(itemDisplay);
	}

	private void ClearItemDisplays()
	{
		// Every display is destroyed, and then the list is cleared so no destroyed references
		// remain.
		for (int i = itemDisplayList.Count - 1; i >= 0; i--)
		{
			Object.Destroy(itemDisplayList[i].gameObject);
		}
		itemDisplayList.Clear();
	}
}
