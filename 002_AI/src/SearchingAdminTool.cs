/*
 * Looks up a player by numeric id and shows their details, a rotating avatar preview and a list of
 * their maps. A search clears the old map entries and requests the player record. Only if that
 * succeeds does it request the player's arenas: the player callback rewrites the details text and
 * the arenas callback appends to it. Show opens the search tab for a given id, and other code can
 * reach it through the static instance.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using static u.BellaRenFirebase;
public class SearchingAdminTool : MonoBehaviour
{
    [SerializeField] private Components _components;
    [SerializeField] private Data _data;
    [SerializeField] private Prefabs _prefabs;
    /// <summary>
    /// Set by Initialize rather than Awake, so it stays null until Initialize has been called.
    /// </summary>
    static internal SearchingAdminTool instance;
    private void Awake()
    {
        _components.searchInput.text = LoginManager.ugid.ToString();
        GetPlayer(LoginManager.ugid);
    }
    private void Update()
    {
        UpdateProxyRotation();
    }
    private void OnEnable()
    {
        // Turn the preview to face 180 degrees about Y and replay the entry animation; animator
        // stays null until a player's avatar has been loaded.
        _components.proxyContainer.eulerAngles = Vector3.up * 180;
        if (_components.animator != null)
        {
            _components.animator.SetTrigger(_data.entryAnimation);
        }
    }
    internal void Initialize()
    {
        instance = this;
    }
    internal void Show(int ugid)
    {
        // Open the admin window on the search tab before filling the input, then run the same path
        // as the search button.
        SingleWindow<AdminTool>.instance.Push(false);
        SingleWindow<AdminTool>.instance.UE_SelectTab("search");
        _components.searchInput.text = ugid.ToString();
        UE_Search();
    }
    public void UE_Search()
    {
        ClearMaps();
        // int.Parse needs the input to hold a whole number; maps are cleared first so entries from
        // the previous player never mix with the new ones.
        GetPlayer(int.Parse(_components.searchInput.text));
    }
    private void UpdateProxyRotation()
    {
        _components.proxyContainer.Rotate(Vector3.up, _data.proxyRotationSpeed * Time.deltaTime);
    }
    private void GetPlayer(int ugid)
    {
        _data.searchedUgid = ugid;

        // Arenas are requested only from the success callback, so a failed player lookup blanks
        // the details and hides both avatars without fetching maps.
        u.Server.Send<PlayerResponse>("player/" + ugid, (playerResponse) =>
        {
            _components.proxyContainer.eulerAngles = Vector3.up * 180;
            PopulatePlayer(playerResponse);
            GetMaps(ugid);
        }, (errorMap) =>
        {
            _components.detailsText.text = string.Empty;
            _components.playerAvatar.gameObject.SetActive(false);
            _components.playerAvatarFemale.gameObject.SetActive(false);
        }, false);
    }
    private void GetMaps(int ugid)
    {
        u.Server.Send<PlayerArenasResponse>(string.Format("player/{0}/arenas", ugid), (playerArenasResponse) =>
        {
            PopulateMaps(playerArenasResponse);
        }, (errorMap) =>
        {
        }, false);
    }
    private void PopulateMaps(PlayerArenasResponse playerArenasResponse)
    {
        // A null arenas array is reported as "Maps: 0" before the early return.
        _components.detailsText.text += string.Format("\nMaps: {0}", playerArenasResponse.arenas == null ? 0 : playerArenasResponse.arenas.Length);
        if (playerArenasResponse.arenas == null || playerArenasResponse.arenas.Length == 0)
        {
            return;
        }
        foreach (LevelRecord levelRecord in playerArenasResponse.arenas)
        {
            CreateMap(levelRecord);
        }
    }
    private SearchingAdminUserMap CreateMap(LevelRecord levelRecord)
    {
        // Each entry is parented to the list container with worldPositionStays false and recorded
        // so ClearMaps can destroy it later.
        SearchingAdminUserMap searchingAdminUserMap = Instantiate(_prefabs.searchingAdminUserMap.gameObject, _components.userMapsContainer, false).GetComponent<SearchingAdminUserMap>();
        searchingAdminUserMap.Populate(levelRecord);
        _components.searchingAdminUserMaps.Add(searchingAdminUserMap);
        return searchingAdminUserMap;
    }
    private void ClearMaps()
    {
        foreach (SearchingAdminUserMap searchingAdminUserMap in _components.searchingAdminUserMaps)
        {
            // Destroy takes effect at the end of the frame; the list is cleared at once so the
            // next search starts from an empty record.
            Destroy(searchingAdminUserMap.gameObject);
        }
        _components.searchingAdminUserMaps.Clear();
    }
    /// <summary>
    /// Being async void, this returns to GetPlayer at the first await, so GetMaps can start, and
    /// append its Maps line, before the online status line is added.
    /// </summary>
    private async void PopulatePlayer(PlayerResponse playerResponse)
    {
        _components.detailsText.text = string.Empty;
        _components.detailsText.text += "Name: " + playerResponse.player.name;
        _components.detailsText.text += string.Format("\nAge Gate Approved: {0}", playerResponse.player.approved);
        _components.detailsText.text += string.Format("\nCredits: {0}", playerResponse.player.credits);
        _components.detailsText.text += string.Format("\nCrystals: {0}", playerResponse.player.crystals);
        _components.detailsText.text += string.Format("\nMatches: {0}", playerResponse.player.matches);
        _components.detailsText.text += string.Format("\nCharacters: {0}", playerResponse.characters.Length);
        await u.BellaRenFirebase.GetStatusAsync(playerResponse.player.ugid, (ugid, status) => { _components.detailsText.text += "Online Status: " + status.GetStatus() + "\n"; });

        // Only the first character's appearance is used, so characters must hold at least one
        // entry; a first packed byte equal to 1 selects the male avatar, anything else the female
        // one.
        byte[] avatarData = AvatarOutfitData.PackData(playerResponse.characters[0].appearance);

        bool isMale = avatarData[0] == 1;

        _components.playerAvatar.gameObject.SetActive(isMale);
        _components.playerAvatarFemale.gameObject.SetActive(!isMale);

        PlayerAvatar playerAvatar = isMale ? _components.playerAvatar : _components.playerAvatarFemale;

        playerAvatar.UpdateAvatar(playerResponse.player.ugid, avatarData, string.Empty, false);

        // Shaders are replaced after UpdateAvatar, and the animator is taken from the avatar just
        // shown so OnEnable can replay its entry trigger.
        CorrectAvatarMaterialShaders();
        _components.animator = playerAvatar.GetComponentInChildren<Animator>();
        _components.animator.SetTrigger(_data.entryAnimation);
    }
    private void CorrectAvatarMaterialShaders()
    {
        List<SkinnedMeshRenderer> skinnedMeshRenderers = new List<SkinnedMeshRenderer>();
        SkinnedMeshRenderer[] skinnedMeshRendererChildren = _components.playerAvatar.transform.GetComponentsInChildren<SkinnedMeshRenderer>();
        skinnedMeshRenderers.AddRange(skinnedMeshRendererChildren);
        skinnedMeshRendererChildren = _components.playerAvatarFemale.transform.GetComponentsInChildren<SkinnedMeshRenderer>();
        skinnedMeshRenderers.AddRange(skinnedMeshRendererChildren);
        foreach (var skinnedMeshRenderer in skinnedMeshRenderers)
        {
            // Reading material gives each renderer its own material instance, so the shader change
            // stays on these avatars.
            skinnedMeshRenderer.material.shader = _components.avatarShader;
        }
    }
    [System.Serializable]
    private class Components
    {
        [SerializeField] public Transform proxyContainer;
        [SerializeField] public RectTransform userMapsContainer;
        [SerializeField] public TextMeshProUGUI detailsText;
        [SerializeField] public TMP_InputField searchInput;
        [SerializeField] public PlayerAvatar playerAvatarFemale;
        [SerializeField] public PlayerAvatar playerAvatar;
        [SerializeField] public Shader avatarShader;
        public Animator animator;
        public List<SearchingAdminUserMap> searchingAdminUserMaps = new List<SearchingAdminUserMap>();
    }
    [System.Serializable]
    private class Data
    {
        /// <summary>
        /// Degrees per second added to the preview's Y rotation in each Update.
        /// </summary>
        [SerializeField] public float proxyRotationSpeed;
        [SerializeField] public string entryAnimation;
        public int searchedUgid;
    }
    [System.Serializable]
    private class Prefabs
    {
        [SerializeField] public SearchingAdminUserMap searchingAdminUserMap;
    }
}
