/*
 * Holds an avatar's packed appearance bytes and applies them to its part renderers, one
 * SkinnedMeshRenderer per part index in meshes. UpdateAvatar stores the appearance and portrait
 * URL and runs a routine. When no appearance was given, that routine fetches the player's record
 * and unpacks its first character; UpdateAvatarItems then picks each part's mesh and material and
 * sets its dye colors. When _atlasOnEnable is set, enabling the object also bakes the parts
 * through AtlasAvatarTextures.
 */
using System.Collections;
using System.Collections.Generic;
using Daldatec.Catalog;
using EvviNex;
using EvviNex.TRoutines;
using UnityEngine;
public class PlayerAvatar : MonoBehaviour
{
    public List<SkinnedMeshRenderer> meshes;
    [System.NonSerialized]
    public byte[] appearance;
    string characterPortraitURL = "";
    PlayerCharacter playerCharacter => GetComponent<PlayerCharacter>();

    [SerializeField]
    bool _atlasOnEnable;
    public string CharacterPortraitURL => characterPortraitURL;
    [SerializeField]
    AvatarOutfitDataSO defaultAppearance;

    void OnEnable()
    {
        // NPCs with a default appearance have it packed and applied before the bake; any other
        // avatar is baked with the appearance it already holds.
        if (_atlasOnEnable)
        {
            if (defaultAppearance != null && gameObject.GetComponent<NPCVoxel>())
            {
                appearance = defaultAppearance.data.PackData();

                UpdateAvatarItems();
            }
            var atlasTex = GetComponentInChildren<AtlasAvatarTextures>();

            StartCoroutine(atlasTex.AtlasSkinMeshTextures(AvatarOutfitData.GetTorsoTeamColor(appearance), this));
        }
    }

    public TRoutine UpdateAvatar(PlayerOrAi pc) =>
        UpdateAvatar(pc.GetUGID(), pc.GetAppearance(), pc.GetPortraitUrl());

    public TRoutine UpdateAvatar(int _ugid, byte[] _appearance, string portraitUrl, bool forceUpdate = false)
    {
        // Appearance and portrait are stored even when no routine is started, so a later enable or
        // forced update can use them.
        appearance = _appearance;
        characterPortraitURL = portraitUrl;

        if (StatisticsManager.isQuitting)
            return TRoutine.Null;
        if (!gameObject.activeInHierarchy && !forceUpdate)
            return TRoutine.Null;
        return TRoutine.Start(UpdateAvatarCoroutine(_ugid), true);
    }

    public void AddPortraitToImage(UnityEngine.UI.Image portrait, UnityEngine.UI.Image portraitBG = null)
    {
        AvatarPortraitCache.Get(characterPortraitURL, (sprite) =>
        {
            portrait.sprite = sprite;
            portrait.gameObject.SetActive(true);
            if (portraitBG != null)
                portraitBG.gameObject.SetActive(true);
        });
    }

    IEnumerator UpdateAvatarCoroutine(int ugid)
    {
        // The server is asked only when no appearance was passed; GetAvatarInfo fills appearance
        // before UpdateAvatarItems runs.
        if (appearance.IsNullOrEmpty())
            yield return u.Server.GetPlayerRecord(ugid, GetAvatarInfo);

        UpdateAvatarItems();
    }

    void GetAvatarInfo(Daldatec.HTTPResponse response)
    {
        // A player with no character has no appearance to show.
        if (!(u.ServerFBHelpers.Get<Daldatec.Characters>(response).Chars(0) is Daldatec.Character character))
            return;

        // Only the first character counts. Its JSON appearance is parsed and repacked into the
        // byte form used everywhere else.
        AvatarOutfitData data = JsonUtility.FromJson<AvatarOutfitData>(character.Appearance);

        appearance = AvatarOutfitData.PackData(data);
        characterPortraitURL = character.AvatarUrl.Value.Value;
    }

    internal void UpdateAvatarItems()
    {
        var appearance = this.appearance;
        if (appearance == null)
            return;
        // The body-type byte indexes each item's mesh/material pairs and alternate meshes, and the
        // skin-color byte is a dye id.
        var glove = appearance[AvatarOutfitData.bodyTypeOffset];
        var jumpsuitId = appearance[AvatarOutfitData.skinColorOffset];

        var defaultAvatar = new AvatarOutfitData(null, appearance);

        for (int i = 0; i < AvatarOutfitData.partCount; i++)
        {
            // Item ids are two little-endian bytes per part, with the top bit marking a concealed
            // item. For example, bytes 0x05, 0x80 give 0x8005: concealed, with id 5.
            var itemId = appearance[i * 2 + AvatarOutfitData.itemOffset] + (appearance[i * 2 + AvatarOutfitData.itemOffset + 1] << 8);
            bool concealed = false;
            if ((itemId & 0x8000) != 0)
            {
                concealed = true;
                itemId &= 0x7fff;
            }

            int useAltMesh = defaultAvatar.altIDs[i];

            var item = AvatarItemManager.GetItemOrDefaultWithMeshData((DollParts)i, itemId);
            // Missing items, or items without mesh pairs, are skipped, leaving that part's
            // renderer as it was.
            if (item == null || item.MeshData.MeshMaterialPair.IsNullOrEmpty()) continue;

            var mm_pair = item.MeshData.MeshMaterialPair[glove];

            // A concealed part uses an alternate mesh: altIDs 2 takes the first null-mesh
            // alternate, and 1 takes the first non-null one. Any other value, or no alternates,
            // keeps the current mesh. The pair's material is applied either way.
            if (concealed)
            {
                if (item.MeshData.AlternateMeshes != null && item.MeshData.AlternateMeshes.Length >= 1)
                {
                    if (useAltMesh == 2)
                    {
                        for (int j = 0; j < item.MeshData.AlternateMeshes.Length; j++)
                        {
                            if (item.MeshData.AlternateMeshes[j].isNullMesh)
                            {
                                meshes[i].sharedMesh = item.MeshData.AlternateMeshes[j][glove];
                                break;
                            }
                        }
                    }
                    else if (useAltMesh == 1)
                    {
                        for (int j = 0; j < item.MeshData.AlternateMeshes.Length; j++)
                        {
                            if (!item.MeshData.AlternateMeshes[j].isNullMesh)
                            {
                                meshes[i].sharedMesh = item.MeshData.AlternateMeshes[j][glove];
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                meshes[i].sharedMesh = mm_pair.mesh;
            }

            // Reading material after assigning it yields the renderer's own instance, so the dye
            // colors are set per renderer. Primary and team dyes are chosen per part index, and
            // the skin color comes from the shared skin dye.
            meshes[i].material = mm_pair.material;
            meshes[i].material.SetColor(MaterialProp.PrimaryDye, DyeItemManager.GetItem(appearance[AvatarOutfitData.primaryDyeOffset + i]).color);
            meshes[i].material.SetColor(MaterialProp.TeamColor, DyeItemManager.GetItem(appearance[AvatarOutfitData.teamDyeOffset + i]).color);
            meshes[i].material.SetColor(MaterialProp.SkinColor, DyeItemManager.GetItem(jumpsuitId).color);
        }
    }

    public void UpdateSkinColorForScreenshots(Color newColor)
    {
        // Only parts 4 and 8 are recolored, and only when the IsGreaterThan(8) check on meshes
        // passes.
        if (meshes.IsGreaterThan(8))
        {
            meshes[4].material.SetColor(MaterialProp.SkinColor, newColor);
            meshes[8].material.SetColor(MaterialProp.SkinColor, newColor);
        }
    }
}
