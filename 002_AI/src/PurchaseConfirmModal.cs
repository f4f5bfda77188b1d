/*
 * Hosts a PurchasableDisplay inside a modal window, creating it in Awake from the marketplace
 * controller's prefab and forwarding the setup calls to it. Push sets the static active flag and
 * Pop clears it, and every stack transition first resets the local Z position to 0.
 */
using TMPro;
using EvviNex;
using UnityEngine;

public class PurchaseConfirmModal : ModalContent
{
    PurchasableDisplay display;

    /// <summary>
    /// Shared by all instances; true from Push until Pop.
    /// </summary>
    internal static bool active;

    void Awake()
    {
        display = PurchasableDisplay.Create(MarketplaceController.instance.PurchaseConfirmModalItemPrefab, transform);
    }

    public void SetPurchasable(SkuData purchasable, int index = 0)
    {
        display.SetPurchasable(purchasable, index);
    }

    public void SetForBlockCompletion(VoxelMetadata metaData, SkuData skuData)
    {
        display.SetForBlockCompletion(metaData, skuData);
    }

    public void SetRechargeable(int type)
    {
        display.SetRechargeable(type);
    }

    public override void Pop()
    {
        active = false;
        ResetPositionZ();
        base.Pop();
    }

    public override void Return()
    {
        ResetPositionZ();
        base.Return();
    }

    public override void Push(bool hideTopBar = true, bool clearStack = false)
    {
        active = true;
        ResetPositionZ();
        base.Push(hideTopBar, clearStack);
    }

    /// <summary>
    /// Refreshes the salon catalog when the modal closes during avatar customization.
    /// </summary>
    protected virtual void OnDisable()
    {
        if(AvatarCustomizationController.isActive)
        {
            SalonController.instance?.RefreshCatalogDisplay(); //this will make it seem like it was a setting where updating was instant.
        }
    }

    void ResetPositionZ()
    {
        transform.SetLocalPositionZ(0.0f);
    }
}
