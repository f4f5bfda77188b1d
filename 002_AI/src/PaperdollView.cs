/*
 * Holds two PaperdollBody instances, curvy and straight, and keeps exactly one of them active as
 * currentPaperdoll. Most dye, item and part calls forward to currentPaperdoll. OnEnable picks the
 * body from SalonController's BodyType, and Update hides the doll and cylinder while the modal or
 * options window is open. Zooming tweens the doll's anchored position through one shared TRoutine
 * handle.
 */
using UnityEngine;
using System;
using Sirenix.OdinInspector;
using Daldatec;
using Daldatec.Catalog;
using EvviNex.TRoutines;
using EvviNex;
using Newtonsoft.Json.Linq;

public class PaperdollView : SingleMonoBehaviour<PaperdollView>
{
    [SerializeField]
    private Vector3 zoomedInPosition;
    [SerializeField]
    private Vector3 zoomedOutPosition;
    public Vector3 portraitPosition;
    [SerializeField]
    private Vector3 _straightPosition;
    /// <summary>
    /// Any state other than the curvy doll, including a null current doll, returns the straight
    /// position.
    /// </summary>
    public Vector3 portraitPositionNew
    {
        get
        {
            if (!IsCurvyDoll)
                return _straightPosition;
            else
            {
                return _curvyPosition;
            }
        }
    }
    [SerializeField]
    private Vector3 _curvyPosition;
    public Quaternion portraitRotation;
    [SerializeField]
    private RectTransform paperdoll;
    [SerializeField]
    private PaperdollBody curvyDoll;
    [SerializeField]
    private PaperdollBody straightDoll;
    [SerializeField]
    private GameObject cylinder;
    private PaperdollBody previousPaperdoll;
    [NonSerialized]
    public PaperdollBody currentPaperdoll;

    public PaperdollBody GetCurrentBody()
    {
        return currentPaperdoll;
    }

    /// <summary>
    /// These are reference comparisons, so both are false while currentPaperdoll is null.
    /// </summary>
    public bool IsCurvyDoll { get => currentPaperdoll == curvyDoll; }
    public bool IsStraightDoll { get => currentPaperdoll == straightDoll; }

    TRoutine zoomRoutine = TRoutine.Null;

    public void SetDizzy(bool isDizzy)
    {
        currentPaperdoll.SetDizzy(isDizzy);
    }

    /// <summary>
    /// The previous doll is recorded and the new doll's values are updated before the new doll is
    /// activated and the other is deactivated.
    /// </summary>
    public void SetCurvyDoll()
    {
        previousPaperdoll = currentPaperdoll;
        currentPaperdoll = curvyDoll;
        currentPaperdoll.UpdateValues();
        curvyDoll.gameObject.SetActive(true);
        straightDoll.gameObject.SetActive(false);
    }
    public void SetStraightDoll()
    {

        previousPaperdoll = currentPaperdoll;
        currentPaperdoll = straightDoll;
        currentPaperdoll.UpdateValues();
        straightDoll.gameObject.SetActive(true);
        curvyDoll.gameObject.SetActive(false);
    }

    public void SetPrimaryDye(Daldatec.Catalog.DollParts part, Daldatec.Catalog.DyeItemData dye)
    {
        currentPaperdoll.SetPrimaryDye(part, dye);
    }

    public void SetTeamDye(Daldatec.Catalog.DollParts part, Daldatec.Catalog.DyeItemData dye)
    {
        currentPaperdoll.SetTeamDye(part, dye);
    }

    /// <summary>
    /// This overload and the Color overload of SetSkinColor below skip the call when there is no
    /// current doll; the other forwarders call currentPaperdoll directly.
    /// </summary>
    public void SetSkinColor(Daldatec.Catalog.DyeItemData dye)
    {
        currentPaperdoll?.SetSkinColor(dye);
    }

    public void SetSkinColor(Daldatec.Catalog.DollParts part, Daldatec.Catalog.DyeItemData dye)
    {
        currentPaperdoll.SetSkinColor(part, dye);
    }

    public void SetHairDye(Daldatec.Catalog.DyeItemData dye)
    {
        currentPaperdoll.SetHairDye(dye);
    }

    public void SetPrimaryDye(Daldatec.Catalog.DollParts part, Color dyeColor)
    {
        currentPaperdoll.SetPrimaryDye(part, dyeColor);
    }

    public void SetTeamDye(Daldatec.Catalog.DollParts part, Color dyeColor)
    {
        currentPaperdoll.SetTeamDye(part, dyeColor);
    }

    public void SetSkinColor(Daldatec.Catalog.DollParts part, Color dyeColor)
    {
        currentPaperdoll?.SetSkinColor(part, dyeColor);
    }

	public void SetHairDye(Color dyeColor)
	{
		currentPaperdoll.SetHairDye(dyeColor);
	}

	public void EnableDollPart(Daldatec.Catalog.DollParts part, bool isEnabled)
	{
		currentPaperdoll.EnableDollPart(part, isEnabled);
	}

	public void SetItem(Daldatec.Catalog.DollParts part, int id)
    {
        // The id is resolved to item data with mesh data through AvatarItemManager before it is
        // handed to the body.
        AvatarItemData item = AvatarItemManager.GetItemOrDefaultWithMeshData(part, id);
        currentPaperdoll.SetItem(part, item);
    }
    public void SetItem(Daldatec.Catalog.DollParts part, AvatarItemData itemData)
    {
        currentPaperdoll.SetItem(part, itemData);
    }


    public bool IsCurrentMesh(Daldatec.Catalog.DollParts part, AvatarItemData itemData)
    {
        if (currentPaperdoll == null)
            return false;
        return currentPaperdoll.IsCurrentMesh(part, itemData);
    }

    public void ResetRotation()
    {
        paperdoll.rotation = Quaternion.identity;
    }

    public void Rotate(Vector2 amt)
    {
        // amt is in degrees per second: x turns around the up axis and y around the right axis.
        // For example, amt.x = 90 at 60 fps turns about 1.5 degrees per frame.
        paperdoll.Rotate(Vector3.up, amt.x * Time.deltaTime);
        paperdoll.Rotate(Vector3.right, amt.y * Time.deltaTime);
    }

    public TRoutine ZoomIn(float t)
    {
        return Zoom(zoomedInPosition, t);
    }

    public TRoutine ZoomOut(float t)
    {
        return Zoom(zoomedOutPosition, t);
    }

    private void ZoomOld(Vector3 toPos, float t)
    {
        LeanTween.move(paperdoll, toPos, t);
    }

    private TRoutine Zoom(Vector3 toPos, float t)
    {
        // The tween starts from the anchored position at the moment of the call and lerps to toPos
        // over t seconds.
        Sequence zoomCR = Sequence.Create(
            Tween.Value(
                paperdoll.anchoredPosition3D,
                toPos,
                p => paperdoll.anchoredPosition3D = p,
                Vector3.Lerp,
                t
                )
            );
        // The sequence is restarted on the stored zoomRoutine, and that same handle is returned to
        // the caller.
        zoomRoutine = zoomRoutine.Restart(this, zoomCR);
        return zoomRoutine;
    }

    public void SaveConfiguration()
    {
        SingleMonoBehaviourAuto<SalonController>.instance.SaveConfiguration(false);
    }

    public void SetPaperdollAvatarLayer()
    {
        this.curvyDoll.gameObject.SetLayer(Layer.avatar, true);
        this.straightDoll.gameObject.SetLayer(Layer.avatar, true);
    }

    public void SetPaperdollUILayer()
    {
        this.curvyDoll.gameObject.SetLayer(Layer.ui, true);
        this.straightDoll.gameObject.SetLayer(Layer.ui, true);
    }

    protected override void Awake()
    {
        base.Awake();
        // Defaulting to the straight doll gives the forwarding methods a target before OnEnable
        // picks a body.
        currentPaperdoll = straightDoll;
    }

    void Update()
    {
        if (SingleWindow<ModalWindow>.instance.IsOpen || SingleWindow<OptionsManager>.instance.IsOpen)
        {
            // The activeSelf checks keep SetActive from being called every frame while a window
            // stays open or after both have closed.
            if (paperdoll.gameObject.activeSelf)
            {
                paperdoll.gameObject.SetActive(false);
                cylinder.SetActive(false);
            }

        }

        else if (!SingleWindow<ModalWindow>.instance.IsOpen && !SingleWindow<OptionsManager>.instance.IsOpen && !paperdoll.gameObject.activeSelf)
        {
            paperdoll.gameObject.SetActive(true);
            cylinder.SetActive(true);
        }
    }

    void OnDisable()
    {
        // Disabling hides only the cylinder; the paperdoll object keeps its current state.
        cylinder.SetActive(false);
    }

    void OnEnable()
    {
        // Both objects are switched off and then on, which runs their disable and enable callbacks
        // again; the cylinder always ends up active.
        paperdoll.gameObject.SetActive(false);
        paperdoll.gameObject.SetActive(true);
        cylinder.SetActive(false);
        cylinder.SetActive(true);

        // A missing SalonController, or any body type other than Curvy, selects the straight doll.
        if (SingleMonoBehaviourAuto<SalonController>.instance && SingleMonoBehaviourAuto<SalonController>.instance.BodyType == BodyType.Curvy)
            SetCurvyDoll();
        else
            SetStraightDoll();
    }
}
