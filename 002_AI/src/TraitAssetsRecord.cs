/*
 * Serialized, Inspector read-only assets for a trait: an affect flag, mesh and alternate mesh
 * arrays, and one material.
 */
using System;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

[Serializable]
public class TraitAssetsRecord
{
    [OdinSerialize]
    [ReadOnly]
    public bool affect;

    [OdinSerialize]
    [ReadOnly]
    public MeshAssetRecord[] alternate_mesh;

    [OdinSerialize]
    [ReadOnly]
    public MaterialAssetRecord material;

    [OdinSerialize]
    [ReadOnly]
    public MeshAssetRecord[] mesh;
}
