/*
 * Drives the avatar customization screen. Most public methods are UI entry points that forward
 * body type, item and dye changes to the PaperdollView singleton through null-conditional calls,
 * so they do nothing while no view exists. Body changes also set SettingsManager.gender, and body
 * or item changes may trigger a random emote. Each frame, Update turns keyboard or controller
 * input and the stored drag values into a rotation that decays over time. It also builds up a stun
 * count that makes the doll dizzy, and, when bigControls is set, moves the render camera with the
 * scroll wheel. The zoom methods tween the width of the arrow UI along with the view's own zoom.
 */
using System;
using Daldatec;
using Daldatec.Catalog;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using Random = UnityEngine.Random;

public class PaperdollController : SingleMonoBehaviour<PaperdollController>
{
    [SerializeField] private RectTransform arrowGroup;
    [SerializeField] private float outWidth = 800, inWidth = 1000, transitionTime = 1f;
    [SerializeField] private float rotationSpeed = 50;
    private Vector2 rotationAmt = Vector2.zero;
    private float manualRotateAmt = 0;
    
    [NonSerialized] public float lastEmoteTime;
    
    private Vector3 cameraCenter = new Vector3(0f, 0f, 0f);

    private void MaybeDoEmote()
    {
        // The emote cooldown is 10 seconds from the last emote that actually played. A failed roll
        // does not reset it, so each later call rolls again.
        if(Time.time <= lastEmoteTime + 10)
            return;

        // After the cooldown, each call has a 1 in 8 chance of playing an emote.
        if (Random.Range(0, 8) == 0)
        {
            lastEmoteTime = Time.time;
            
            int anim;
            if (Random.Range(0, 2) == 0)
                anim = PlayerOrAi.animIdThumbsUp;
            else
                anim = PlayerOrAi.animIdWave;
            SingleMonoBehaviour<PaperdollView>.instance?.currentPaperdoll.GetComponent<Animator>().SetTrigger(anim);
        }
    }
    
    public void SetBody(BodyType type)
    {
        switch (type)
        {
            case BodyType.Straight:
                SetStraightDoll();
            break;
            case BodyType.Curvy:
            // Any body type other than Straight, including values outside the enum, produces the
            // curvy doll.
            default:
                SetCurvyDoll();
            break;
        }

        MaybeDoEmote();
    }

    public void SetCurvyDoll()
    {
        SingleMonoBehaviour<PaperdollView>.instance?.SetCurvyDoll();
        SettingsManager.gender = LoginManager.PlayerSex.female;
    }

    public void SetStraightDoll()
    {
        SingleMonoBehaviour<PaperdollView>.instance?.SetStraightDoll();
        SettingsManager.gender = LoginManager.PlayerSex.male;
    }
    
    public void RotateDollRight()
    {
        // The manual rotation stays in effect and is added every frame until RotateDoll(0) or
        // another call replaces it.
        manualRotateAmt = -rotationSpeed;
    }

    public void RotateDollLeft()
    {
        manualRotateAmt = rotationSpeed;
    }

    public void RotateDoll(float amt)
    {
        manualRotateAmt = amt;
    }

    public void ZoomIn()
    {
        SingleMonoBehaviour<PaperdollView>.instance?.ZoomIn(transitionTime);
        TweenArrowWidth(inWidth);
    }
    
    public void ZoomOut()
    {
        SingleMonoBehaviour<PaperdollView>.instance?.ZoomOut(transitionTime);
        TweenArrowWidth(outWidth);
    }

    public EvviNex.TRoutines.TRoutine ZoomInRoutine()
    {
        TweenArrowWidth(inWidth);
        // The arrow tween starts even when no view exists, and TRoutine.Null is then returned so
        // that callers always receive a routine.
        return SingleMonoBehaviour<PaperdollView>.instance == null ? EvviNex.TRoutines.TRoutine.Null : SingleMonoBehaviour<PaperdollView>.instance.ZoomIn(transitionTime);
    }

    public EvviNex.TRoutines.TRoutine ZoomOutRoutine(float t=0.5f)
    {
        // The view zooms over t, but the arrow width always tweens over transitionTime.
        TweenArrowWidth(outWidth);
        return SingleMonoBehaviour<PaperdollView>.instance == null ? EvviNex.TRoutines.TRoutine.Null : SingleMonoBehaviour<PaperdollView>.instance.ZoomOut(t);
    }

    public void SetPrimaryDye(DollParts part, DyeItemData dye)
    {
        SingleMonoBehaviour<PaperdollView>.instance?.SetPrimaryDye(part, dye);
    }

    public void SetTeamDye(DollParts part, DyeItemData dye)
    {
        SingleMonoBehaviour<PaperdollView>.instance?.SetTeamDye(part, dye);
    }

    public void SetSkinColor(DyeItemData dye)
    {
        SingleMonoBehaviour<PaperdollView>.instance?.SetSkinColor(dye);
    }

    public void SetSkinColor(DollParts part, DyeItemData dye)
    {
        SingleMonoBehaviour<PaperdollView>.instance?.SetSkinColor(part, dye);
    }

    public void SetHairDye(DyeItemData dye)
    {
        SingleMonoBehaviour<PaperdollView>.instance?.SetHairDye(dye);
    }

    public void SetHairDye(DollParts part, DyeItemData dye)
    {
        if (part != DollParts.Hair && part != DollParts.Face && part != DollParts.FacialHair) return; //We only allow these three parts to be changed on a hair dye change
        SingleMonoBehaviour<PaperdollView>.instance?.SetPrimaryDye(part, dye);
    }
    
    public void SetItem(DollParts part, AvatarItemData itemData)
    {
        SingleMonoBehaviour<PaperdollView>.instance?.SetItem(part, itemData);
        // Only this item setter can trigger an emote. The id-based setters below go to the view
        // without one.
        MaybeDoEmote();
    }

    public void SetHat(int id)
    {
        SingleMonoBehaviour<PaperdollView>.instance?.SetItem(DollParts.Hat, id);
    }
    
    public void SetAccessory1(int id)
    {
        SingleMonoBehaviour<PaperdollView>.instance?.SetItem(DollParts.Accessory1, id);
    }
    
    public void SetAccessory2(int id)
    {
        SingleMonoBehaviour<PaperdollView>.instance?.SetItem(DollParts.Accessory2, id);
    }
    
    public void SetHair(int id)
    {
        SingleMonoBehaviour<PaperdollView>.instance?.SetItem(DollParts.Hair, id);
    }
    
    public void SetFace(int id)
    {
        SingleMonoBehaviour<PaperdollView>.instance?.SetItem(DollParts.Face, id);
    }
    
    public void SetBeard(int id)
    {
        SingleMonoBehaviour<PaperdollView>.instance?.SetItem(DollParts.FacialHair, id);
    }
    
    public void SetBack(int id)
    {
        SingleMonoBehaviour<PaperdollView>.instance?.SetItem(DollParts.Backpack, id);
    }
    
    public void SetTorso(int id)
    {
        SingleMonoBehaviour<PaperdollView>.instance?.SetItem(DollParts.Torso, id);
    }
    
    public void SetHands(int id)
    {
        SingleMonoBehaviour<PaperdollView>.instance?.SetItem(DollParts.Hands, id);
    }
    
    public void SetPants(int id)
    {
        SingleMonoBehaviour<PaperdollView>.instance?.SetItem(DollParts.Pants, id);
    }
    
    public void SetFeet(int id)
    {
        SingleMonoBehaviour<PaperdollView>.instance?.SetItem(DollParts.Feet, id);
    }

    public void ExitToPreLobby()
    {
        // The game state is changed before the customization window is popped from its stack.
        SingleMonoBehaviour<GameStateManager>.instance.ExitToPreLobby();
        SingleWindow<AvatarCustomizationController>.instance.Pop();
    }
    
    private void TweenArrowWidth(float targetWidth)
    {
        var currentWidth = arrowGroup.sizeDelta;
        var sizeToUpdateTo = currentWidth;
        sizeToUpdateTo.x = targetWidth;
        // Only the x size changes and the current height is kept. LeanTween calls UpdateArrowWidth
        // with each step's value over transitionTime.
        LeanTween.value(arrowGroup.gameObject, UpdateArrowWidth, arrowGroup.sizeDelta, sizeToUpdateTo, transitionTime);
    }

    private void UpdateArrowWidth(Vector2 w)
    {
        arrowGroup.sizeDelta = w;
    }
    
#region Keyboard/Button Controls
    public void SetRotationDir(float dir)
    {
        // The sign goes into rotationDir and the magnitude into dragAmt; a dir of 0 counts as -1.
        // For example, dir = -0.5 gives rotationDir.x = -1 and dragAmt.x = 0.5.
        rotationDir.x = dir > 0 ? 1 : -1;
        dragAmt.x = Mathf.Abs(dir);
    }

    public void SetVerticalRotationDir(float dir)
    {
        rotationDir.y = dir > 0 ? 1 : -1;
        dragAmt.y = Mathf.Abs(dir);
    }
#endregion
    
    public Vector2 rotationDir = Vector2.zero;
    public Vector2 dragAmt = Vector2.zero;
    const float cY = 0;
    public bool bigControls;
    public Text scrollAmt;
    
    void UpdateDollTouchRotation()
    {
        //For keyboard/controller
        float hRot = CrossPlatformInputManager.GetAxis("AvatarRotateX");
        
        if (hRot != 0)
        {
            rotationDir.x = hRot > 0 ? -1 : 1; // Because of freaking camera view matrix
            // The axis value is scaled into drag units. For example, an axis value of 0.6 gives a
            // drag of 600 in the direction opposite to the axis sign.
            dragAmt.x = Mathf.Abs(hRot)*1000;
        }
        
        if (Input.GetMouseButtonUp(0))
        {
            // Releasing the mouse caps both drag components at 4000.
            dragAmt.x = Mathf.Clamp(dragAmt.x, 0,4000);
        }

        if (Input.GetMouseButtonUp(0))
        {
            dragAmt.y = Mathf.Clamp(dragAmt.y, 0,4000);
        }

        // Every frame above 1400 drag adds 8 to the stun count, and every other frame takes 1
        // away. Starting from 0, 16 fast frames reach 128, which passes the 120 threshold.
        if (dragAmt.x > 1400)
        {
            stunAmt += 8;
        }
        else if (stunAmt > 0)
        {
            stunAmt--;
        }

        if (stunAmt > 120)
        {
            // This is called again on every frame while the count stays above 120.
            SingleMonoBehaviour<PaperdollView>.instance?.SetDizzy(true);
        }

        // Fast spins decay faster. For example, 4000 becomes 3200 and then 2560, after which each
        // frame keeps 95 percent. Vertical drag always keeps 85 percent per frame.
        if (dragAmt.x > 3000f)
        {
            dragAmt.x *= .8f;
        }
        else
        {
            dragAmt.x *= .95f;
        }

        dragAmt.y *= .85f;
        
        // Horizontal rotation combines the decaying drag with the manual rotation, while vertical
        // rotation comes from drag alone.
        rotationAmt.x = dragAmt.x * rotationDir.x + manualRotateAmt;
        rotationAmt.y = dragAmt.y * rotationDir.y;
    }

    int stunAmt;
    
    public void UpdateCameraCenter(Vector3 center)
    {
        Transform shClone = SingleWindow<AvatarCustomizationController>.instance.RenderCamera.transform;
        cameraCenter.x = center.x;
        cameraCenter.y = center.y;
        cameraCenter.z = center.z;
        // cameraCenter keeps this position, so later scroll zoom and middle-button resets start
        // from it.
        shClone.position = cameraCenter;
    }

    public void UpdateCameraRotation(Quaternion rot)
    {
        SingleWindow<AvatarCustomizationController>.instance.RenderCamera.transform.rotation = rot;
    }

    void UpdateCamera()
    {
        if(!bigControls) return;
        
        Transform shClone = SingleWindow<AvatarCustomizationController>.instance.RenderCamera.transform;
        
        float diff = Math.Sign(Input.mouseScrollDelta.y);

        // Math.Sign reduces any scroll amount to one step, so each frame with scroll input moves
        // the camera by 0.01 along z.
        if (Mathf.Abs(diff) > 0)
        {
            cameraCenter = shClone.position;
            cameraCenter.z += diff * 0.01f;
            shClone.position = cameraCenter;
        }

        if (Input.GetMouseButton(2))
        {
            // The middle mouse button puts z back to 0 and keeps the stored x and y.
            cameraCenter.z = 0;
            shClone.position = cameraCenter;
        }

        // Shows the zoom as a number based on 100. For example, z = 0.05 displays 105 and z =
        // -0.03 displays 97.
        scrollAmt.text = (Mathf.RoundToInt(cameraCenter.z * 100) + 100).ToString();
    }

    // Update is called once per frame
    void Update()
    {
        // Input is read first so that the view rotates by this frame's values.
        UpdateDollTouchRotation();
        UpdateCamera();
        
        SingleMonoBehaviour<PaperdollView>.instance?.Rotate(rotationAmt);
    }

    public void TogglePreset()
    {
        SingleMonoBehaviourAuto<SalonController>.instance.TogglePreset();
    }
}
