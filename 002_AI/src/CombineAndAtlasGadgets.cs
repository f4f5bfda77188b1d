/*
 * Stores a serialized gadget type; its destroy handler does nothing.
 */
using UnityEngine;

public class CombineAndAtlasGadgets : MonoBehaviour
{
    [SerializeField] private GadgetType gadgetType;

    private void OnDestroy()
    {
    }
}
