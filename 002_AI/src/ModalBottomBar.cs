/*
 * A singleton bottom bar for marketplace modals that shows the selected cost, discount and total
 * and toggles the confirm button. Confirming reads the active modal content as a roleplay set
 * completion modal and collects the SKUs of its selected options. It sends them with the trait
 * group id to the marketplace controller. The response opens the multi-purchase success modal.
 */
using Daldatec;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ModalBottomBar : SingleMonoBehaviour<ModalBottomBar>
{
	[SerializeField]
	private Button confirmPurchaseButton;

	[SerializeField]
	private TextMeshProUGUI selectedCost;

	[SerializeField]
	private TextMeshProUGUI discountLabel;

	[SerializeField]
	private TextMeshProUGUI totalCostLabel;

	/// <summary>
	/// All three properties cast the same active modal content, so only the one matching the open
	/// modal type is usable.
	/// </summary>
	private RoleplaySetCompletionModal roleplaySetModal => (RoleplaySetCompletionModal)SingleWindow<ModalWindow>.instance.ActiveModalContent;

	private CurrencyPurchaseModal currencyPurchaseModal => (CurrencyPurchaseModal)SingleWindow<ModalWindow>.instance.ActiveModalContent;

	private PurchaseConfirmModal purchaseConfirmModal => (PurchaseConfirmModal)SingleWindow<ModalWindow>.instance.ActiveModalContent;

	public void UE_ConfirmPurchase()
	{
		// Nothing happens when no roleplay set modal content is active.
		if (!(roleplaySetModal == null))
		{
			System.Collections.Generic.List<CatalogItemData> selectedSetOptions = roleplaySetModal.GetSelectedSetOptions();
			System.Collections.Generic.List<SkuData> list = new System.Collections.Generic.List<SkuData>();
			for (int i = 0; i < selectedSetOptions.Count; i++)
			{
				list.Add(selectedSetOptions[i].skuData);
			}
			TraitGroupRecord traitGroupRecord = roleplaySetModal.TraitGroupRecord;
			// A request needs a group record and at least one selected SKU; otherwise only an
			// error is logged.
			if (traitGroupRecord == null || list.Count < 1)
			{
				Debug.LogError("No group record or empty sku list! Can't purchase roleplay set.");
			}
			else
			{
				SingleMonoBehaviour<MarketplaceController>.instance.RoleplaySetCompletionRoutineRequest(traitGroupRecord.id, list, ShowPurchaseSuccessModal);
			}
		}
	}

	public void SetVisibility(bool state)
	{
		base.gameObject.SetActive(state);
		// Moving to the last sibling makes the bar draw above the other children of its parent.
		base.transform.SetAsLastSibling();
	}

	public void ShowConfirmPurchaseButton(bool show)
	{
		confirmPurchaseButton.interactable = show;
	}

	public void SetSelectedCost(int cost)
	{
		selectedCost.SetText(cost.ToString());
	}

	public void SetDiscount(int discount)
	{
		// Example: 15 is shown as "15%".
		discountLabel.SetText(discount + "%");
	}

	public void SetTotalCost(int totalCost)
	{
		totalCostLabel.SetText(totalCost.ToString());
	}

	private void ShowPurchaseSuccessModal(SkuMultiBuyResponse response)
	{
		Debug.LogError("ShowPurchaseSuccessModal");
		SingleMonoBehaviour<MarketplaceController>.instance.OpenMultipurchaseSuccessModal(response);
	}
}
