/*
 * Holds the inspector settings for one roleplay set: type, group, label, animation id, ordering,
 * signature-move bool, particle effect and props, plus previewed icon and banner sprites.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;

[Serializable]
public class RoleplaySetData {
    [PropertySpace(16)]
    public RoleplaySetType RoleplaySetType;
    public string GroupId;
    public string Label;
    public int AnimId;
    /// <summary>
    /// New entries start at 1.2 until the inspector sets another value.
    /// </summary>
    public float HammerDuration = 1.2f;
    public int OrderPriority;
    public string sigMoveBool;
    public float SigMoveBoolDuration;
    public EmoteData.ParticleEffectId sigMoveParticleEffectId;
    public bool Hide;
    [PreviewField(Height = 64, Alignment = ObjectFieldAlignment.Right)]
    public Sprite Icon;
    [PreviewField(Height = 64, Alignment = ObjectFieldAlignment.Right)]
    public Sprite Banner;
    public float sigMovePropDuration;
    public string[] sigMovePropList;
}
