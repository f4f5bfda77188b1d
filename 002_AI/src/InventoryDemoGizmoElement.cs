
/*
 * Inventory entry for one demo gizmo. SetDemoGizmoRecord stores the record, sets the label and
 * loads the thumbnail. UE_OpenDemoMenu opens the inspector demo for that id, passes every demo
 * record's id as slides, and shows the loadout tray.
 */
using System;
using System.Collections.Generic;
using EvviNex;
using UnityEngine;

using UnityEngine.UI;
using Sirenix.OdinInspector;
using TMPro;

public class InventoryDemoGizmoElement : InventoryBaseElement
{
  [SerializeField] private TextMeshProUGUI gizmoLabel;
  [SerializeField] private Image thumbnail;

  private int         demoGizmoIndex = -1;
  private GizmoRecord gizmoRecord;

  public void UE_OpenDemoMenu()
  {
    var thisGizmoRecord = InventoryManager.GetDemoGizmoRecordById(demoGizmoIndex);
    SingleWindow<GizmoInspector>.instance.OpenDemo(demoGizmoIndex);
    SingleWindow<GizmoInspector>.instance.slideIndices = new List<int>();
    for (var i = 0; i < InventoryManager.DemoGizmoRecordCache.Length; i++)
    {
      SingleWindow<GizmoInspector>.instance.slideIndices.Add(InventoryManager.DemoGizmoRecordCache[i].id);
    }
    SingleMonoBehaviourAuto<GizmoLoadoutTray>.instance.Show(thisGizmoRecord);
  }

  public void SetDemoGizmoRecord(GizmoRecord record)
  {
    gizmoRecord   = record;
    demoGizmoIndex = record.id;

    // Any name containing "semi", in any case, is shown as "semi-truck". The record must not be
    // null, since its id is read first.
    gizmoLabel.SetText(gizmoRecord.GizmoName.ToLower().Contains("semi") ? "semi-truck" : gizmoRecord.GizmoName);
    SetupThumbnail();
  }

  private void SetupThumbnail()
  {
    // The thumbnail stays transparent until the sprite callback arrives, and stays transparent
    // when no record is set.
    thumbnail.color = Color.clear;

    if (gizmoRecord == null) return;

    gizmoRecord.SetThumbnail(sprite =>
    {
      thumbnail.color = Color.white;
      thumbnail.sprite = sprite;
    });
  }
}
