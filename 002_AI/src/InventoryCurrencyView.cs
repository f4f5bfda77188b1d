/*
 * Shows the player's currencies and tokens as inventory slots, one per CurrencyRecord, and keeps
 * their quantities and new-item alerts current. UpdateViewRoutine waits for game state and the
 * token cache, then builds or rebuilds the slots through CreateAllSlotElements. That method lays
 * out each slot and passes quantity work to UpdateAllSlotElementsQuantities and
 * SetCurrencyElementQuantity. Alerts are stored on each slot under a per-type key; Show restores
 * them, and Hide marks every record visited and saves token prefs. Token slots open an info panel,
 * and UE_GoToVendingMachine routes the player to the vending machine menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvviNex.TRoutines;
using EvviNex;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using TMPro;
using MiniGame;

public class InventoryCurrencyView : InventoryBaseView<CurrencyRecord>
{
  [SerializeField] protected ButtonEvent  vendingMachineButton;
  [SerializeField] protected InventoryInfoElement  infoElement;
  [SerializeField] private   Transform             currencySlotElementParentTransform;

  /// <summary>
  /// CreateAllSlotElements applies these offsets to each slot's quantity text. Of the size and
  /// position vectors, only the y value is read.
  /// </summary>
  [SerializeField, PropertyOrder(100)]
  private Vector2 quantityTextLeftRightOffsets = new Vector2(15, -15);
  [SerializeField, PropertyOrder(100)]
  private Vector2 quantityTextPositionOffsets  = new Vector2(0,  52);
  [SerializeField, PropertyOrder(100)]
  private Vector2 quantityTextSizeOffsets      = new Vector2(0,  80);
  /// <summary>
  /// With min anchors (0,0) and max anchors (1,0), the text is pinned to the slot's bottom edge and
  /// stretched across its width.
  /// </summary>
  [SerializeField, PropertyOrder(100)]
  private Vector2 quantityTextMinAnchors      = new Vector2(0,  0);
  [SerializeField, PropertyOrder(100)]
  private Vector2 quantityTextMaxAnchors       = new Vector2(1,  0);

  /// <summary>
  /// Read-only property over the static CurrencyRecord.CurrencyRecordCache, serialized so the
  /// inspector can list it. Every use reads the static array again, so slot i matches record i only
  /// while that array is unchanged.
  /// </summary>
  [SerializeField, PropertyOrder(105), ListDrawerSettings(Expanded = true, NumberOfItemsPerPage = 3)]
  private CurrencyRecord[] currencyRecordCache => CurrencyRecord.CurrencyRecordCache;

  /// <summary>
  /// Returns the first slot whose CurrencyType matches, or null when the slot list has not been
  /// created.
  /// </summary>
  private InventorySlotElement GetElementByCurrencyType(InventoryCurrencyType type)
  {
    var thisSlotElements = slotElements;
    if (thisSlotElements == null) return default(InventorySlotElement);
    return thisSlotElements.Where(item => item.CurrencyType == type).FirstElement();
  }

  /// <summary>
  /// Keys are unique per currency type: Credits gives the prefix followed by "Currency_Credits".
  /// CreateAllSlotElements also uses this key as the slot's GameObject name.
  /// </summary>
  protected override string GetNewAlertLookupKey(CurrencyRecord item)
  {
    return newAlertLookupKeyPrefix + "Currency_" + item.CurrencyType.ToString();
  }

  /// <summary>
  /// Pairs slot i with record i of InventoryManager.CurrencyRecordCache. If either list is empty or
  /// their lengths differ, it returns false without pairing anything.
  /// </summary>
  protected override bool HasChildrenNewAlertsOn()
  {
    var currencyCache = InventoryManager.CurrencyRecordCache;
    if (currencyCache.IsGreaterThanZero() && slotElements.IsGreaterThanZero() && currencyCache.Length == slotElements.Count)
    {
      var isOn = false;
      // The loop never stops early; once any slot reads New, isOn stays true.
      slotElements.For((i, element) =>
      {
        var itemKey = GetNewAlertLookupKey(currencyCache[i]);
        if (element.GetNewAlertIsOn(itemKey) == NewAlertState.New) isOn = true;
      });

      return isOn;
    }

    return false;
  }

  /// <summary>
  /// Finds the record again in the cache by CurrencyTypeIndex to build the key, then stores New or
  /// Visited according to the passed record's IsNewAlert.
  /// </summary>
  private void SetNewAlert(CurrencyRecord currencyRecord, InventorySlotElement element)
  {
    var item = currencyRecordCache.Where(i => i.CurrencyTypeIndex == currencyRecord.CurrencyTypeIndex).FirstElement();
    var key = GetNewAlertLookupKey(item);
    var state = element.GetNewAlertIsOn(key);
    state = currencyRecord.IsNewAlert ? NewAlertState.New : NewAlertState.Visited;

    element.SetNewAlertIsOn(key, state);
  }

  /// <summary>
  /// Writes an explicit state under the record's own key; the info button uses it to mark a slot
  /// Visited.
  /// </summary>
  private void SetNewAlert(CurrencyRecord currencyRecord, InventorySlotElement element, NewAlertState state)
  {
    var key = GetNewAlertLookupKey(currencyRecord);
    element.SetNewAlertIsOn(key, state);
  }

  /// <summary>
  /// Only a hidden view is marked shown and has its alerts restored. Any drag in progress is
  /// cleaned up on every call, even when the view was already visible.
  /// </summary>
  public override void Show(Action onShow = null)
  {
    if (!CanvasHider.IsActiveSelf(CanvasGroup))
    {
      isShown = true;
      SetAllAlerts();

      base.Show(onShow);
    }

    DragAndDropItem.ForceCleanup();
  }

  public override void Hide(Action onHide = null)
  {
    // Order matters here. Stored alerts are reset, every record is marked not new, and the alerts
    // are rebuilt from that. All slots therefore read Visited before the parent alert and the
    // saved token prefs are updated.
    if (CanvasHider.IsActiveSelf(CanvasGroup))
    {
      isShown = false;
      StopUpdateView();
      ResetAllAlerts(currencyRecordCache);
      currencyRecordCache.ForEach(element => element.IsNewAlert = false);
      SetAllAlerts();
      UpdateParentNewAlertElement();
      TokenRecord.SavePrefs();
      base.Hide(onHide);
    }

    // Runs on every Hide call, whether or not the view was shown.
    SingleWindow<InventoryMenuController>.instance?.CleanupAllViews();
  }

  /// <summary>
  /// Installs the startup token cache once. Nothing happens if TokenRecord.all is already set.
  /// During startup it waits frame by frame for the cache, installs it, then clears it so it is not
  /// applied again. Outside startup the loop ends at once and nothing is installed.
  /// </summary>
  private IEnumerator InitializeTokenRecordCache()
  {
    if (TokenRecord.all != null)
    {
      yield break;
    }

    while (isStartup && TokenRecord.startupCache == null)
    {
      yield return null;
    }

    if (isStartup && TokenRecord.startupCache != null)
    {
      TokenRecord.Set(TokenRecord.startupCache);
      TokenRecord.startupCache = null;
    }
  }

  /// <summary>
  /// Quantities are read only after game state and token records have loaded.
  /// </summary>
  protected override IEnumerator UpdateViewRoutine(bool forceUpdate, Action onComplete = null)
  {
    while (!isUpdateGameState)
      yield return null;

    yield return InitializeTokenRecordCache();

    var records = currencyRecordCache;
    if (records.IsGreaterThanZero())
    {
      // onComplete fires before the slots are built, and never fires when there are no records.
      onComplete?.Invoke();

      // Slots are rebuilt only when none exist, when their count differs from the record count, or
      // when forceUpdate is set. Otherwise the existing slots are kept.
      if (!slotElements.IsGreaterThanZero())
      {
        CreateAllSlotElements(records);
      }
      else if (slotElements.Count != records.Length || forceUpdate)
      {
        CleanupSlotElements();
        CreateAllSlotElements(records);
      }


      SetupAllAlertsOnStartup(records);
    }

    // The canvas is enabled one frame after alert setup, and only if Show has run since the last
    // Hide.
    yield return TRoutine.WaitFrames(1);
    if (isShown)
    {
      CanvasHider.Enable(CanvasGroup, true);
    }
    yield return TRoutine.WaitFrames(1);
  }

  /// <summary>
  /// Creates one slot per record, in array order, under currencySlotElementParentTransform. Each
  /// slot has its drag-and-drop parts removed and is registered with AddNewSlotElement.
  /// </summary>
  protected override void CreateAllSlotElements(CurrencyRecord[] currencySlots)
  {
    for (int i = 0, length = currencySlots.Length; i < length; i++)
    {
      var element = SingleWindow<InventoryMenuController>.instance.CreateNewInventorySlotElement(currencySlotElementParentTransform);
      element.RemovedDragAndDropElements();
      element.UpdateAllSlotData(currencySlots[i].SlotData, currencySlots[i].SlotColorData);
      element.EnableQuantityText(true, currencySlots[i].FragmentMax);
      element.UpdatePrimaryImage(currencySlots[i].PrimarySprite, currencySlots[i].PrimaryColor);
      element.UpdateSecondaryImage(currencySlots[i].SecondarySprite, currencySlots[i].SecondaryColor);
      // The secondary card image shows only when the record has a secondary sprite.
      element.SecondaryCardImage?.SetActive(currencySlots[i].SecondarySprite != null);
      element.UpdateInventoryType(InventoryType.Currency, currencySlots[i].CurrencyType);
      element.ResizePrimaryImage(currencySlots[i].PrimaryImageSize);
      element.ResizeSecondaryImage(currencySlots[i].PrimaryImageSize);

      // Quantity text layout comes from the serialized offsets, not from the slot prefab.
      if (element.QuantityText != null)
      {
        element.QuantityText.fontSizeMin = currencySlots[i].QuantityTextMinSize;
        element.QuantityText.rectTransform.SetAnchorsXAndY(quantityTextMinAnchors, quantityTextMaxAnchors);
        element.QuantityText.rectTransform.SetLeftRight(quantityTextLeftRightOffsets);
        element.QuantityText.rectTransform.SetHeight(quantityTextSizeOffsets.y);
        element.QuantityText.rectTransform.SetPosY(quantityTextPositionOffsets.y);
      }

      // This first count is replaced by UpdateAllSlotElementsQuantities once every slot exists.
      element.Quantity = TokenRecord.CountFromType((int)currencySlots[i].CurrencyType);

      var key = GetNewAlertLookupKey(currencySlots[i]);
      element.gameObject.name = key;

      SetNewAlert(currencyRecordCache[i], element);

      AddNewSlotElement(element);
    }

    UpdateAllSlotElementsQuantities();
  }

  /// <summary>
  /// Crystals and Credits are player currencies read from LoginManager.player. GoldenShards and
  /// None are neither, and show the treasure token fragment count. Every other type is a token
  /// counted by TokenRecord.CountFromType. For example, GoldenShards gives isToken false and
  /// isCurrency false, so it shows GetTreasureTokenFragmentsCount().
  /// </summary>
  private void UpdateAllSlotElementsQuantities()
  {
    var thisSlotElements = slotElements;
    if (thisSlotElements == null) return;

    thisSlotElements.For((i, element) =>
    {
      var isCurrency = (element.CurrencyType == InventoryCurrencyType.Crystals || element.CurrencyType == InventoryCurrencyType.Credits);
      var playerCurrency = isCurrency ? (element.CurrencyType == InventoryCurrencyType.Credits ? LoginManager.player.credits : LoginManager.player.crystals) : 0;
      var isToken = element.CurrencyType != InventoryCurrencyType.Crystals && element.CurrencyType != InventoryCurrencyType.Credits && element.CurrencyType != InventoryCurrencyType.GoldenShards && element.CurrencyType != InventoryCurrencyType.None;
      var tokenQuantity = TokenRecord.CountFromType((int)element.CurrencyType);
      if (!isToken && !isCurrency)
      {
        tokenQuantity = TokenRecord.GetTreasureTokenFragmentsCount();
      }

      SetCurrencyElementQuantity(i, element, isCurrency ? playerCurrency : tokenQuantity, isToken, isCurrency);
    });
  }

  /// <summary>
  /// Where a secondary card image exists, it becomes a radial fill of one sixth of a circle per
  /// unit. Quantity 3 gives 3 * 60 / 360 = 0.5, half filled, and Unity clamps 6 or more to a full
  /// circle.
  /// </summary>
  private void SetCurrencyElementQuantity(int index, InventorySlotElement element, int quantity, bool isToken = true, bool isCurrency = false)
  {
    element.Quantity = quantity;

    if (element.SecondaryCardImage != null)
    {
      element.SecondaryCardImage.type            = Image.Type.Filled;
      element.SecondaryCardImage.fillMethod      = Image.FillMethod.Radial360;
      element.SecondaryCardImage.fillOrigin      = (int)Image.Origin360.Right;
      element.SecondaryCardImage.fillClockwise   = false;
      element.SecondaryCardImage.fillAmount      = element.Quantity * 60f / 360f;
    }

    // Non-currency slots are hidden at zero or below; Crystals and Credits stay visible at zero.
    if (!isCurrency)
    {
      element.SetActive(quantity > 0);
    }

    // Every slot except Crystals and Credits gets an info button action. The captured index reads
    // InventoryManager.CurrencyRecordCache, so it relies on slot order matching record order.
    if (isToken || (!isToken && !isCurrency))
    {
      element.AddInfoButtonEvent(() =>
      {
        // A tap clears the record's new flag and marks the slot Visited. Only tokens then fill and
        // open the info panel with the vending machine button shown.
        var record = InventoryManager.CurrencyRecordCache[index];
        record.IsNewAlert = false;
        SetNewAlert(record, element, NewAlertState.Visited);

        //Show info panel
        if (isToken)
        {
          vendingMachineButton?.SetActive(isToken);
          infoElement?.UpdatePrimaryImage(element.PrimaryCardSprite, element.PrimaryCardImage.color);
          var color = SingleMonoBehaviour<DataCollectionManager>.instance.TokenData.GetPrimaryColor((int)element.CurrencyType);
          infoElement?.UpdateAllSlotData(element);
          // The title is the type name split from camel case; the second text is the current
          // quantity.
          infoElement?.UpdateText(UGen.FromCamelCase(element.CurrencyType.ToString()), element.Quantity.ToString());
          infoElement?.UpdateTextColor(color, Color.white);
          EnableInfoPanel(true);
        }
      });
    }
  }

  /// <summary>
  /// The menu's alerts are refreshed before the panel closes, so a slot just marked Visited is
  /// shown as such.
  /// </summary>
  public void UE_CloseCurrencyInfoPanel()
  {
    SingleWindow<InventoryMenuController>.instance?.UpdateNewAlerts();
    EnableInfoPanel(false);
  }

  public void UE_GoToVendingMachine()
  {
    EnableInfoPanel(false);

    // Until NUXManager reports finished, the vending machine stays locked. A notice is placed
    // under the inventory menu's parent at the next sibling index, which draws it just above the
    // menu in UGUI, and the method returns.
    if (! NUXManager.instance.isFinished)
    {
      var tier2Transform     = SingleWindow<InventoryMenuController>.instance.transform.parent;
      var tier2TransformSibIndex = tier2Transform.GetSiblingIndex() + 1;
      SingleWindow<GenericNotificationManager>.instance.ShowAndSetParent("Keep playing to unlock\nthe Vending Machine", "", tier2Transform, tier2TransformSibIndex);
      return;
    }

    SingleWindow<InventoryMenuController>.instance?.CleanupAllViews();
    UGen.GALogEvent("InvToken2VM", AnalyticsEventFlags.None);
    // Inside the Commons or Discovery outpost, the player walks to the machine and the menu is
    // pushed on arrival. Elsewhere, the move is registered for the next Commons entry before
    // ExitToOutpost is called, so the callback is in place when the player arrives.
    if (GameStateManager.IsCommonsOutpost || GameStateManager.IsDiscoveryOutpost)
    {
      SingleWindow<InventoryMenuController>.instance.Pop();
      PlayerCharacter.localInstance.MovePlayerInFrontOfVendingMachine(()=>
      {
        SingleWindow<VendingMachineMenu>.instance?.Push(false);
      });
    }
    else
    {
      SingleMonoBehaviour<GameStateManager>.instance.UpdateOnEnterCommonsEvent(() => SingleWindow<VendingMachineMenu>.instance.MovePlayerToVendingMachine());
      InventoryManager.IsGoingToVendingMachine = true;
      SingleMonoBehaviour<GameStateManager>.instance.ExitToOutpost(OvermapOutpostType.Commons);
    }
  }
}
