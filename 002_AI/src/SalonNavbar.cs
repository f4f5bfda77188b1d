/*
 * Runs the salon nav bar, which holds the catalog tab toggles plus named special tabs. It shows
 * the special tabs based on account activation and catalog ownership or newness, and can select
 * the first available tab. Its exit flow skips dialogs for users who are not activated or have
 * made no changes. Otherwise it warns about unpurchased items or asks whether to save. Accept
 * saves locally and then runs FadeToExit with a server save; reject runs it without one.
 * FadeToExit then pops the customization window.
 */
using System.Collections;
using System.Collections.Generic;
using Daldatec;
using Daldatec.Catalog;
using EvviNex;
using UnityEngine;
using UnityEngine.UI;

public class SalonNavbar : MonoBehaviour {
    [SerializeField] private SalonNavToggle[] navToggles;
    [SerializeField] private GameObject saveButton;
    [SerializeField] private LayoutGroup toggleLayoutGroup;

    [SerializeField] SalonNavToggle dyeToggle;
    [SerializeField] SalonNavToggle newToggle;
    [SerializeField] SalonNavToggle dressToggle;
    [SerializeField] SalonNavToggle ffHatToggle;
    [SerializeField] SalonNavToggle ffTopToggle;
    [SerializeField] SalonNavToggle roleplaySetToggle;
    [SerializeField] SalonNavToggle bodyToggle;

    public SalonNavToggle[] NavToggles {
        get { return navToggles; }
    }

    public void OnExit()
    {
        // Users who are not activated exit without any dialog, going through the accept path that
        // saves.
        if (!LoginManager.user.isActivated)
        {
            OnAccept();
            return;
        }
        UGen.GALogEvent("AvatarExit");        
        // Nothing was changed, so the save prompt is skipped and the normal accept path runs.
        if (!SingleMonoBehaviourAuto<SalonController>.instance.modifiedOrAppliedPreset)
        {
            OnAccept();
            return;
        }
        
        
        if (SingleMonoBehaviourAuto<SalonController>.instance.IsWearingStolenClothing()) {
            string message = "OH NO! You're still wearing items \nthat you haven't purchased yet.";

            // With unpurchased items worn, the dialog offers only Go Back, which reopens the
            // current tab, or Don't Save; there is no save choice.
            SingleModalContent<AvatarDialogBox>.instance.Open(message, SingleMonoBehaviourAuto<SalonController>.instance.CurrentNavToggle.UpdateCatalogAndBangs, "Go Back", OnReject, "Don't Save", false);       
                
        } else {
            // Set before the dialog opens; OnReject sets it back to false.
            SingleWindow<AvatarCustomizationController>.instance.savedChanges = true;
            SingleModalContent<DialogBox>.instance.Open("Save changes to your Avatar before exiting?", OnAccept, "Save", OnReject, "Don't Save", true, OnCloseDialogBox);
            SingleModalContent<DialogBox>.instance.SetMessageTextColor(Color.white);

        }
    }

    public void SetNewToggle(bool isOn)
    {
        newToggle.gameObject.SetActive(isOn);
    }

    public void SetDressToggle(bool isOn)
    {
        dressToggle.gameObject.SetActive(isOn);
    }

    public void SetRoleplaySetToggle(bool _isOn)
    {
        roleplaySetToggle.Toggle.isOn = _isOn;
    }

    public void SetBodyToggle(bool _isOn)
    {
        bodyToggle.Toggle.isOn = _isOn;
    }

    public void SetDyeToggle(bool _isOn)
    {
        dyeToggle.Toggle.isOn = _isOn;
    }

    public void ResetScrollRect()
    {
        ScrollRect scrollRect = GetComponent<ScrollRect>();
        if (scrollRect!=null)
            scrollRect.verticalNormalizedPosition = 1.0f;
    }
    
    void OnCloseDialogBox() {
        // Closes the modal only if it is open.
        if (SingleWindow<ModalWindow>.instance != null && SingleWindow<ModalWindow>.instance.IsOpen) {
        SingleWindow<ModalWindow>.instance?.CloseButtonAction();
    }
    }

    void OnAccept() {
        OnCloseDialogBox();
        if (SingleMonoBehaviourAuto<SalonController>.instance.modifiedOrAppliedPreset) {
            UGen.GALogEvent("AvatarMakeoversDone");
            if (LoginManager.IsD0) {
                UGen.GALogTimedEvent("D0AvatarMakeoversDone", "D0screenAvatarInitial");
            }
        }
        // A positive time means an enter-commons event was recorded, so the matching exit is
        // logged against it.
        if (UGen.GetEventTime("MiscEnterCommons") > 0) {
            UGen.GALogTimedEvent("MiscExitCommons", "MiscEnterCommons");
        }
        // Saves the configuration locally before the fade, which also saves to the server.
        SaveAvatarConfiguration();
        StartCoroutine(FadeToExit());
    }

    void OnReject() {
        OnCloseDialogBox();
        SingleWindow<AvatarCustomizationController>.instance.savedChanges = false;
        // Exits through the same fade but skips the server save.
        StartCoroutine(FadeToExit(false));
    }

    /// <summary>
    /// Save configuration wrapper 
    /// </summary>
    public void SaveAvatarConfiguration()
    {
        SingleMonoBehaviourAuto<SalonController>.instance.SaveConfiguration();
    }

    IEnumerator FadeToExit(bool saveToServer = true) {
        // The order is fade the splash in, zoom the doll out, pose it for the thumbnail, wait
        // briefly, then save, so the saved state reflects the thumbnail pose.
        SingleMonoBehaviour<SplashScreen>.instance.FadeIn();
        SingleMonoBehaviour<PaperdollView>.instance?.SetDizzy(false);
        yield return SingleMonoBehaviour<PaperdollController>.instance.ZoomOutRoutine();
        SingleMonoBehaviour<PaperdollView>.instance.currentPaperdoll.ThumbnailPose();
        // Appends " Outpost" to the status text unless the player is in the commons outpost.
        SingleMonoBehaviour<SplashScreen>.instance.SetStatus(LoadingScreenArtType.Outpost, "Launching to " + (!GameStateManager.IsCommonsOutpost ? " Outpost" : string.Empty));
        yield return new WaitForSeconds(0.1f);
        if (saveToServer) {
            yield return SingleWindow<AvatarCustomizationController>.instance.SaveToServer();
        }
        SingleMonoBehaviour<UIManager>.instance.UseDefaultDragThreshold();

        // Users who are not activated also get the mobile creation panel after the window pops.
        if (!LoginManager.user.isActivated)
        {
            SingleWindow<AvatarCustomizationController>.instance.Pop();
            SingleMonoBehaviourAuto<LoginManager>.instance.TurnOnMobileCreationPanel();
            yield break;
        }
        SingleWindow<AvatarCustomizationController>.instance.Pop();
    }

    public void RefreshToggles()
    {
        // Each special tab is null-checked and shown only to activated users; the new, hat and top
        // tabs also need matching catalog content.
        if (newToggle != null)
            newToggle.gameObject.SetActive(LoginManager.user.isActivated && HasNewItems());
        if (dressToggle != null)
            dressToggle.gameObject.SetActive(LoginManager.user.isActivated);
        if (ffHatToggle != null)
            ffHatToggle.gameObject.SetActive(LoginManager.user.isActivated && HasFFHatItems());
        if (ffTopToggle != null)
            ffTopToggle.gameObject.SetActive(LoginManager.user.isActivated && HasFFTopItems());
    }

    /// <summary>
    /// An item counts only if the user has one of its roles. Non-admins also skip pack-limited
    /// items they do not own. The first remaining item flagged new returns true.
    /// </summary>
    bool HasNewItems() {
        List<CatalogItemData> allAvatarDataPage = SingleMonoBehaviour<CatalogManager>.instance.AllAvatarData;
		for (int i = 0; i < allAvatarDataPage.Count; i++) {
			// this is very similar to pass rules, should really be able to use similar method
			if (SingleMonoBehaviourAuto<LoginManager>.instance.HasRole(allAvatarDataPage[i].userRoles)) {
                if (!LoginManager.isAdmin) {
					if (SingleMonoBehaviour<CatalogManager>.instance.IsPackLimited(allAvatarDataPage[i].id)) {
						if (!allAvatarDataPage[i].IsOwned)
							continue;
					}
                }
				if (allAvatarDataPage[i].IsNew) {
					return true;
				}
			}
		}
		return false;
	}
    
    bool HasFFHatItems() {
        List<CatalogItemData> hatFFDataPage = SingleMonoBehaviour<CatalogManager>.instance.GetAvatarDataByCategory(AvatarCategory.HatFF);
		// Items with id 900 are excluded before the ownership check.
		hatFFDataPage.RemoveAll(x => x.id == 900);
        for (int i = 0; i < hatFFDataPage.Count; i++) {
			// this is very similar to pass rules, should really be able to use similar method
			if (SingleMonoBehaviourAuto<LoginManager>.instance.HasRole(hatFFDataPage[i].userRoles)) {
                if (!LoginManager.isAdmin) {
					if (SingleMonoBehaviour<CatalogManager>.instance.IsPackLimited(hatFFDataPage[i].id)) {
						if (!hatFFDataPage[i].IsOwned)
							continue;
					}
                }
				// Admins see the tab as soon as any role-matched hat passes, owned or not.
				if (hatFFDataPage[i].IsOwned || LoginManager.isAdmin)
                {
					return true;
				}
			}
		}
		return false;
	}
    
    bool HasFFTopItems() {
        List<CatalogItemData> topFFDataPage = SingleMonoBehaviour<CatalogManager>.instance.GetAvatarDataByCategory(AvatarCategory.TopFF);
        for (int i = 0; i < topFFDataPage.Count; i++) {
			// this is very similar to pass rules, should really be able to use similar method
			if (SingleMonoBehaviourAuto<LoginManager>.instance.HasRole(topFFDataPage[i].userRoles)) {
				// Unlike the hat check, there is no pack-limited filter here.
				if (topFFDataPage[i].IsOwned || LoginManager.isAdmin) {
					return true;
				}
			}
		}
		return false;
	}
    
    /// <summary>
    /// Switches off every listed nav toggle and the dye, dress, new, roleplay and body toggles,
    /// passing triggerEvent through; the two FF toggles are not touched.
    /// </summary>
    public void SelectNavToggleToggles(bool state, bool triggerEvent)
    {
        for (int i = 0; i < navToggles.Length; i++) {
            navToggles[i].Toggle.SetIsOn(false, triggerEvent);
        }
        dyeToggle.Toggle.SetIsOn(false, triggerEvent);
        dressToggle.Toggle.SetIsOn(false, triggerEvent);
        newToggle.Toggle.SetIsOn(false, triggerEvent);
        roleplaySetToggle.Toggle.SetIsOn(false, triggerEvent);
        bodyToggle.Toggle.SetIsOn(false, triggerEvent);
    }

    public void ToggleFirstAvailable()
    {
        // Visibility is refreshed first so the activeSelf checks below reflect the current account
        // and catalog.
        RefreshToggles();
        for (int i = 0; i < navToggles.Length; i++) {
            if (navToggles[i].gameObject.activeSelf) {
                navToggles[i].Toggle.isOn = false;
            }
        }
        // The new tab is preferred when visible; otherwise the dye tab opens.
        if (newToggle.gameObject.activeSelf) {
            newToggle.Toggle.isOn = true;
            newToggle.OpenCatalogPage(true);
            return;
        }
        dyeToggle.Toggle.isOn = true;
        dyeToggle.OpenCatalogPage(true);
    }

    void OnEnable() {
        saveButton.SetActive(!LoginManager.user.isActivated);
        // Users who are not activated see the save button and get 136 of top padding on the toggle
        // layout.
        toggleLayoutGroup.padding.top = LoginManager.user.isActivated ? 0 : 136;
        roleplaySetToggle.gameObject.SetActive(LoginManager.user.isActivated);
    }
}
