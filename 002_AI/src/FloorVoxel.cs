/*
 * A voxel type with no behaviour of its own beyond what VoxelData provides.
 */
using DarkTonic.MasterAudio;
using static UGen;
using UnityEngine;
using Sirenix.OdinInspector;
using EvviNex;
using UnityEngine.Events;

public class FloorVoxel : VoxelData
{
}
