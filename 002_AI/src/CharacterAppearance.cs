/*
 * Serializable record of body type, per-part item, alt mesh and dye ids, and skin and hair dyes.
 */
using System;
using UnityEngine;

[Serializable]
public class CharacterAppearance
{
    public int bodyTypeId;
    public int[] itemIds;
    public int[] altMeshIds;
    public int[] primaryDyeIds;
    public int[] teamDyeIds;
    public int skinColorId;
    public int hairDyeId;
}
