/*
 * Recenters the salon paperdoll camera for each clothing or body category. Every toggle handler
 * passes a fixed offset to PaperdollController when its toggle switches on; switching off does
 * nothing. Each offset keeps x at 0 and varies height and depth. Shoes sit lowest at y = -0.052
 * and hats highest at 0.055. Face and facial hair share one offset, and so do accessories and
 * jewelry.
 */
using Daldatec.Catalog;
using UnityEngine;

public class SalonNavbarForRender : MonoBehaviour
{
    /// <summary>
    /// Offsets are passed to UpdateCameraCenter unchanged, so moving a value moves the framing for
    /// that tab only.
    /// </summary>
    private Vector3 faceOffset = new Vector3(0f, 0.04f, 0.130f);
    private Vector3 hairOffset = new Vector3(0f, 0.038f, 0.115f);
    private Vector3 facialHairOffset = new Vector3(0f, 0.04f, 0.130f);
    private Vector3 torsoOffset = new Vector3(0f, 0.006f, 0.142f);
    private Vector3 pantsOffset = new Vector3(0f, -0.030f, 0.12f);
    private Vector3 shoesOffset = new Vector3(0f, -0.052f, 0.14f);
    private Vector3 hatOffset = new Vector3(0f, 0.055f, 0.12f);
    private Vector3 backpackOffset = new Vector3(0f, 0.005f, 0.125f);
    private Vector3 handsOffset = new Vector3(0f, -0.020f, 0.14f);
    private Vector3 accessoryOffset = new Vector3(0f, 0.045f, 0.150f);
    private Vector3 jewelryOffset = new Vector3(0f, 0.045f, 0.150f);

    private PaperdollBody dollBody => SingleMonoBehaviour<PaperdollView>.instance?.GetCurrentBody();

    public void ToggleFace(bool isOn)
    {
        // Only the switch-on callback moves the camera, so turning off the old tab during a tab
        // change cannot override the new tab's framing; a missing controller is skipped.
        if (isOn) SingleMonoBehaviour<PaperdollController>.instance?.UpdateCameraCenter(faceOffset);
    }
    
    public void ToggleHair(bool isOn)
    {
        if (isOn) SingleMonoBehaviour<PaperdollController>.instance?.UpdateCameraCenter(hairOffset);
    }

    public void ToggleFacialHair(bool isOn)
    {
        if (isOn) SingleMonoBehaviour<PaperdollController>.instance?.UpdateCameraCenter(facialHairOffset);
    }
    
    public void ToggleTops(bool isOn)
    {
        if (isOn) SingleMonoBehaviour<PaperdollController>.instance?.UpdateCameraCenter(torsoOffset);
    }

    public void ToggleBottoms(bool isOn)
    {
        if (isOn) SingleMonoBehaviour<PaperdollController>.instance?.UpdateCameraCenter(pantsOffset);
    }
    
    public void ToggleShoes(bool isOn)
    {
        if (isOn) SingleMonoBehaviour<PaperdollController>.instance?.UpdateCameraCenter(shoesOffset);
    }

    public void ToggleHats(bool isOn)
    {
        if (isOn) SingleMonoBehaviour<PaperdollController>.instance?.UpdateCameraCenter(hatOffset);
    }

    public void ToggleAccessories(bool isOn)
    {
        if (isOn) SingleMonoBehaviour<PaperdollController>.instance?.UpdateCameraCenter(accessoryOffset);
    }

    public void ToggleBackpacks(bool isOn)
    {
        if (isOn) SingleMonoBehaviour<PaperdollController>.instance?.UpdateCameraCenter(backpackOffset);
    }

    public void ToggleJewelry(bool isOn)
    {
        if (isOn) SingleMonoBehaviour<PaperdollController>.instance?.UpdateCameraCenter(jewelryOffset);
    }

    public void ToggleHands(bool isOn)
    {
        if (isOn) SingleMonoBehaviour<PaperdollController>.instance?.UpdateCameraCenter(handsOffset);
    }
}
