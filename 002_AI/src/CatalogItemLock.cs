/*
 * Marker component for a tile's lock overlay, with no state or behaviour.
 */
using UnityEngine;

public class CatalogItemLock : MonoBehaviour {

    public CatalogItemLock() {
    }
}
