/*
 * Dresses and animates one avatar model built from eleven skinned mesh renderers, one per
 * DollParts slot. For each part it takes the mesh and material that an AvatarItemData holds for
 * the current bodyType and applies them, then sets the primary dye, team dye and skin colour
 * properties on that part's material. UpdateValues rebuilds the whole doll from the
 * SalonController's current choices, while SetValues and the Local setters change one part from
 * explicit data and leave the salon alone. UpdateAlternateMeshes then swaps in alternate meshes
 * when another equipped item demands them. A separate coroutine runs a timed dizzy state.
 */
using System.Collections;
using System.Collections.Generic;
using Daldatec;
using Daldatec.Catalog;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PaperdollBody : MonoBehaviour
{
    /// <summary>
    /// Enables or disables a part by moving its object to a visible or hidden layer
    /// </summary>
    public void EnableDollPart(DollParts part, bool isEnabled) {
        UGen.SetLayer(dollParts[(int)part].gameObject, isEnabled ? 0 : 25, true);
    }
    
    [SerializeField] private GameObject stunnedEffect;
    
    public BodyType bodyType;
    
    [SerializeField] private SkinnedMeshRenderer accessory1, accessory2, backpack, face,
        feet, facialHair, hair, hands, hat, pants, torso;
    
    [SerializeField] private Shader litShader;
    
    private SkinnedMeshRenderer[] m_dollParts;

    private Dictionary<DollParts, AvatarItemData> itemMap = new Dictionary<DollParts, AvatarItemData>();

    private AltMeshType altMeshType;

    /// <summary>
    /// True only in edit mode, outside Play mode. In that mode the setters write to sharedMaterial
    /// so that Unity does not create per-renderer material copies in the scene. In play mode they
    /// write to material, which gives this renderer its own copy, so a dye does not spread to other
    /// renderers that share the asset.
    /// </summary>
    private bool IsEditor => Application.isEditor && !Application.isPlaying;

    /// <summary>
    /// Handle of the running DizzyTimer, kept so that a new SetDizzy(true) can stop the old timer
    /// before it starts another.
    /// </summary>
    private Coroutine dizzyRoutine;


    public Vector3 GetPartCenter(int i)
    {
        return dollParts[i].bounds.center;
    }

    /// <summary>
    /// Built on first use, and rebuilt whenever the cached array is null or empty. Every method
    /// indexes this array with (int)part or loops over it and casts i back to DollParts, so the
    /// order here decides which renderer each DollParts value reaches.
    /// </summary>
    private SkinnedMeshRenderer[] dollParts => UGen.IsNullOrEmpty(m_dollParts)
        ? m_dollParts = new[]
        {
            accessory1, accessory2, backpack, face, feet, facialHair, hair, hands, hat, pants, torso
        }
        : m_dollParts;

    private SalonController salon => SingleMonoBehaviourAuto<SalonController>.instance;

    public void WaveOrThumbsUp()
    {
        // Random.Range with int bounds excludes the upper bound, so 0 and 1 are the only results,
        // which gives an even split between the two emotes.
        if(Random.Range(0, 2) == 0)
            Wave();
        else
            ThumbsUp();
    }

    public void Wave()
    {
        GetComponent<Animator>().SetTrigger(PlayerOrAi.animIdWave);
    }
    
    public void ThumbsUp()
    {
        GetComponent<Animator>().SetTrigger(PlayerOrAi.animIdThumbsUp);
    }
    
    public void ThumbnailPose()
    {
        GetComponent<Animator>().SetTrigger(PlayerCharacter.animIdProfileThumbnail);
    }

    public void SetDizzy(bool isDizzy)
    {
        GetComponent<Animator>().SetBool("stunned", isDizzy);
        stunnedEffect.SetActive(isDizzy);
        
        // Each true call restarts the 3-second timer, so repeated calls keep the doll dizzy
        // longer. A false call stops the stun animation and effect but leaves any running timer
        // alone.
        if(isDizzy)
        {
            if(dizzyRoutine != null) StopCoroutine(dizzyRoutine);
            dizzyRoutine = StartCoroutine(DizzyTimer());
        }
    }

    IEnumerator DizzyTimer()
    {
        // When the timer finishes, the metric is synced once and the dizzy state ends. A timer
        // that is stopped early by a new SetDizzy(true) never reaches the sync.
        yield return new WaitForSeconds(3);
        
        ProgressionDataManager.SyncMetricWithServer(ProgressionMetric.BecomeDizzy);
        
        SetDizzy(false);
    }

    public void UpdateValues()
    {
        // Without a salon there is no data source, so the doll keeps whatever it currently shows.
        if(salon == null) return;
        
        
        for (int i = 0; i < dollParts.Length; i++)
        {
            // SetItem also runs UpdateAlternateMeshes, which visits every part. Alternate meshes
            // are therefore worked out again after each part is replaced, and the pass after the
            // last part sees the complete outfit.
            SetItem((DollParts)i, salon.GetItemWithMeshData((DollParts)i));
            SetPrimaryDye((DollParts)i, salon.GetPrimaryDye((DollParts)i));
            SetTeamDye((DollParts)i, salon.GetTeamDye((DollParts)i));
            SetSkinColor((DollParts)i, salon.GetSkinColor());
        }

        // This runs after the loop, so the hair dye overwrites the primary dye that the loop just
        // set on Hair, Face and FacialHair.
        SetHairDye(salon?.GetHairDye());
    }
    
    public void SetValues(DollParts part, AvatarItemData item)
    {
        if (item == null)
        {
            Debug.LogWarning("Setting avatar item to null.");
            // A null item falls back to the part's default catalog entry, so the code below always
            // has data to read.
            item = AvatarItemManager.GetItemWithMeshData(AvatarItemLookupData.GetDefaultID(part));
        }
        
        // The item is fetched again by its FriendlyId so that the mesh data is loaded.
        // SetItemLocal is used, so neither alternate meshes nor the salon are updated.
        SetItemLocal(part,  AvatarItemManager.GetItemWithMeshData(item.LookupData.FriendlyId));
        // Hair, Face and FacialHair take their colour from the hair dye, so the item's default
        // primary dye is not applied to them.
        if (part != DollParts.Hair && part != DollParts.Face && part != DollParts.FacialHair)
        {
            SetPrimaryDye(part, item.LookupData.DefaultVariant.primaryDye);
        }
        SetTeamDye(part, item.LookupData.DefaultVariant.teamDye);
        SetSkinColor(part, salon.GetSkinColor());
    }
    
    public void SetHairDye(DyeItemData dye)
    {
        SetPrimaryDye(DollParts.Hair, dye);
        SetPrimaryDye(DollParts.Face, dye);
        SetPrimaryDye(DollParts.FacialHair, dye);
    }

    public void SetHairDye(Color dyeColor)
    {
        SetPrimaryDye(DollParts.Hair, dyeColor);
        SetPrimaryDye(DollParts.Face, dyeColor);
        SetPrimaryDye(DollParts.FacialHair, dyeColor);
    }
    
    public void SetPrimaryDye(DollParts part, DyeItemData dye)
    {
        // A null dye is ignored and the part keeps its current colour.
        if (dye!=null)
            SetPrimaryDye(part, dye.color);
    }
    
    public void SetPrimaryDye(DollParts part, Color dyeColor)
    {
        var item = GetItem(part);
        if (IsEditor)
        {
            item.sharedMaterial.SetColor(MaterialProp.PrimaryDye, dyeColor);
        }
        else
        {
            item.material.SetColor(MaterialProp.PrimaryDye, dyeColor);
        }
    }

    public void SetTeamDye(DollParts part, DyeItemData dye)
    {
        if (dye!=null)
            SetTeamDye(part, dye.color);
    }

    public void SetTeamDye(DollParts part, Color dyeColor)
    {
        var item = GetItem(part);
        if (IsEditor)
        {
            item.sharedMaterial.SetColor(MaterialProp.TeamColor, dyeColor);
        }
        else
        {
            item.material.SetColor(MaterialProp.TeamColor, dyeColor);
        }
    }

    public void SetSkinColor(DyeItemData dye)
    {
        // Applies one skin colour to every part, looping through the array's length and casting
        // each index back to DollParts.
        for (int i = 0; i < dollParts.Length; i++)
        {
            SetSkinColor((DollParts) i, dye);
        }
    }
    
    public void SetSkinColor(DollParts part, DyeItemData dye)
    {
        if (dye == null) return;
        SetSkinColor(part, dye.color);
    }
    
    public void SetSkinColor(DollParts part, Color dyeColor)
    {
        if (IsEditor)
        {
            dollParts[(int)part].sharedMaterial.SetColor(MaterialProp.SkinColor, dyeColor);
        } else {
            dollParts[(int)part].material.SetColor(MaterialProp.SkinColor, dyeColor);
        }
    }
    
    /// <summary>
    /// Records the item in itemMap, applies its mesh and material, and then recomputes alternate
    /// meshes for every part from the salon. SetItemLocal does the same except for the alternate
    /// mesh step.
    /// </summary>
    public void SetItem(DollParts part, AvatarItemData itemData)
    {
        if (!itemMap.ContainsKey(part))
        {
            itemMap.Add(part, itemData);
        }
        else
        {
            itemMap[part] = itemData;
        }
        SetMeshAndMaterial(GetItem(part), itemData);
        UpdateAlternateMeshes();
    }

    public void SetItemLocal(DollParts part, AvatarItemData itemData)
    {
        if (!itemMap.ContainsKey(part))
        {
            itemMap.Add(part, itemData);
        }
        else
        {
            itemMap[part] = itemData;
        }
        SetMeshAndMaterial(GetItem(part), itemData);
    }
    
    public void SetItemByID(DollParts part, int id)
    {
        // Loads an item or the part's default by id, so an id the catalog cannot match still
        // results in a dressed part.
        var avatarItemData = AvatarItemManager.GetItemOrDefaultWithMeshData(part, id);
        SetItemLocal(part, avatarItemData);
    }

    private void SetMeshAndMaterial(SkinnedMeshRenderer smr, AvatarItemData itemData)
    {
        // MeshMaterialPair is indexed by the body type's ordinal. For example, if (int)bodyType is
        // 1, the mesh and the material both come from element 1.
        SetMesh(smr, itemData.MeshData.MeshMaterialPair[(int)bodyType].mesh);
        SetMat(smr, itemData.MeshData.MeshMaterialPair[(int)bodyType].material);
    }
    
    private void SetMesh(SkinnedMeshRenderer smr, Mesh mesh)
    {
        if (IsEditor)
        {
            var mes = Instantiate(smr.sharedMesh);
            smr.sharedMesh = mes = mesh;
        }
        else
        {
            smr.sharedMesh = mesh;
        }
    }
    
    public bool IsCurrentMesh(DollParts part, AvatarItemData itemData)
    {
        SkinnedMeshRenderer smr = GetItem(part);
        // Compares the item's base mesh for this body type with the mesh currently shown. While an
        // alternate mesh is in place, this returns false even for the equipped item.
        return (smr != null && itemData.MeshData.MeshMaterialPair[(int) bodyType].mesh == smr.sharedMesh);
    }

    private void SetMat(SkinnedMeshRenderer smr, Material mat)
    {
        if (IsEditor)
        {
            var material = new Material(smr.sharedMaterial);
            material = mat;
            // The item's own material is used, but its shader is always replaced with litShader,
            // whatever shader the asset was authored with.
            material.shader = litShader;
            smr.material = material;
        }
        else
        {
            smr.material = mat;
            smr.material.shader = litShader;
        }
    }

    private SkinnedMeshRenderer GetItem(DollParts part)
    {
        return dollParts[(int)part];
    }

    private void UpdateAlternateMeshes()
    {
        if(salon == null) return;
        for (int i = 0; i < dollParts.Length; i++)
        {            
            var itemPartInt = (DollParts) i;
            var currentItem = salon.GetItemWithMeshData(itemPartInt);
            // The salon's alt state is reset to 0 before the entries are checked. The values 0, 1
            // and 2 passed to SetAlt match the NoAlt, BasicAlt and NullAlt ordinals.
            salon.SetAlt(itemPartInt, 0);
            var useAlt = false;
            
            if(currentItem.MeshData.UsesAlternateMeshes)
            {
                for (int j = 0; j < currentItem.MeshData.AlternateMeshes.Length; j++)
                {
                    var alt = currentItem.MeshData.AlternateMeshes[j];
                    var altItemData = salon.GetItemWithMeshData(alt.dollPart);
                    // An entry is classified by the item the salon has equipped in the entry's
                    // target slot. CompelNullMeshes takes precedence over CompelAlternateMeshes,
                    // and if neither flag is set the result is NoAlt.
                    altMeshType = altItemData.LookupData.CompelNullMeshes ? AltMeshType.NullAlt : altItemData.LookupData.CompelAlternateMeshes ? AltMeshType.BasicAlt : AltMeshType.NoAlt;
                    
                    // A null-mesh entry is applied even after a basic alternate has been chosen.
                    // For example, if the first entry yields a basic alternate and a later entry
                    // yields a null alternate, the part ends with the null mesh and alt state 2.
                    if (altMeshType == AltMeshType.NullAlt && alt.isNullMesh)
                    {
                        salon.SetAlt(itemPartInt, 2);
                        SetMesh(dollParts[i], alt[(int) bodyType]);
                        useAlt = true;
                    }
                    else if (altMeshType == AltMeshType.BasicAlt && !alt.isNullMesh)
                    {
                        // Among basic alternates, the first match wins. After any alternate has
                        // been chosen, later entries cannot restore the base mesh either.
                        if (!useAlt)
                        {
                            salon.SetAlt(itemPartInt, 1);
                            SetMesh(dollParts[i], alt[(int) bodyType]);
                            useAlt = true;
                        }
                    }
                    else
                    {
                        if (!useAlt)
                        {
                            salon.SetAlt(itemPartInt, 0);
                            SetMesh(dollParts[i], currentItem.MeshData.MeshMaterialPair[(int) bodyType].mesh);
                        }
                    }
                }
            } 
            else
            {
                // Items without alternates always get their base mesh back. This undoes any
                // alternate left from an earlier outfit.
                SetMesh(dollParts[i], currentItem.MeshData.MeshMaterialPair[(int) bodyType].mesh);
            }
        }
    }

    private void UpdateAlternateMeshesLocal(AvatarItemData itemData)
    {
        for (int i = 0; i < dollParts.Length; i++)
        {            
            var itemPartInt = (DollParts) i;
            // Parts not yet recorded in itemMap are logged and skipped, so this pass needs every
            // part to have been set first.
            if (!itemMap.ContainsKey(itemPartInt))
            {
                Debug.LogError("No avatar part found in <" + itemPartInt + ">");
                continue;
            }

            var useAlt = false;
            
            if(itemData.MeshData.UsesAlternateMeshes)
            {
                for (int j = 0; j < itemData.MeshData.AlternateMeshes.Length; j++)
                {
                    var alt = itemData.MeshData.AlternateMeshes[j];
                    // Unlike UpdateAlternateMeshes, this reads the compel flags from the item
                    // recorded in itemMap for the part being visited, and it never touches the
                    // salon's alt state.
                    var altItemData = itemMap[itemPartInt];
                    altMeshType = altItemData.LookupData.CompelNullMeshes ? AltMeshType.NullAlt : altItemData.LookupData.CompelAlternateMeshes ? AltMeshType.BasicAlt : AltMeshType.NoAlt;
                    if (altMeshType == AltMeshType.NullAlt && alt.isNullMesh)
                    {
                        SetMesh(dollParts[i], alt[(int) bodyType]);
                        useAlt = true;
                    }
                    else if (altMeshType == AltMeshType.BasicAlt && !alt.isNullMesh)
                    {
                        if (!useAlt)
                        {
                            SetMesh(dollParts[i], alt[(int) bodyType]);
                            useAlt = true;
                        }
                    }
                    else
                    {
                        if (!useAlt)
                        {
                            SetMesh(dollParts[i], itemData.MeshData.MeshMaterialPair[(int) bodyType].mesh);
                        }
                    }
                }
            } 
            else
            {
                SetMesh(dollParts[i], itemData.MeshData.MeshMaterialPair[(int) bodyType].mesh);
            }
        }
    }

    enum AltMeshType
    {
        NoAlt,
        BasicAlt,
        NullAlt
    }
}
