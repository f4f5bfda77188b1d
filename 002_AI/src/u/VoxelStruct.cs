namespace u {

using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// One level block as plain data: rounded position c, packed cardinal rotation q and type. Index 0
/// is unused. parent (1-based moving platform) and next (intrusive list) are used by LodManager.
/// </summary>
public struct VoxelStruct {
	public static VoxelStruct[] level = new VoxelStruct[1];

	public int3s c;
	public byte q;
	public ushort voxelType;
	public byte parent;
	public ushort next;
	public bool isValid;

	public Vector3 position => new Vector3(c.x, c.y, c.z);
	public Quaternion rotation => Quat.UnpackRotation(q);
	public quaternion _rotation => rotation;
	public Basis basis => new Basis(position, rotation);
	public int3s voxelC => global::Grid.ToVoxelC(c);
	public VoxelMetadata meta => VoxelMetadata.all[voxelType];

	/// <summary>True when the list starting at id holds at least 2 blocks.</summary>
	public static bool LlIstHas2OrMore (ushort id) => level[id].next != 0;

	/// <summary>True when the list starting at id holds at least 4 blocks.</summary>
	public static bool LlIstHas4OrMore (ushort id) {
		for (int n = 1; n < 4; n++) {
			id = level[id].next;
			if (id == 0) return false;
		}
		return true;
	}
}

/// <summary>The live VoxelData objects of the destruction level, indexed by level voxel id.</summary>
public static class VoxelLevel {
	public static VoxelData[] voxels = new VoxelData[0];

	public static void Clear () => voxels = new VoxelData[0];

	/// <summary>Tags a freshly instantiated level block with its id and stores it at that index.</summary>
	public static VoxelData RegisterVoxel (GameObject go, int id) {
		var data = go.GetComponent<VoxelData>();
		if (data == null) return null;
		data.SetId(VoxelId.SetHeaderAndId(VoxelId.levelIdHeader, (uint)id));
		if (id >= voxels.Length) System.Array.Resize(ref voxels, id + 1);
		voxels[id] = data;
		return data;
	}
}

}
