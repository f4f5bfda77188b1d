/*
 * Admin buttons for switching the background scene, jumping to outposts, joining a homebase by
 * numeric id and opening the gallery. Each scene button pops the admin window, sets the background
 * scene through SaveLoadManager, then widens the ground collider with ForceGridScale. The outpost
 * buttons only call ExitToOutpost.
 */
using System;
using TMPro;
using UnityEngine;

sealed class BackgroundSceneChangeAdminTool : SingleMonoBehaviour<BackgroundSceneChangeAdminTool>
{
    [SerializeField] Components _components;

    protected override void Awake()
    {
        base.Awake();

        // Prefills the homebase field with LoginManager.ugid so UE_JoinHomebase works without
        // typing.
        _components.homebaseUGIDInput.text = LoginManager.ugid.ToString();
    }
    
    public void UE_MountainDaySmall()
    {
        SingleWindow<AdminTool>.instance.Pop();
        SaveLoadManager.SetBackgroundScene(BellaRenGlobalConsts.SceneType.Background);
        ForceGridScale();
    }
    
    public void UE_MountainDayMedium()
    {
        SingleWindow<AdminTool>.instance.Pop();
        SaveLoadManager.SetBackgroundScene(BellaRenGlobalConsts.SceneType.MountainDay);
        ForceGridScale();
    }
    
    public void UE_MountainDayLarge()
    {
        SingleWindow<AdminTool>.instance.Pop();
        SaveLoadManager.SetBackgroundScene(BellaRenGlobalConsts.SceneType.MountainDayQ4);
        ForceGridScale();
    }
    
    public void UE_MesaRace()
    {
        SingleWindow<AdminTool>.instance.Pop();
        SaveLoadManager.SetBackgroundScene(BellaRenGlobalConsts.SceneType.MesaRace);
        ForceGridScale();
    }
    
    public void UE_HomeBase()
    {
        SingleWindow<AdminTool>.instance.Pop();
        SaveLoadManager.SetBackgroundScene(BellaRenGlobalConsts.SceneType.HomeBase);
        ForceGridScale();
    }
    
    public void UE_Dev()
    {
        SingleWindow<AdminTool>.instance.Pop();
        SaveLoadManager.SetBackgroundScene(BellaRenGlobalConsts.SceneType.HouseInterior_Page);
        ForceGridScale();
    }

    void ForceGridScale()
    {
        // Widens the ground collider's x and z to 1000 and keeps y, e.g. size (40, 2, 40) becomes
        // (1000, 2, 1000); size is a Vector3 struct, so the edited copy must be written back to
        // take effect.
        var boc2Box = GameStateManager.instance.groundPlaneConstruction.GetComponent<BoxCollider>();
        var boxBounds = boc2Box.size;
        boxBounds.x = 1000;
        boxBounds.z = 1000;
        boc2Box.size = boxBounds;
    }

    public void UE_LoadBackyardBrawl()
    {
        GameStateManager.instance.ExitToOutpost(OvermapOutpostType.PVP_1);
    }
    
    public void UE_LoadVanitySquare()
    {
        GameStateManager.instance.ExitToOutpost(OvermapOutpostType.Selfie);
    }
    
    
    public void UE_LoadGizmoSpeedway()
    {
        GameStateManager.instance.ExitToOutpost(OvermapOutpostType.Movement);
    }
    
    public void UE_LoadGizmoToybox()
    {
        GameStateManager.instance.ExitToOutpost(OvermapOutpostType.Toybox);
    }
    
    public void UE_LoadFindersFalls()
    {
        GameStateManager.instance.ExitToOutpost(OvermapOutpostType.Discovery);
    }
    
    public void UE_LoadCommons()
    {
        GameStateManager.instance.ExitToOutpost(OvermapOutpostType.Commons);
    }
    
    public void UE_LoadBlockParty()
    {
        GameStateManager.instance.ExitToOutpost(OvermapOutpostType.Build);
    }

    public void UE_JoinHomebase()
    {
        // int.Parse throws on empty, non-numeric or out-of-range text, so the field must hold a
        // plain integer.
        SaveLoadManager.JoinPersonalDaldatec(int.Parse(_components.homebaseUGIDInput.text));
    }

    public void UE_OpenGallery()
    {
        SingleWindow<GalleryMenuController>.instance.Push(false);
    }

    [Serializable]
    private class Components
    {
        [SerializeField] internal TMP_InputField homebaseUGIDInput;
    }
}
