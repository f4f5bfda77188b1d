/*
 * Acts as one tab toggle in the avatar salon nav bar, tied to a catalog page and a body-part
 * category. When turned on, it clears the other toggles through the salon's nav bar without firing
 * their events and marks itself on. It then starts a routine that waits for the catalog to
 * initialize before the SalonController records the tab, opens the page and refreshes tabs and
 * bang markers. A "new" alert is shown only to activated users, only when the unpurchased bang is
 * hidden and the page has new children.
 */
using System.Collections;
using Daldatec;
using Daldatec.Catalog;
using EvviNex.TRoutines;
using UnityEngine;
using UnityEngine.UI;
using EvviNex;

public class SalonNavToggle : MonoBehaviour {
    [SerializeField] Toggle toggle;
    [SerializeField] CatalogPageData pageData;
    [SerializeField] GameObject unpurchasedBang;
    [SerializeField] GameObject newAlert;
    [SerializeField] DollParts partCategory;
    [SerializeField] bool allowStolenItems = false;

    public CatalogPageData PageData {
        get { return pageData; }
    }

    public Toggle Toggle => toggle;
    public DollParts PartCategory => partCategory;
    
    public bool AllowStolenItems {
        get { return allowStolenItems; }
    }

    public AvatarItemData CurrentItem {
        get {
            // DollParts.count marks a toggle with no part category, which yields no current item.
            if (partCategory != DollParts.count)
                return SingleMonoBehaviourAuto<SalonController>.instance.GetItemWithMeshData(partCategory);
            return null;
        }
    }
    
    public BodyTypeData CurrentBody {
        get {
            return SingleMonoBehaviourAuto<SalonController>.instance.BodyTypeData;
        }
    }

    public void SetupToggleIsOnState()
    {
        if (toggle.isOn) {
            // The second argument is the flag SalonNavbar passes as triggerEvent, here false so
            // the re-check raises no event.
            toggle.SetIsOn(true, false);
        }
        RefreshNewAlert();
    }

    public void ToggleNavbarBang(bool isOn) {
        // Users who are not activated get no bang or alert changes here.
        if (!LoginManager.user.isActivated)
        {
            return;
        }
        if(unpurchasedBang!=null)
        {
            unpurchasedBang.SetActive(isOn);
        }
        RefreshNewAlert();
    }

    public void OpenCatalogPage(bool isOn) {
        if (isOn)
        {
            SingleMonoBehaviourAuto<SalonController>.instance.SalonNavbar.SelectNavToggleToggles(false,false);
            toggle.SetIsOn(true, false);
            UpdateCatalogAndBangs();
        } else {
            // Switching off turns the toggle back on, so clicking the active tab leaves it
            // selected.
            toggle.SetIsOn(true, false);
        }
    }
    
    public void OpenDyeSubPage(bool isOn)
    {
        if (isOn)
        {
            SingleMonoBehaviourAuto<SalonController>.instance.SelectDyeToggles(false, false);
            toggle.SetIsOn(true, false);
            UpdateCatalogAndBangs();
        } else {
            toggle.SetIsOn(true, false);
        }
    }

    public void UpdateCatalogAndBangs() {
        TRoutine.Start(UpdateCatalogRoutine());
    }

    IEnumerator UpdateCatalogRoutine() {
        // Yields one frame per loop until the catalog is ready, so the controller calls below
        // never see an uninitialized catalog.
        while (!CatalogManager.IsInitialized) {
            yield return null;
        }
        // Read before OpenCatalogDisplay changes the current page. sameTab is true when the page
        // shown differs from this toggle's page, and only then is the scroll position reset.
        bool sameTab = SingleMonoBehaviourAuto<SalonController>.instance.currentCatalogData != pageData;
        SingleMonoBehaviourAuto<SalonController>.instance.SetCurrentTabAsVisited();
        SingleMonoBehaviourAuto<SalonController>.instance.SetCurrentNavToggle(this);
        SingleMonoBehaviourAuto<SalonController>.instance.OpenCatalogDisplay(pageData);
        SingleMonoBehaviourAuto<SalonController>.instance.RefreshAvailableTabs();
        SingleMonoBehaviourAuto<SalonController>.instance.RefreshUnpurchasedBangs();
        if (sameTab) {
            SingleMonoBehaviourAuto<SalonController>.instance.ResetScrollPosition();
        }
    }

    /// <summary>
    /// Particularley for Dye toggle
    /// </summary>
    /// <param name="_pageData"></param>
    public void SetPageData(CatalogPageData _pageData)
    {
        pageData = _pageData;
    }

    public void OpenPageData()
    {
        SingleMonoBehaviourAuto<SalonController>.instance.OpenCatalogDisplay(pageData);
        SingleMonoBehaviourAuto<SalonController>.instance.RefreshAvailableTabs();
    }
    
    public void RefreshNewAlert()
    {
        //sometimes this is null for some reason
        if (newAlert == null)
        {
            return;
        }
        if (!LoginManager.user.isActivated) {
            newAlert.SetActive(false);
            return;
        }
        // The alert and the unpurchased bang are never both shown; unpurchasedBang is read here
        // without a null check.
        newAlert.SetActive(!unpurchasedBang.activeSelf && pageData.HasNewChildren());
    }
}
