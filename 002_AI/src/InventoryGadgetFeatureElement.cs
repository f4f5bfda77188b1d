
/*
 * Shows one gadget feature as an icon and text, and hides itself when the icon sprite is null.
 * Tapping the element's button, or a copy of the icon made for the stats panel, calls
 * UE_FlipGadgetFeaturesAndStatsPanel on the gadget info menu. CreateGadgetFeatureIconForStatsPanel
 * makes that copy and DestroyGadgetFeatureIcon removes it.
 */
using EvviNex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using TMPro;

public class InventoryGadgetFeatureElement : UIBehaviour 
{
  [SerializeField, AssetsOnly] private Image gadgetFeatureIconPrefab;
  private Image instantiatedGadgetFeatureIcon;
  private bool buttonListenerAdded;
  [SerializeField] private Image          gadgetFeatureIcon;
  [SerializeField] private TextMeshProUGUI gadgetFeatureText;
  [SerializeField] private Sprite         defaultSprite;
  [SerializeField] private Color          defaultColor = ColorEx.orange;  
  [SerializeField] private ButtonEvent    buttonEvent;  

  public void UpdateGadgetFeatures(GadgetFeatureData gadgetFeatureData)
  {
    UpdateGadgetFeatures(gadgetFeatureData.FeatureIcon, gadgetFeatureData.FeatureText);
  }

  public void UpdateGadgetFeatures(Sprite sprite, string text)
  {
    gadgetFeatureIcon.sprite = sprite;
    gadgetFeatureText.SetText(text);
    gadgetFeatureIcon.color = Color.white;
    // A null sprite deactivates the whole GameObject, and this method never activates it again.
    if (gadgetFeatureIcon.sprite == null) gameObject.SetActive(false);
    
    // The listener is added only once, so repeated updates keep one tap flipping the panel once.
    if (buttonEvent != null && !buttonListenerAdded)
    {
      buttonListenerAdded = true;
      buttonEvent.AddListener(() =>
      {
        SingleWindow<InventoryGadgetInfoMenuController>.instance?.UE_FlipGadgetFeaturesAndStatsPanel();
      });
    }
  }

  public void CreateGadgetFeatureIconForStatsPanel(Transform newParent)
  {
    // The copy takes the icon's current sprite and color, and is hidden when there is no sprite.
    instantiatedGadgetFeatureIcon = Instantiate(gadgetFeatureIconPrefab, newParent);
    instantiatedGadgetFeatureIcon.sprite = gadgetFeatureIcon.sprite;
    instantiatedGadgetFeatureIcon.color  = gadgetFeatureIcon.color;
    if (instantiatedGadgetFeatureIcon.sprite == null) instantiatedGadgetFeatureIcon.gameObject.SetActive(false);

    // This local is the copy's own ButtonEvent, not the serialized field. It gets a listener only
    // if the prefab carries one.
    var buttonEvent = instantiatedGadgetFeatureIcon.GetComponent<ButtonEvent>();
    
    if (buttonEvent != null)
    {
      buttonEvent.AddListener(() =>
      {
        SingleWindow<InventoryGadgetInfoMenuController>.instance?.UE_FlipGadgetFeaturesAndStatsPanel();
      });
    }
  }
  
  public void DestroyGadgetFeatureIcon()
  {
    // The copy is destroyed at once, not at the end of the frame.
    if (instantiatedGadgetFeatureIcon != null && instantiatedGadgetFeatureIcon.gameObject != null)
    {
      DestroyImmediate(instantiatedGadgetFeatureIcon.gameObject);
    }
  }
}
