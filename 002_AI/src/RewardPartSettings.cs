/*
 * An asset describing one reward part: its gadget type, slot id and name, part name and rarity id.
 */
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

[CreateAssetMenu]
public class RewardPartSettings : SerializedScriptableObject
{
    public GadgetType GadgetType;
    public int SlotID;
    public string SlotName;

    public string PartName;

    public int PartRarityID;
}
