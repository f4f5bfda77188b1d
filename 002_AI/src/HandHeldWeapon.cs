/*
 * Places a held weapon in each LateUpdate unless its owner is driving. For the local player in
 * first-person view, it sits at a fixed offset from the camera. Otherwise it snaps to the avatar's
 * right-hand offset, moving followHandAnimation along with it, and on bazookas it turns the Handle
 * child to the hand's rotation. Ammo changes are shown only for the local player, both in the
 * loadout tray and on a text counter whose path depends on VR or first-person view.
 */
using TMPro;
using UnityEngine;
using MiniGame;

public class HandHeldWeapon : Weapon
{
    public Transform followHandAnimation;

    /// <summary>
    /// Offset in the camera's local space: 0.25 right, 0.375 down and 0.625 forward.
    /// </summary>
    private static readonly Vector3 cameraLc = new Vector3(0.25f, -0.375f, 0.625f);
    
    private void LateUpdate()
    {
        if (!owner.isDriving)
        {
            if (PlayerHelpers.IsLocalPlayer(owner) && CameraManager.isFirstPerson)
            {
                transform.position = SingleMonoBehaviour<CameraManager>.instance.transform.TransformPoint(cameraLc);
            }
            else
            {
                // Only the weapon's position follows the hand; the hand's rotation is passed on
                // only to followHandAnimation and to a bazooka's Handle.
                Transform transform = this.transform.parent.Find("Avatar_Mesh/Avatar_Animator/GR_R_HAND/Bazooka_Offset");
                if (transform)
                {
                    this.transform.position = transform.position;

                    if (followHandAnimation)
                    {
                        followHandAnimation.SetPositionAndRotation(transform.position, transform.rotation);
                    }

                    if (weaponId == WeaponFamily.bazooka)
                    {
                        // Requires a child named Handle on bazooka-family weapons.
                        this.transform.Find("Handle").rotation = transform.rotation;
                    }
                }
            }
        }
    }

    public void UpdateParent(Transform t)
    {
        // worldPositionStays is false and the local pose is then zeroed, so the weapon sits
        // exactly on the new parent's origin and axes.
        transform.SetParent(t, false);
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
    }

    protected override void UpdateShotsLeft(bool isBuff)
    {
        if (!PlayerHelpers.IsLocalPlayer(owner))
        {
            return;
        }

        SingleMonoBehaviourAuto<GadgetLoadoutTray>.instance.PopulateAmmunition(shotsLeft, shotsPerClip);

        Transform shotsCounter = GetShotsCounter();

        if (shotsCounter)
        {
            shotsCounter.GetComponent<TextMeshPro>().text = shotsLeft.ToString();

            // The pulse only runs when the counter is a RectTransform. Two queued tweens double
            // its scale over 0.25 s, then return it to the scale captured here over the next 0.25
            // s.
            if (isBuff && shotsCounter is RectTransform counterRt)
            {
                Vector3 baseScale = counterRt.localScale;
                LeanTween.scale(counterRt, baseScale * 2f, 0.25f).setEase(LeanTweenType.easeOutQuad);
                LeanTween.scale(counterRt, baseScale, 0.25f).setEase(LeanTweenType.easeInQuad).setDelay(0.25f);
            }
        }
    }

    protected Transform GetShotsCounter()
    {
        // Returns null when the chosen counter does not exist, which UpdateShotsLeft checks.
        return transform.Find(CameraManager.isVROrFirstPerson ? "barrel/BG_AmmoCounterVR/Text" : "barrel/AmmoCounterMobile/Text");
    }
}
