/*
 * Drives the avatar customization window: opening waits for login and catalog data, loads the
 * outfit being edited and applies it to the salon controller, while closing hides the canvases and
 * refreshes the profile avatar. The static outfitData is the shared outfit that OutfitUpdated
 * pushes into SalonController, whether it came from the player's saved appearance or from a lazily
 * loaded, reordered preset list. Saving renders a portrait from a dedicated camera at 512 pixels
 * with multisampling, downsamples it to 256, uploads the PNG, then sends the packed outfit and the
 * returned media key to the server and to other Photon players. An admin-only test path repeats
 * the portrait render continuously into preview images without uploading.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Daldatec;
using Daldatec.Catalog;
using TMPro;
using UI.Systems.Social.Profile;
using EvviNex;
using EvviNex.TRoutines;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Animations;

using UnityEngine.Assertions;
public class AvatarCustomizationController : SingleWindow<AvatarCustomizationController>
{
    /// <summary>
    /// Static so all callers share the outfit being edited; OutfitUpdated reads it and
    /// SaveAvatarStuff packs it for upload.
    /// </summary>
    [HideInInspector] public static AvatarOutfitData outfitData = null;

    /// <summary>
    /// Only read in ShowCoroutine, where it becomes the y of the paperdoll camera centre.
    /// </summary>
    private float cy; //center y coord.
    private float cz = 0.1f;

    /// <summary>
    /// Fourteen fixed portrait image addresses exposed to other classes in the assembly.
    /// </summary>
    internal static readonly string[] presetPortraits = {
        "https://qa-assets.example/avatar/e253ba82-8b73-47da-b0cf-60d9aaf58178.png",
        "https://qa-assets.example/avatar/13b10d44-35e8-4fc6-bf77-d0133769120d.png",
        "https://qa-assets.example/avatar/74e6f9e4-1f0a-43cc-8d58-5606f2e1c2ee.png",
        "https://qa-assets.example/avatar/7e18cd91-f0c4-4857-80a2-14be67482457.png",
        "https://qa-assets.example/avatar/3a9278d3-b865-425e-ada4-8c170ab7f865.png",
        "https://qa-assets.example/avatar/06af27c4-5c75-47f9-9b86-7808ebe5d268.png",
        "https://qa-assets.example/avatar/22018aee-d834-4e8f-8f82-6f1c546f5eac.png",
        "https://qa-assets.example/avatar/131f8333-9801-405d-beca-f75fe03ed914.png",
        "https://qa-assets.example/avatar/acaf001f-8d64-494c-8ca3-b52c4846f63f.png",
        "https://qa-assets.example/avatar/e93cfef4-2c58-480a-8fa0-35b8c0a8519f.png",
        "https://qa-assets.example/avatar/6e7459fb-b509-4405-9b72-0da76f1a91c7.png",
        "https://qa-assets.example/avatar/34fa1286-83ff-4d61-b972-4f0f981a94c9.png",
        "https://qa-assets.example/avatar/0523dff7-b2ab-4723-9512-3e80180b69bd.png",
        "https://qa-assets.example/avatar/6480ef5f-1b1f-41a3-b894-8f3f0f006fe4.png"
    };



    /// <summary>
    /// Its active state doubles as the open flag read by isOpen.
    /// </summary>
    [SerializeField] private GameObject screenCanvas;
    [SerializeField] private GameObject worldCanvas;
    [SerializeField] internal GraphicRaycaster screenGraphicRaycaster;
    /// <summary>
    /// Switched off by ShowCoroutine once the window is ready and on again only for portrait
    /// capture.
    /// </summary>
    [SerializeField] private GameObject renderCamera;
    /// <summary>
    /// The portrait is rendered at 512×512 with 4× MSAA and blitted down to 256×256, a 2×
    /// supersample per axis that smooths edges.
    /// </summary>
    const int portraitSuperDim = 512;
    const int portraitDim = 256;

    public Camera RenderCamera => renderCamera?.GetComponent<Camera>();
    public Transform ScreenCanvas => screenCanvas?.transform;

    internal bool isOpen => screenCanvas.activeInHierarchy;

    /// <summary>
    /// Admin-only preview images that TestAvatarImageRoutine fills with the latest test portrait.
    /// </summary>
    [SerializeField] private Image[] _adminTestImages;
    [SerializeField] private GameObject _testImageContainer;
    [SerializeField] private CatalogManager catalogManager;

    /// <summary>
    /// When set in the Inspector and the user is an admin, Update keeps re-rendering the test
    /// portrait.
    /// </summary>
    [SerializeField]
    private bool _testAvatarImage;
    /// <summary>
    /// Keeps a second test render from starting while one still waits for the end of the frame.
    /// </summary>
    private bool renderingTest;
    /// <summary>
    /// Previous test texture and sprite, destroyed when the next test render replaces them so they
    /// do not pile up.
    /// </summary>
    private Texture2D testPortraitTex;
    private Sprite testPortraitSprite;
    private SalonNavToggle[] salonNavToggles;
    /// <summary>
    /// Loaded once by TouchPresets and shared by all instances; reordered after loading.
    /// </summary>
    private static AvatarOutfitDataSO[] presets;
    /// <summary>
    /// Packed form of each preset, filled before the reorder, so its indices follow load order
    /// rather than presets.
    /// </summary>
    internal static byte[][] presetsByteData;
    /// <summary>
    /// Starts at 0, so the first TogglePreset picks index 1 of the reordered list.
    /// </summary>
    private int currentPreset;
    public SalonNavToggle[] SalonNavToggles => GetSalonNavToggles();

    /// <summary>
    /// Caches the toggles on first use, including those on inactive objects.
    /// </summary>
    private SalonNavToggle[] GetSalonNavToggles()
    {
        if (UGen.IsNullOrEmpty(salonNavToggles))
        {
            salonNavToggles = screenCanvas.GetComponentsInChildren<SalonNavToggle>(true);
        }
        return salonNavToggles;
    }

    /// <summary>
    /// Runs every frame, so turning the Inspector flag off hides the test container at once.
    /// </summary>
    void Update()
    {
        _testImageContainer.SetActive(_testAvatarImage && LoginManager.isAdmin);
        if (_testAvatarImage && LoginManager.isAdmin)
        {
            TestAvatarImage();
        }
    }

    /// <summary>
    /// Push and Pop pair the window stack with Show and Hide.
    /// </summary>
    public override void Push(bool isModal = false)
    {
        base.Push(isModal);
        Show();
    }

    /// <summary>
    /// The canvases appear only later inside ShowCoroutine, after the fade; here the camera is
    /// switched to UI layers and the session is marked unsaved.
    /// </summary>
    public void Show()
    {
        RenderCamera.cullingMask = Layer.uiMask;
        TRoutine.Start(ShowCoroutine());
        savedChanges = false;
        UIManager.Refresh();
        UIManager.RefreshForContextChange();
    }

    internal static bool isActive => SingleWindow<AvatarCustomizationController>.instance && SingleWindow<AvatarCustomizationController>.instance.isPushed;

    /// <summary>
    /// The fade covers the half-second wait and setup, the outfit is loaded before waiting for the
    /// catalog managers, and the nav bar, camera and paperdoll layer are set only once
    /// SalonController and AvatarItemManager exist. A user who is not activated gets a preset
    /// outfit and the dye display instead of the saved appearance.
    /// </summary>
    private IEnumerator ShowCoroutine()
    {
        SplashScreen.instance.FadeIn();
        yield return new WaitForSeconds(.5f);

        // The loop continues only while both hold, so either a player or an initialized catalog
        // ends it.
        while (LoginManager.player == null && !CatalogManager.IsInitialized)
            yield return null;

        screenCanvas.SetActive(true);
        worldCanvas.SetActive(true);

        if (SalonNavToggles.IsGreaterThanZero())
        {
            SalonNavToggles.ForEach(item => item.SetupToggleIsOnState());
        }

        if (LoginManager.user.isActivated)
        {
            outfitData = LoginManager.character.appearance;
        }
        else
        {
            // TogglePreset already calls OutfitUpdated, so on this path the outfit is applied
            // twice.
            TogglePreset();
        }
        OutfitUpdated();

        // Waits until the catalog, the salon controller and the avatar item manager are all ready.
        while (!CatalogManager.IsInitialized || SalonController.instance == null || Daldatec.Catalog.AvatarItemManager.instance == null || !Daldatec.Catalog.AvatarItemManager.instance.IsInitialized)
        {
            // Two yields per pass, so the readiness check runs every second frame.
            yield return null;
            yield return null;
        }

        SalonController.instance.SalonNavbar.ToggleFirstAvailable();

        if (LoginManager.IsD0)
        {
            BellaRenAnalytics.SendCohortEvent("D0EntryInAvatar", true);
        }
        if (NetworkManager.currentOutpostType == OvermapOutpostType.Commons)
        {
            UGen.GALogCohortEvent("MiscEnterCommons");
        }

        // The render camera is needed only for portrait capture, which turns it back on.
        renderCamera.SetActive(false);
        SalonController.instance.SalonNavbar.ResetScrollRect();

        UIManager.instance.UseScrollingDragThreshold();
        // The centre y comes from cy; rotation and direction are reset so the avatar faces
        // forward.
        PaperdollController.instance?.UpdateCameraCenter(new Vector3(0, cy, 0));
        PaperdollController.instance?.UpdateCameraRotation(Quaternion.Euler(0, 0, 0));
        PaperdollController.instance.SetRotationDir(0);
        PaperdollView.instance.SetPaperdollUILayer();

        if (!LoginManager.user.isActivated)
        {
            SalonController.instance.OpenDyeDisplay();
        }

        SplashScreen.instance?.FadeOut();
    }

    public bool savedChanges;

    public override void Pop()
    {
        base.Pop();
        Hide();
    }

    /// <summary>
    /// Turns off both canvases and the render camera, then lets the profile view refresh its avatar
    /// image.
    /// </summary>
    public void Hide()
    {
        worldCanvas.SetActive(false);
        screenCanvas.SetActive(false);
        renderCamera.SetActive(false);
        PersonalProfileView.instance?.UpdateAvatar();
    }
    /// <summary>
    /// Returns the Coroutine so callers can yield until the upload and character update finish.
    /// </summary>
    public Coroutine SaveToServer()
    {

        return StartCoroutine(SaveAvatarStuff());
    }

    /// <summary>
    /// Renders the avatar layer from the paperdoll's portrait pose, waits for the end of the frame
    /// so the camera has drawn, downsamples and reads the pixels, then publishes. The local sprite
    /// is cached before upload so the profile can show it at once. UpdateCharacter runs after the
    /// upload yield so that avatarKey holds the key set in the upload callback; if that callback
    /// does not run, the key stays empty.
    /// </summary>
    private IEnumerator SaveAvatarStuff()
    {
        RenderTexture portraitRenderSuper = RenderTexture.GetTemporary(portraitSuperDim, portraitSuperDim, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, 4);
        RenderTexture portraitRender = RenderTexture.GetTemporary(portraitDim, portraitDim, 0);

        Camera camera = RenderCamera;
        camera.targetTexture = portraitRenderSuper;
        float defaultFOV = camera.fieldOfView;
        camera.fieldOfView = 40;

        // Bit mask with only the avatar layer, so UI and scene objects stay out of the portrait.
        RenderCamera.cullingMask = (1 << Layer.avatar);
        PaperdollView.instance.SetPaperdollAvatarLayer();
        PaperdollView.instance.ResetRotation();
        Vector3 portraitPos = PaperdollView.instance.portraitPositionNew;
        Quaternion portraitRot = PaperdollView.instance.portraitRotation;     

        renderCamera.transform.position = portraitPos;
        renderCamera.transform.rotation = portraitRot;
        renderCamera.SetActive(true);

        PaperdollView.instance.transform.eulerAngles = new Vector3(0, 0, 0); //!!! Force rotation to 0

        // ReadPixels needs the camera output, which exists only after rendering at the end of this
        // frame.
        yield return new WaitForEndOfFrame();

        // Resolves the multisampled 512 texture into the 256 one.
        Graphics.Blit(portraitRenderSuper, portraitRender);

        Texture2D portraitTex = new Texture2D(portraitDim, portraitDim, TextureFormat.RGBA32, false);
        RenderTexture.active = portraitRender;
        // Reads from RenderTexture.active, set on the line above; the 256 literals equal
        // portraitDim.
        portraitTex.ReadPixels(new Rect(0, 0, 256, 256), 0, 0);
        portraitTex.Apply();

        // Detaches the camera before releasing the temporaries so it no longer targets a released
        // texture.
        camera.targetTexture = null;
        RenderTexture.ReleaseTemporary(portraitRenderSuper);
        RenderTexture.ReleaseTemporary(portraitRender);

        byte[] portraitBytes = portraitTex.EncodeToPNG();
        Sprite cachedLocalCharacterPortrait = Sprite.Create(portraitTex, new Rect(0.0f, 0.0f, portraitDim, portraitDim), Vector2.zero);
        AvatarPortraitCache.localPortrait = cachedLocalCharacterPortrait;

        StatisticsManager.changedAvatarOutfit = SalonController.instance.modifiedOrAppliedPreset;
        SalonController.instance.modified = false;

        LoginManager.appearance = outfitData.PackData();

        PhotonProps.SetAppearance(PhotonNetwork.LocalPlayer, LoginManager.appearance);

        string avatarUrl = string.Empty;
        string avatarKey = string.Empty;

        yield return u.Server.UploadMedia(portraitBytes, (response) =>
        {
            avatarKey = response.media.key;
            avatarUrl = response.media.file;
            // Stores the local sprite under the uploaded URL so lookups of that URL find it.
            AvatarPortraitCache.Add(avatarUrl, cachedLocalCharacterPortrait); //echo cache to url
            ProfileData data = ProfileData.Find(LoginManager.ugid);
            if (data != null) data.SetAndCacheAvatarImage(avatarUrl);
            PhotonProps.SetPortraitUrl(PhotonNetwork.LocalPlayer, avatarUrl);
            LoginManager.character.avatar_url = avatarUrl;
            SingleMonoBehaviourAuto<PersonalProfileWidget>.instance.PopulatePortrait();

            u.BellaRenFirebase.UpdatePlayerInfo();
        });

        //update player character portrait, if exists
        if (PlayerCharacter.localInstance != null)
        {
            // Clears the atlased material, then the RPC asks every client, this one included, to
            // rebuild the avatar.
            PlayerCharacter.localInstance.ClearAtlasedMeshMaterial();
            PlayerCharacter.localInstance.photonView.RPC( "UpdateAvatar", RpcTarget.All, false );
        }
        yield return u.Server.UpdateCharacter(u.Server.Refresh, appearance: outfitData, avatar_key: avatarKey);

        yield break;
    }

    /// <summary>
    /// Skips while a test render is in flight, so Update starts at most one at a time.
    /// </summary>
    private void TestAvatarImage()
    {
        if (renderingTest) return;

        StartCoroutine(TestAvatarImageRoutine());
    }

    /// <summary>
    /// Same capture as SaveAvatarStuff, but the result only goes to the admin preview images and
    /// nothing is uploaded. The previous sprite and texture are destroyed before the new ones are
    /// kept, and the paperdoll returns to the UI layer before renderingTest is cleared.
    /// </summary>
    private IEnumerator TestAvatarImageRoutine()
    {
        renderingTest = true;

        RenderTexture portraitRenderSuper = RenderTexture.GetTemporary(portraitSuperDim, portraitSuperDim, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, 4);
        RenderTexture portraitRender = RenderTexture.GetTemporary(portraitDim, portraitDim, 0);

        Camera camera = RenderCamera;
        camera.targetTexture = portraitRenderSuper;
        float defaultFOV = camera.fieldOfView;
        camera.fieldOfView = 40;

        RenderCamera.cullingMask = (1 << Layer.avatar);
        PaperdollView.instance.SetPaperdollAvatarLayer();
        PaperdollView.instance.ResetRotation();
        Vector3 portraitPos = PaperdollView.instance.portraitPositionNew;
        Quaternion portraitRot = PaperdollView.instance.portraitRotation;

        renderCamera.transform.position = portraitPos;
        renderCamera.transform.rotation = portraitRot;
        renderCamera.SetActive(true);

        PaperdollView.instance.transform.eulerAngles = new Vector3(0, 0, 0);

        yield return new WaitForEndOfFrame();

        Graphics.Blit(portraitRenderSuper, portraitRender);

        Texture2D portraitTex = new Texture2D(portraitDim, portraitDim, TextureFormat.RGBA32, false);
        RenderTexture.active = portraitRender;
        portraitTex.ReadPixels(new Rect(0, 0, 256, 256), 0, 0);
        portraitTex.Apply();

        camera.targetTexture = null;
        RenderTexture.ReleaseTemporary(portraitRenderSuper);
        RenderTexture.ReleaseTemporary(portraitRender);

        byte[] portraitBytes = portraitTex.EncodeToPNG();
        Sprite portrait = Sprite.Create(portraitTex, new Rect(0.0f, 0.0f, portraitDim, portraitDim), Vector2.zero);
        Sprite cachedLocalCharacterPortrait = Sprite.Create(portraitTex, new Rect(0.0f, 0.0f, portraitDim, portraitDim), Vector2.zero);;

        for (int i = 0; i < _adminTestImages.Length; i++)
        {
            _adminTestImages[i].sprite = cachedLocalCharacterPortrait;
        }
        Destroy(portrait);
        if (testPortraitSprite != null) Destroy(testPortraitSprite);
        if (testPortraitTex != null) Destroy(testPortraitTex);
        testPortraitSprite = cachedLocalCharacterPortrait;
        testPortraitTex = portraitTex;

        StatisticsManager.changedAvatarOutfit = SalonController.instance.modifiedOrAppliedPreset;
        SalonController.instance.modified = false;

        LoginManager.appearance = outfitData.PackData();
        PaperdollView.instance.SetPaperdollUILayer();
        renderingTest = false;
    }

    /// <summary>
    /// Loads presets once; later calls return at once. Each preset is packed into presetsByteData
    /// before RandomizeOrder runs, so byte index i matches the load order.
    /// </summary>
    public static void TouchPresets()
    {
        if (presets == null)
        {
            presets = Resources.LoadAll<AvatarOutfitDataSO>("Data/AvatarPresets/");
            presetsByteData = new byte[presets.Length][];
            for (int i = 0; i < presets.Length; ++i)
            {
                presetsByteData[i] = presets[i].data.PackData();
            }
            UGen.RandomizeOrder(presets);
        }
    }

    /// <summary>
    /// Steps to the next preset and wraps: with 5 presets, index 4 goes to 0. A presets.Length of 0
    /// makes the modulo throw DivideByZeroException.
    /// </summary>
    public void TogglePreset()
    {
        TouchPresets();

        UGen.GALogEvent("RandomizeAvatar");

        currentPreset = (currentPreset + 1) % presets.Length;
        outfitData = presets[currentPreset].data;
        OutfitUpdated();
    }

    /// <summary>
    /// Pushes outfitData into SalonController slot by slot: index i of the item, primary dye and
    /// team dye arrays is cast to a DollParts value, so the dye arrays must be at least as long as
    /// items. Body type is shifted up by one and clamped to 1..2, so 0 maps to 1, 1 to 2, and any
    /// other value to the nearer bound.
    /// </summary>
    private void OutfitUpdated()
    {
        // Reset emote timer so that the avatar stays still while you are updating the outfit.
        PaperdollController.instance.lastEmoteTime = Time.time;

        int[] itemIDs = outfitData.itemIDs;
        int[] altIDs = outfitData.altIDs;
        int[] primaryDyeIDs = outfitData.primaryDyeIDs;
        int[] tertiaryDyeIDs = outfitData.teamDyeIDs;
        int skinColorId = outfitData.skinColorId;
        int hairDyeId = outfitData.hairDyeId;
        int bodyType = outfitData.bodyType;

        var items = Daldatec.Catalog.AvatarItemManager.GetItemsWithMeshData(itemIDs);
        var primaries = Daldatec.Catalog.DyeItemManager.GetItems(primaryDyeIDs);
        var tertiaries = Daldatec.Catalog.DyeItemManager.GetItems(tertiaryDyeIDs);
        SalonController.instance.SetAltIDs(altIDs);
        for (int i = 0; i < items.Length; ++i)
        {
            SalonController.instance.SetItem((DollParts)i, items[i], true);
            SalonController.instance.SetPrimaryDye((DollParts)i, primaries[i]);
            SalonController.instance.SetTeamDye((DollParts)i, tertiaries[i]);;
        }
        SalonController.instance.SetSkinColor(Daldatec.Catalog.DyeItemManager.GetItem(skinColorId), true);
        SalonController.instance.SetHairDye(Daldatec.Catalog.DyeItemManager.GetItem(hairDyeId), true);
        SalonController.instance.SetBody(Daldatec.Catalog.AvatarItemManager.GetBodyType(Mathf.Clamp(bodyType + 1, 1, 2)), true);
    }

    /// <summary>
    /// Does nothing while the window is closed; otherwise sets the paperdoll body from the gender
    /// setting and reapplies the outfit.
    /// </summary>
    public void UpdateOutfitForAssetBundles()
    {
        if (isOpen)
        {
            PaperdollController.instance.SetBody((SettingsManager.gender == LoginManager.PlayerSex.male) ? BodyType.Male : BodyType.Female);
            OutfitUpdated();
        }
    }

    /* Public Members */
    public Shader teamColorShader;

    /// <summary>
    /// Public fields, so Unity serializes them and they can be assigned in the Inspector.
    /// </summary>
    public Shader bakeDiffuseShader;
    public Shader mergedAOShader;
}
