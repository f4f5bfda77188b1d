using BreadPlayer;
using DarkTonic.MasterAudio;
using MultiGridPlane;
using static BellaRen;
using UnityEngine;
using Sirenix.OdinInspector;
using EvviNex;
using UnityEngine.Events;

public class FloorVoxel : VoxelData
{
}
