/*
 * Shows a catalog item's thumbnail from the raster icon of its first variant. SetData stores the
 * item and refreshes the image. UpdateThumbnail hides the image first and shows it again only when
 * the first variant has an icon. Missing data, variants or icon are logged and leave the thumbnail
 * hidden.
 */
using Daldatec;
using Daldatec.Catalog;
using UnityEngine;
using UnityEngine.UI;

public class SimplifiedCatalogItemDisplay : MonoBehaviour {
    [SerializeField] Image itemThumbnail;

    CatalogItemData? itemData;

    // * Called to initialize this item with data
    public void SetData(CatalogItemData _data) {
        itemData = _data;
        // Null data is stored but stops before any thumbnail refresh.
        if (itemData == null) {
            Debug.LogError("CatalogItemData is null!");
            return;
        }
        UpdateThumbnail();
    }

    public void UpdateThumbnail() {
        // Hiding first keeps a previous item's icon from staying visible when the new item has
        // none.
        itemThumbnail.gameObject.SetActive(false);
        CatalogItemData data = (CatalogItemData)itemData;
        if (data.variants == null || data.variants.Length < 1) {
            Debug.LogWarning("No color-icon pair assigned for item #" + data.id + " (label: " + data.label + " )!");
            return;
        }
        // Only the first variant's icon is used, whatever other variants exist.
        if (data.variants[0].rasterIcon != null) {
            itemThumbnail.gameObject.SetActive(true);
            itemThumbnail.sprite = data.variants[0].rasterIcon;
        } else {
            Debug.LogError("No raster icon!");
        }
    }
}
