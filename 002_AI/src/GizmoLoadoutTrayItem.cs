/*
 * One loadout slot in the gizmo tray. Populate shows the record's thumbnail, or the add-gizmo
 * button when the record is null. UE_Click opens the build-new flow for an empty slot, or hands
 * the record to GizmoLoadoutTray.Select, which opens the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

internal sealed class GizmoLoadoutTrayItem : MonoBehaviour
{
    [SerializeField] private Components      _components;
    private                  Data            _data = new Data();

    [System.Serializable]
    private class Components
    {
        [SerializeField] internal Image      thumbnailImage;
        [SerializeField] internal GameObject addGizmo;
    }

    private class Data
    {
        internal GizmoRecord gizmoRecord;
    }

    internal void Populate(GizmoRecord gizmoRecord)
    {
        _data.gizmoRecord = gizmoRecord;
        _components.thumbnailImage.gameObject.SetActive(gizmoRecord != null);
        _components.addGizmo.SetActive(gizmoRecord == null);

        if (gizmoRecord == null)
        {
            return;
        }

        // The sprite arrives through the SetThumbnail callback; until it does, the image keeps
        // whatever sprite it had before.
        gizmoRecord.SetThumbnail(sprite =>
        {
            _components.thumbnailImage.color  = Color.white;
            _components.thumbnailImage.sprite = sprite;
        });
    }

    public void UE_Click()
    {
        if (_data.gizmoRecord == null)
        {
            SingleWindow<InventoryMenuController>.instance.QuickAccessBuildNew();
            return;
        }

        GizmoLoadoutTray.instance.Select(_data.gizmoRecord);
    }
}
