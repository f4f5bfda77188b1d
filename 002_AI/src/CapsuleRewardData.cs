/*
 * Holds a single CapsuleRewardRaritySettings reference in an asset made from the editor's create
 * menu.
 */
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using EvviNex;
using UnityEngine;

[CreateAssetMenu(fileName = "CapsuleRewardData", menuName = "UGenData/Other/CapsuleRewardData", order = 100)]
public class CapsuleRewardData : SerializedScriptableObject
{
    public CapsuleRewardRaritySettings capsuleRewardRaritySettings;
}
