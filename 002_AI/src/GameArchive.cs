/*
 * Reads and writes voxel levels in two gzip formats. A full archive holds a four-byte tag, a
 * 4-byte format number, a length-prefixed preview image block and a length-prefixed game data
 * block. The compact voxel form holds only the game data block, and the Convert methods turn the
 * first form into the second. Serialize writes the game data block (version, meta JSON, game-mode
 * byte, voxel records) from a level's VoxelData children. Deserialize and DeserializeVoxels read
 * it back either as instantiated prefabs or as VoxelStruct arrays; level loads also rewrite
 * ScoreManager.gameMode and ConstructionManager.voxelIDCounter. The Enum, Count and Cost helpers
 * walk the same records without instantiating anything.
 */
using UnityEngine;
using System.IO;
using System;
using System.Collections.Generic;
using Unity.IO.Compression;
using System.Text;

public static class GameArchive
{
	/// <summary>
	/// Four-byte tag that WritePrefix writes at the start of every full archive; ReadPrefix skips
	/// the same number of bytes.
	/// </summary>
	private static byte[] FILE_PREFIX = { (byte)'u', (byte)'g', (byte)'a', (byte)'_' };

	/// <summary>
	/// Highest format number the readers here accept. The direct checks reject anything above 7,
	/// while the VersionMajor checks only reject values whose bits 8 and up exceed 0, that is
	/// numbers of 256 and up or negative ones.
	/// </summary>
	public const int archiveCurrentVersion = 7;
	/// <summary>
	/// Serialize writes this as the leading short of each game data block; because it equals
	/// packedQuaternionVersion, saving takes the one-byte packed rotation branch.
	/// </summary>
	public const int archiveSaveVersion = 7;

	// This version is good for passthrough transfer (sending data across multiple clients)
	public const int packedQuaternionVersion = 7;
	
	public const int weaponPickupVersion = 5;
	/// <summary>
	/// Blocks at or below this number have no meta JSON, store the voxel type as one byte and carry
	/// an extra 4-byte int after it, which every reader skips.
	/// </summary>
	public const int preMetaVersion = 4; // Last version before everything was tracked inside the meta data sturct

	/// <summary>
	/// Suffix that IsArchiveFilePath matches.
	/// </summary>
	public const string GAME_ARCHIVE_EXTENSION = ".uga";

	/// <summary>
	/// The meta argument is not consulted; every archive prefix gets archiveCurrentVersion.
	/// </summary>
	public static int GetRequireArchiveVersion(u.UGWMeta meta)
	{
		return archiveCurrentVersion;
	}

	/// <summary>
	/// Uses string.EndsWith(string), which is case-sensitive and culture-sensitive, so "level.UGA"
	/// does not match.
	/// </summary>
	public static bool IsArchiveFilePath(string filePath)
	{
		return filePath.EndsWith(GAME_ARCHIVE_EXTENSION);
	}

	/// <summary>
	/// Opens a full archive file and reads only the prefix, the preview block and the start of the
	/// game data block. gameMode starts at GameMode.count, so a caller can tell that no mode was
	/// read. Any exception is logged, and the method then returns null unless the texture had
	/// already been created.
	/// </summary>
	public static Texture2D LoadPreviewDataFromArchive(string filePath, out GameMode gameMode)
	{
		gameMode = GameMode.count;
		Texture2D result = null;

		try
		{
			byte[] imageData = null;

			using (FileStream sourceStream = File.Open(filePath, FileMode.Open))
			using (GZipStream zipStream = new GZipStream(sourceStream, CompressionMode.Decompress))
			{
				// The returned version is not checked; the prefix only has to be consumed so that
				// the preview block's length comes next.
				ReadPrefix(zipStream);
				imageData = Decompress(zipStream);
				// Must follow the preview read, because GetGameModeCompressed expects the stream
				// to sit at the game data block's length field.
				gameMode = GetGameModeCompressed(zipStream);
			}

			// Size and format are placeholders; Texture2D.LoadImage replaces them with those of
			// the encoded image bytes.
			result = new Texture2D(4, 4, TextureFormat.DXT1, false);
			result.LoadImage(imageData);
		}
		catch (Exception exception)
		{
			Debug.LogError($"LoadPreviewDataFromArchive error loading: {filePath}\n{exception}");
		}

		return result;
	}

	/// <summary>
	/// Loads a full archive held in memory into the scene. The preview block is skipped, and the
	/// game data block goes to Deserialize, which instantiates voxels under target or under the
	/// level.
	/// </summary>
	public static u.UGWMeta LoadGameDataFromArchive(byte[] compressed, u.Gizmo target = null)
	{
		u.ByteStreamReader reader = null;
		int version = 0;
		using (MemoryStream mem = new MemoryStream(compressed))
		using (GZipStream zip = new GZipStream(mem, CompressionMode.Decompress))
		{
			// A prefix version of 1 is only logged; loading continues.
			version = ReadPrefix(zip);
			// ALERT: Should never call LoadGameDataFromArchive when version is BelowVersion
			if (version == 1)
			{
				Debug.LogError("Invalid version");
			}

			// Major-only check: VersionMajor(7) is 0, so a prefix of 8 passes here and is left to
			// Deserialize's exact check on the block's own version.
			if (VersionMajor(version) > VersionMajor(archiveCurrentVersion))
			{
				throw new GameArchiveVersionException(version);
			}

			// Skips the preview image block.
			Decompress(zip);
			reader = new u.ByteStreamReader(Decompress(zip));
		}

		// Runs after the gzip streams are disposed, because the reader holds the already
		// decompressed block.
		u.UGWMeta meta = Deserialize(reader, target);
		return meta;
	}

	/// <summary>
	/// Returns voxel records without instantiating them. With includesHeader, the input is a full
	/// archive whose prefix and preview are consumed first. Without it, the input is the
	/// single-block form produced by SaveArchive(byte[]).
	/// </summary>
	public static (u.VoxelStruct[], u.UGWMeta) LoadVoxelsFromArchive(byte[] compressed, bool includesHeader)
	{
		u.ByteStreamReader reader = null;
		using (MemoryStream mem = new MemoryStream(compressed))
		using (GZipStream zip = new GZipStream(mem, CompressionMode.Decompress))
		{
			if (includesHeader)
			{
				var version = ReadPrefix(zip);
				// ALERT: Should never call LoadGameDataFromArchive when version is BelowVersion
				if (version == 1)
				{
					Debug.LogError("Invalid version");
				}

				if (VersionMajor(version) > VersionMajor(archiveCurrentVersion))
				{
					throw new GameArchiveVersionException(version);
				}

				// Reads and discards the preview image block.
				var meta = Decompress(zip);
			}
			reader = new u.ByteStreamReader(Decompress(zip));
		}
		
		// Besides parsing, DeserializeVoxels updates ScoreManager.gameMode and
		// ConstructionManager.voxelIDCounter.
		return DeserializeVoxels(reader);
	}

	/// <summary>
	/// Splits a full archive held in memory into its preview image and a re-gzipped single-block
	/// copy of its game data, which is the form the Voxels loaders read. Unlike
	/// LoadGameDataFromArchive, any prefix number above 7 throws here.
	/// </summary>
	public static void ConvertFromBytesToVoxelsAndImage(byte[] compresssedData, out byte[] image, out byte[] voxels)
	{
		byte[] data = null;

		// Convert to image and voxel data (can fail to load but we still save successfully)
		int version = 0;
		using (MemoryStream mem = new MemoryStream(compresssedData))
		using (GZipStream zip = new GZipStream(mem, CompressionMode.Decompress))
		{
			version = ReadPrefix(zip);
			if (version > archiveCurrentVersion)
			{
				throw new GameArchiveVersionException(version);
			}

			image = Decompress(zip);
			data = Decompress(zip);
		}

		// If the game data block was absent, Decompress gave null and Compress fails on
		// data.Length.
		voxels = SaveArchive(data);
	}

	/// <summary>
	/// File-based form of ConvertFromBytesToVoxelsAndImage that also reports the block's game mode.
	/// A missing file gives null outputs, death_match and false; read errors are not caught here.
	/// </summary>
	public static bool ConvertFromFileArchiveToVoxelsAndImageAndGameMode(string levelName, out byte[] image, out byte[] voxels, out GameMode gameMode)
	{
		byte[] data = null;
		string filePath = FileLocations.LevelNameToFilePath(levelName);
		// Convert to image and voxel data (can fail to load but we still save successfully)
		if (!File.Exists(filePath)) 
		{
			image = null;
			voxels = null;
			gameMode = GameMode.death_match;
			return false;
		}

		int version = 0;
		using (FileStream sourceStream = new FileStream(filePath, FileMode.Open))
		using (GZipStream zip = new GZipStream(sourceStream, CompressionMode.Decompress))
		{
			version = ReadPrefix(zip);
			if (version == 1)
			{
				Debug.LogError("Invalid version");
			}
			if (version > archiveCurrentVersion)
			{
				throw new GameArchiveVersionException(version);
			}

			image = Decompress(zip);
			data = Decompress(zip);
		}

		// The mode is parsed with ArchiveHeader from the uncompressed block before the block is
		// re-compressed.
		gameMode = GetGameModeFromUncompressed(data);
		voxels = SaveArchive(data);
		return true;
	}

	/// <summary>
	/// Same conversion as the level-name overload, applied to the fixed path
	/// FileLocations.starterGizmoPath.
	/// </summary>
	public static bool ConvertFromFileArchiveToGizmo(out byte[] image, out byte[] voxels, out GameMode gameMode)
	{
		byte[] data = null;
		string filePath = FileLocations.starterGizmoPath;
		// Convert to image and voxel data (can fail to load but we still save successfully)
		if (!File.Exists(filePath)) 
		{
			image = null;
			voxels = null;
			gameMode = GameMode.death_match;
			return false;
		}

		int version = 0;
		using (FileStream sourceStream = new FileStream(filePath, FileMode.Open))
		using (GZipStream zip = new GZipStream(sourceStream, CompressionMode.Decompress))
		{
			version = ReadPrefix(zip);
			if (version == 1)
			{
				Debug.LogError("Invalid version");
			}
			if (version > archiveCurrentVersion)
			{
				throw new GameArchiveVersionException(version);
			}

			image = Decompress(zip);
			data = Decompress(zip);
		}

		gameMode = GetGameModeFromUncompressed(data);
		voxels = SaveArchive(data);
		return true;
	}

	/// <summary>
	/// Loads the single-block form, which has no prefix or preview. With isGizmo set, a null target
	/// is refused with a logged error and a null result. Otherwise a null target loads into the
	/// level and updates the global game mode.
	/// </summary>
	public static u.UGWMeta LoadGameDataFromVoxels(byte[] compressed, u.Gizmo target = null, bool isGizmo = false)
	{
		if (isGizmo && target == null)
		{
			Debug.LogError("Trying to load gizom but gizmo script is null; exiting early.");
			return null;
		}

		u.ByteStreamReader reader = null;
		using (MemoryStream mem = new MemoryStream(compressed))
		using (GZipStream zip = new GZipStream(mem, CompressionMode.Decompress))
		{
			reader = new u.ByteStreamReader(Decompress(zip));
		}
		u.UGWMeta meta = Deserialize(reader, target);
		return meta;
	}
	/// <summary>
	/// Instantiates the voxels under any Transform, with IDs based on headerId. onComplete runs
	/// synchronously after Deserialize and before meta is returned.
	/// </summary>
	public static u.UGWMeta LoadGameDataFromVoxelsOntoTransform(byte[] compressed, Transform target, ulong headerId, System.Action onComplete = null)
	{
		u.ByteStreamReader reader = null;
		using (MemoryStream mem = new MemoryStream(compressed))
		using (GZipStream zip = new GZipStream(mem, CompressionMode.Decompress))
		{
			reader = new u.ByteStreamReader(Decompress(zip));
		}
		u.UGWMeta meta = Deserialize(reader, target, headerId);

		if (onComplete != null) onComplete();

		return meta;
	}

	/// <summary>
	/// Expects an uncompressed game data block; ArchiveHeader parses its start to find the mode.
	/// </summary>
	public static GameMode GetGameModeFromUncompressed(byte[] data)
	{
		return u.ArchiveHeader.Get(new u.ByteStreamReader(data)).gameMode;
	}
	
	/// <summary>
	/// Reads the game data block's 4-byte length, then at most 1024 bytes of it for ArchiveHeader.
	/// Example: a 50000-byte block gives min(1024, 50000) = 1024 bytes read, and the rest stays
	/// unread.
	/// </summary>
	private static GameMode GetGameModeCompressed(GZipStream stream)
	{
		byte[] bytes = new byte[4];
		int byteCount = stream.Read(bytes, 0, 4);
		if (byteCount < 4) 
		{
			// If UGen.Exception returns, a truncated stream yields destruction as the mode.
			UGen.Exception("BadVoxelFile");
			return GameMode.destruction;
		}

		// Read header byte count
		int headerByteCount = Mathf.Min(1024, BitConverter.ToInt32(bytes, 0));
		bytes = new byte[headerByteCount];
		stream.Read(bytes, 0, headerByteCount);
		u.ArchiveHeader header = u.ArchiveHeader.Get(new u.ByteStreamReader(bytes));
		return header.gameMode;
	}
	
	/// <summary>
	/// Writes the game data block: a short version, meta as a BinaryWriter length-prefixed string,
	/// one game-mode byte taken from ScoreManager, an int voxel count, one record per VoxelData,
	/// then an int 0. Positions and rotations are local to each voxel's parent, and the readers
	/// here stop after voxelCount records.
	/// </summary>
	public static void Serialize(BinaryWriter writer, GameObject level, u.UGWMeta meta)
	{
		// File version
		int version = archiveSaveVersion;
		writer.Write((short)version);

		// Additional header data gets saved inside meta data
		writer.Write(JsonUtility.ToJson(meta));
		writer.Write((byte)ScoreManager.gameMode);

		// Voxels
		var voxelList = level.GetComponentsInChildren<VoxelData>(true);
		writer.Write(voxelList.Length);
		foreach (var voxelData in voxelList)
		{
			writer.Write((ushort)voxelData.voxelType);
			var t = voxelData.transform;
			for (int dim = 0; dim < 3; ++dim)
			{
				// Each axis is rounded to a whole unit and cast to short, so positions are stored
				// as grid integers.
				writer.Write((short)u.FloatN.RoundToInt(t.localPosition[dim]));
			}
			// Writes one byte from u.Quat.PackLossy; readers keep only its low 5 bits.
			if (version >= packedQuaternionVersion) writer.Write((byte)u.Quat.PackLossy(t.localRotation));
			else
			{
				var eulerAngles = voxelData.transform.localRotation.eulerAngles;
				for (int dim = 0; dim < 3; ++dim)
				{
					// Legacy layout: each Euler angle is divided by 3 to fit an sbyte, so 270° is
					// stored as 90 and readers multiply it back to 270, at a resolution of 3
					// degrees.
					writer.Write((sbyte)u.FloatN.RoundToInt(eulerAngles[dim] / 3.0f));
				}
			}
		}

		// Voxel list end
		writer.Write((int)0);
		// Pushes the writer's buffered bytes into the MemoryStream before the caller runs ToArray;
		// the writer is not disposed.
		writer.Flush();
	}

	/// <summary>
	/// Builds a 1-based VoxelStruct array from world position and rotation, unlike Serialize, which
	/// uses local values. At most 65535 voxels are copied. Example: 3 voxels give a length-4 array
	/// whose slot 0 is marked invalid.
	/// </summary>
	public static u.VoxelStruct[] CopyToVoxels(GameObject level)
	{
		var voxelList = level.GetComponentsInChildren<VoxelData>(true);
		int count = voxelList.Length;
		if (count > 65535) count = 65535;
		u.VoxelStruct[] voxels = new u.VoxelStruct[count + 1];
		voxels[0].isValid = false;
		for (int i = 0; i < count; i++)
		{
			var voxelData = voxelList[i];
			ref var vox = ref voxels[i + 1];
			vox.voxelType = (ushort)voxelData.voxelType;
			var t = voxelData.transform;
			var target = t.position;
			vox.c = new u.int3s((short)u.FloatN.RoundToInt(target.x), (short)u.FloatN.RoundToInt(target.y), (short)u.FloatN.RoundToInt(target.z));
			vox.q = u.Quat.PackLossy(t.rotation);
		}

		return voxels;
	}
	
	public static ushort VersionMajor(int version)
	{
		// Returns bits 8 and up as a ushort: 7 gives 0 and 0x0203 gives 2. A negative value goes
		// through uint first, so -1 gives 0xFFFF and fails the major checks against version 7.
		return (ushort)((uint)version >> 8);
	}
	
	/// <summary>
	/// Parses a game data block into VoxelStructs with a default placeholder at index 0, so record
	/// i lands at index i. The file's mode is adjusted for the network session and stored in
	/// ScoreManager.gameMode, and voxelIDCounter is moved past the loaded records.
	/// </summary>
	public static (u.VoxelStruct[], u.UGWMeta) DeserializeVoxels(u.ByteStreamReader reader)
	{
		// File version
		int version = reader.ReadS16();

		if (VersionMajor(version) > VersionMajor(archiveCurrentVersion))
		{
			throw new GameArchiveVersionException(version);
		}

		// Blocks at version 4 or lower have no meta, so callers get null.
		u.UGWMeta metaData = version > preMetaVersion ? JsonUtility.FromJson<u.UGWMeta>(reader.ReadString()) : null;

		// Game mode
		var gm = ScoreManager.gameMode;
		ScoreManager.gameMode = (GameMode)reader.ReadByte();
		// Session flags override the file. Pre-lobby forces bowling, and time trial turns
		// death_match into time_trial. AI time trial maps capture_the_flag to its AI form and
		// every other mode to ai_time_trial, while race and race challenge force their own modes.
		// In playground the master keeps the previous mode, a client in a room takes the room's
		// mode, and otherwise the file's mode stays.
		if (NetworkManager.isPreLobby)
		{
			ScoreManager.gameMode = GameMode.bowling;
		}
		else if (NetworkManager.isTimeTrial)
		{
			if (ScoreManager.gameMode == GameMode.death_match)
			{
				ScoreManager.gameMode = GameMode.time_trial;
			}
		}
		else if (NetworkManager.isTimeTrialAi)
		{
			if (ScoreManager.gameMode == GameMode.capture_the_flag)
			{
				ScoreManager.gameMode = GameMode.ai_capture_the_flag;
			}
			else
			{
				ScoreManager.gameMode = GameMode.ai_time_trial;
			}
		}
		else if (NetworkManager.isRace)
		{
			ScoreManager.gameMode = GameMode.race;
		}
		else if (NetworkManager.isRaceChallenge)
		{
			ScoreManager.gameMode = GameMode.raceChallenge;
		}
		else if (NetworkManager.isPlayground)
		{
			if (Photon.Pun.PhotonNetwork.IsMasterClient)
			{
				ScoreManager.gameMode = gm;
			}
			else if (Photon.Pun.PhotonNetwork.InRoom)
			{
				ScoreManager.gameMode = PhotonProps.GetGameMode(Photon.Pun.PhotonNetwork.CurrentRoom);
			}
		}
		// The master client publishes the resolved mode to the room, except in playground or race.
		if (Photon.Pun.PhotonNetwork.IsMasterClient && !NetworkManager.isPlayground && !NetworkManager.isRace)
		{
			PhotonProps.SetGameMode(Photon.Pun.PhotonNetwork.CurrentRoom, ScoreManager.gameMode);
		}
		// Raised on every load, whichever mode branch ran.
		Team.teamMarkersDirty = true;

		// Voxels
		int voxelCount = reader.ReadS32();
		var voxels = new List<u.VoxelStruct>();
		// Placeholder at index 0, matching the 1-based layout of CopyToVoxels.
		voxels.Add(default(u.VoxelStruct));
		// Runs from 1 to voxelCount inclusive; a zero or negative count leaves only the
		// placeholder.
		for (int i = 1; i < voxelCount + 1; i++)
		{
			var vox = default(u.VoxelStruct);
			VoxelType vt = (VoxelType)(version > preMetaVersion ? reader.ReadU16() : reader.ReadByte());
			// Old blocks carry a 4-byte field here, which is read and dropped to keep the reader
			// aligned.
			if (version <= preMetaVersion) reader.ReadS32();
			vox.c = new u.int3s(reader.ReadS16(), reader.ReadS16(), reader.ReadS16());
			// Only the low 5 bits of the packed byte are kept, giving values 0 to 31.
			if (version >= packedQuaternionVersion) vox.q = (byte)(reader.ReadByte()& 31);
			else
			{
				float eulerX = reader.ReadS8() * 3.0f;
				float eulerY = reader.ReadS8() * 3.0f;
				float eulerZ = reader.ReadS8() * 3.0f;
				// Old Euler bytes are multiplied by 3, the inverse of Serialize's division, and
				// packed with u.Quat.Pack.
				vox.q = u.Quat.Pack(Quaternion.Euler(eulerX, eulerY, eulerZ));
			}

			// Called for its ref effect: whatever type it writes back into vt is the type that
			// gets stored.
			SaveLoadManager.GetPrefabUpdate(ref vt);
			vox.voxelType = (ushort)vt;
			voxels.Add(vox);
		}

		// ConstructionManager IDs start at 1
		ConstructionManager.voxelIDCounter = 1 + voxelCount;
		// Example: 10 records leave voxelIDCounter at 11, the next free ID after 1 to 10, and the
		// returned array has 11 entries including the placeholder.
		return (voxels.ToArray(), metaData);
	}

	/// <summary>
	/// Instantiates a game data block's voxels as prefabs. With a gizmo target they are parented to
	/// it, IDs carry its voxelIdHeader in the top 32 bits, the global mode is untouched, and the
	/// gizmo receives the list. Without a target they go under the level, the mode is resolved as
	/// in DeserializeVoxels, and voxelIDCounter is updated.
	/// </summary>
	public static u.UGWMeta Deserialize(u.ByteStreamReader reader, u.Gizmo target)
	{
		long idCounter;
		// Example: header 3 gives a first ID of (3 << 32) + 1 = 12884901889.
		if (!UGen.IsNull(target))
		{
			// Use top 32 of id counter for gizmo id
			idCounter = ((long)target.voxelIdHeader << 32) + 1;
		}
		else
		{
			idCounter = 1;
		}

		// Uses Unity's bool conversion on target, so a destroyed gizmo also falls back to the
		// level transform.
		var parent = target ? target.transform : ConstructionGameStateManager.level.transform;

		// File version
		int version = reader.ReadS16();
		// Exact check: any block version above 7 throws.
		if (version > archiveCurrentVersion)
		{
			throw new GameArchiveVersionException(version);
		}

		u.UGWMeta meta = version > preMetaVersion ? JsonUtility.FromJson<u.UGWMeta>(reader.ReadString()) : null;

		// Game mode
		var gm = ScoreManager.gameMode;
		// Always read so the reader advances, but only applied when there is no gizmo target.
		var newGm = (GameMode)reader.ReadByte();
		// Same session override rules as in DeserializeVoxels.
		if (target == null)
		{
			ScoreManager.gameMode = newGm;
			if (NetworkManager.isPreLobby)
			{
				ScoreManager.gameMode = GameMode.bowling;
			}
			else if (NetworkManager.isTimeTrial)
			{
				if (ScoreManager.gameMode == GameMode.death_match)
				{
					ScoreManager.gameMode = GameMode.time_trial;
				}
			}
			else if (NetworkManager.isTimeTrialAi)
			{
				if (ScoreManager.gameMode == GameMode.capture_the_flag)
				{
					ScoreManager.gameMode = GameMode.ai_capture_the_flag;
				}
				else
				{
					ScoreManager.gameMode = GameMode.ai_time_trial;
				}
			}
			else if (NetworkManager.isRace)
			{
				ScoreManager.gameMode = GameMode.race;
			}
			else if (NetworkManager.isRaceChallenge)
			{
				ScoreManager.gameMode = GameMode.raceChallenge;
			}
			else if (NetworkManager.isPlayground)
			{
				if (Photon.Pun.PhotonNetwork.IsMasterClient)
				{
					ScoreManager.gameMode = gm;
				}
				else if (Photon.Pun.PhotonNetwork.InRoom)
				{
					ScoreManager.gameMode = PhotonProps.GetGameMode(Photon.Pun.PhotonNetwork.CurrentRoom);
				}
			}

			if (Photon.Pun.PhotonNetwork.IsMasterClient && !NetworkManager.isPlayground && !NetworkManager.isRace)
			{
				PhotonProps.SetGameMode(Photon.Pun.PhotonNetwork.CurrentRoom, ScoreManager.gameMode);
			}
		}
		Team.teamMarkersDirty = true;
		
		// Voxels
		int voxelCount = reader.ReadS32();
		var voxels = new List<VoxelData>();
		for (int i = 0; i < voxelCount; i++)
		{
			VoxelType vt = (VoxelType)(version > preMetaVersion ? reader.ReadU16() : reader.ReadByte());
			if (version <= preMetaVersion) reader.ReadS32();
			var position = new Vector3(reader.ReadS16(), reader.ReadS16(), reader.ReadS16());
			Quaternion rotation = Quaternion.identity;
			if (version >= packedQuaternionVersion) rotation = u.Quat.UnpackRotation((byte)(reader.ReadByte()& 31));
			else
			{
				float eulerX = reader.ReadS8() * 3.0f;
				float eulerY = reader.ReadS8() * 3.0f;
				float eulerZ = reader.ReadS8() * 3.0f;
				rotation = Quaternion.Euler(eulerX, eulerY, eulerZ);
			}

			// instantiateInWorldSpace is false, so the local position and rotation set next are
			// relative to parent; the prefab comes from the type GetPrefabUpdate leaves in vt.
			var go = UnityEngine.Object.Instantiate(SaveLoadManager.GetPrefabUpdate(ref vt), parent, false);
			go.transform.localPosition = position;
			go.transform.localRotation = rotation;

			var voxelData = go.GetComponent<VoxelData>();
			// IDs are consecutive from idCounter: level loads give 1, 2, 3 and so on, and gizmo
			// loads give (header << 32) + 1, + 2 and so on.
			voxelData.SetId(idCounter++);

			voxels.Add(voxelData);

			// Build colliders are set up only while constructing or when loading straight into
			// construction mode.
			if (GameStateManager.isStateConstruction || SaveLoadManager.loadIntoConstructionMode)
			{
				ConstructionManager.UpdateBuildCollider(go, voxelData.GetMeta());
			}
		}

		SingleMonoBehaviour<CameraWeatherManager>.instance.CheckWeatherCondition();

		// Only a level load moves the global counter; after n voxels it is 1 + n, the next free
		// ID.
		if (target == null)
		{
			// ConstructionManager IDs start at 1
			ConstructionManager.voxelIDCounter = idCounter;
		}

		
		// Second pass: OnPlaced is called only after every voxel from the block has been
		// instantiated and given its ID.
		foreach (var voxelData in voxels)
		{
			voxelData.OnPlaced();
		}

		// The gizmo receives the voxels in file order.
		if (target) target.SetVoxelsAndCalculateStats(voxels.ToArray());

		// Return metaData
		return meta;
	}
	/// <summary>
	/// Loads voxels under any parent, with IDs taken from headerId in the top 32 bits. The
	/// game-mode byte is skipped, and this overload does not set ScoreManager.gameMode or
	/// voxelIDCounter, check the weather or update build colliders.
	/// </summary>
	public static u.UGWMeta Deserialize(u.ByteStreamReader reader, Transform target, ulong headerId)
	{
		// Use top 32 of id counter for gizmo id
		long idCounter = ((long)headerId<<32) + 1;

		// Example: headerId 2 gives IDs starting at 8589934593.
		var parent = target;

		// File version
		int version = reader.ReadS16();
		if (version > archiveCurrentVersion)
		{
			throw new GameArchiveVersionException(version);
		}

		u.UGWMeta meta = version > preMetaVersion ? JsonUtility.FromJson<u.UGWMeta>(reader.ReadString()) : null;

		// Game mode, reader.ReadByte() is still data in archive
		var gm = ScoreManager.gameMode;
		// Read only to step past the mode byte.
		reader.ReadByte();
		
		// Voxels
		int voxelCount = reader.ReadS32();
		var voxels = new List<VoxelData>();
		for (int i = 0; i < voxelCount; i++)
		{
			VoxelType vt = (VoxelType)(version > preMetaVersion ? reader.ReadU16() : reader.ReadByte());
			if (version <= preMetaVersion) reader.ReadS32();
			var position = new Vector3(reader.ReadS16(), reader.ReadS16(), reader.ReadS16());
			Quaternion rotation = Quaternion.identity;
			if (version >= packedQuaternionVersion) rotation = u.Quat.UnpackRotation((byte)(reader.ReadByte()& 31));
			else
			{
				float eulerX = reader.ReadS8() * 3.0f;
				float eulerY = reader.ReadS8() * 3.0f;
				float eulerZ = reader.ReadS8() * 3.0f;
				rotation = Quaternion.Euler(eulerX, eulerY, eulerZ);
			}

			var go = UnityEngine.Object.Instantiate(SaveLoadManager.GetPrefabUpdate(ref vt), parent, false);
			go.transform.localPosition = position;
			go.transform.localRotation = rotation;

			var voxelData = go.GetComponent<VoxelData>();
			voxelData.SetId(idCounter++);

			voxels.Add(voxelData);
		}
		
		// As in the other overload, OnPlaced waits until every voxel exists.
		foreach (var voxelData in voxels)
		{
			voxelData.OnPlaced();
		}

		return meta;
	}


	/// <summary>
	/// Writes a full archive. The level is serialized to memory, then the prefix, preview and game
	/// data are gzipped into filePath + ".tmp", which replaces filePath only after that write
	/// finished. Any exception is logged and gives false; a null previewData fails inside Compress
	/// and is reported the same way.
	/// </summary>
	public static bool SaveArchive(string filePath, byte[] previewData, GameObject level, u.UGWMeta meta)
	{
		bool success = false;

		try
		{
			string tempPath = filePath + ".tmp";
	
			byte[] gameDataBytes = null;
	
			// Get Data
			using (var stream = new MemoryStream())
			{
				Serialize(new BinaryWriter(stream), level, meta);
				gameDataBytes = stream.ToArray();
			}

			using (FileStream outputStream = File.Open(tempPath, FileMode.Create))
			using (GZipStream zipStream = new GZipStream(outputStream, CompressionMode.Compress))
			{
				WritePrefix(zipStream, meta);
				Compress(zipStream, previewData);
				Compress(zipStream, gameDataBytes);
			}

			// Deleted first because File.Move(string, string) does not overwrite an existing
			// destination.
			if (File.Exists(filePath)) File.Delete(filePath);
			File.Move(tempPath, filePath);

			success = true;
		}
		catch (Exception exception)
		{
			Debug.LogError($"error saving: {filePath}\n{exception}");
		}
	
		return success;
	}

	/// <summary>
	/// Same temp-file save, but writes only the game data block, which is the single-block form
	/// read by LoadGameDataFromVoxels and by LoadVoxelsFromArchive with includesHeader false.
	/// </summary>
	public static bool SaveArchiveWithoutHeader(string filePath, GameObject level, u.UGWMeta meta)
	{
		bool success = false;

		try
		{
			string tempPath = filePath + ".tmp";

			byte[] gameDataBytes = null;

			// Get Data
			using (var stream = new MemoryStream())
			{
				Serialize(new BinaryWriter(stream), level, meta);
				gameDataBytes = stream.ToArray();
			}

			using (FileStream outputStream = File.Open(tempPath, FileMode.Create))
			using (GZipStream zipStream = new GZipStream(outputStream, CompressionMode.Compress))
			{
				Compress(zipStream, gameDataBytes);
			}

			if (File.Exists(filePath)) File.Delete(filePath);
			File.Move(tempPath, filePath);

			success = true;
		}
		catch (Exception exception)
		{
			Debug.LogError($"error saving: {filePath}\n{exception}");
		}

		return success;
	}

	/// <summary>
	/// Moves oldPath to filePath, replacing any file already there. Identical paths return false
	/// without touching the disk, and failures are logged and return false.
	/// </summary>
	public static bool RenameArchive(string filePath, string oldPath)
	{
		bool success = false;

		if (filePath.Equals(oldPath))
		{
			return success;
		}

		try
		{
			if (File.Exists(filePath)) File.Delete(filePath);

			File.Move(oldPath, filePath);

			success = true;
		}
		catch (Exception exception)
		{
			Debug.LogError($"error saving: {filePath}\n{exception}");
		}

		return success;
	}
	
	/// <summary>
	/// In-memory counterpart of SaveArchiveWithoutHeader that returns the gzipped single-block
	/// bytes.
	/// </summary>
	public static byte[] SaveArchive(GameObject level, u.UGWMeta meta)
	{
		byte[] gameDataBytes = null;

		// Get Data
		using (var stream = new MemoryStream())
		{
			Serialize(new BinaryWriter(stream), level, meta);
			gameDataBytes = stream.ToArray();
		}

		// return saving compressed data directly
		return SaveArchive(gameDataBytes);
	}

	/// <summary>
	/// Wraps a raw game data block in the single-block gzip form.
	/// </summary>
	public static byte[] SaveArchive(byte[] gameDataBytes)
	{
		byte[] result;
		using (var stream = new MemoryStream())
		{
			using (GZipStream zipStream = new GZipStream(stream, CompressionMode.Compress))
			{
				Compress(zipStream, gameDataBytes);
			}

			// Taken after the GZipStream is disposed, so everything it writes on close is already
			// in the buffer.
			result = stream.ToArray();
		}
		return result;
	}

	/// <summary>
	/// Reads one length-prefixed block: a 4-byte length, then that many bytes in chunks of at most
	/// 81920. It returns null if the length cannot be read, an empty array for length 0, a shorter
	/// array if the stream ends early, and throws on a negative length. Example: length 200000 is
	/// read as 81920, 81920 and 36160.
	/// </summary>
	public static byte[] Decompress(GZipStream zipStream)
	{
		byte[] byteArray = new byte[4];
		int count = zipStream.Read(byteArray, 0, 4);
		if (count < 4) return null;

		int length = BitConverter.ToInt32(byteArray, 0);
		if (length < 0) throw new InvalidDataException("Invalid block length");

		using (var result = new MemoryStream())
		{
			byte[] buffer = new byte[Math.Min(length, 81920)];
			int remaining = length;
			while (remaining > 0)
			{
				int read = zipStream.Read(buffer, 0, Math.Min(remaining, buffer.Length));
				if (read <= 0) break;
				result.Write(buffer, 0, read);
				remaining -= read;
			}

			return result.ToArray();
		}
	}

	/// <summary>
	/// Writes the layout Decompress reads: BitConverter's 4-byte length in platform byte order,
	/// then the bytes.
	/// </summary>
	public static void Compress(GZipStream zipStream, byte[] data)
	{
		int length = data.Length;
		zipStream.Write(BitConverter.GetBytes(length), 0, 4);
		zipStream.Write(data, 0, length);
	}

	/// <summary>
	/// Writes FILE_PREFIX, then the version as a 4-byte int, 8 bytes in all before the preview
	/// block.
	/// </summary>
	private static void WritePrefix(GZipStream output, u.UGWMeta meta)
	{
		output.Write(FILE_PREFIX, 0, FILE_PREFIX.Length);
		output.Write(BitConverter.GetBytes(GetRequireArchiveVersion(meta)), 0, 4);
	}

	/// <summary>
	/// Consumes the 8-byte prefix and returns the version; the tag bytes are read but not compared
	/// with FILE_PREFIX.
	/// </summary>
	public static int ReadPrefix(GZipStream input)
	{
		byte[] fileStream = new byte[FILE_PREFIX.Length];
		input.Read(fileStream, 0, FILE_PREFIX.Length);
		byte[] byteArray = new byte[4];
		input.Read(byteArray, 0, 4);
		return BitConverter.ToInt32(byteArray, 0);
	}

	/// <summary>
	/// Walks an uncompressed game data block field by field with BinaryReader, following
	/// Serialize's layout, and sums func over every voxel type without instantiating anything. Each
	/// type is passed to func before the rest of its record is skipped, and types are not remapped
	/// through GetPrefabUpdate.
	/// </summary>
	private static int EnumVoxelTypesFromData(byte[] data, Func<VoxelType, int> func)
	{
		int count = 0;
		using (var stream = new MemoryStream(data))
		{
			BinaryReader reader = new BinaryReader(stream);
			short version = reader.ReadInt16();
			if (version > archiveCurrentVersion)
			{
				throw new GameArchiveVersionException(version);
			}
			if (version > preMetaVersion)
			{
				// BinaryReader.ReadString reads the length-prefixed form that
				// BinaryWriter.Write(string) produced.
				reader.ReadString(); // meta data json
			}
			reader.ReadByte(); // Game mode

			// Voxels
			var voxelCount = reader.ReadInt32();
			for (int i = 0; i < voxelCount; i++)
			{
				VoxelType vt = (VoxelType)(version > preMetaVersion ? reader.ReadUInt16() : reader.ReadByte());
				count += func.Invoke(vt);
				if (version <= preMetaVersion) reader.ReadInt32();
				reader.ReadInt16();
				reader.ReadInt16();
				reader.ReadInt16();
				// Rotation takes one byte from version 7 on, three sbytes before that.
				if (version >= packedQuaternionVersion) reader.ReadByte();
				else
				{
					reader.ReadSByte();
					reader.ReadSByte();
					reader.ReadSByte();
				}
			}
		}

		return count;
	}
	
	/// <summary>
	/// Entry point for the single-block form, whose only block is the game data.
	/// </summary>
	public static int EnumVoxelTypesFromVoxels(byte[] compressed, Func<VoxelType, int> func)
	{
		byte[] data = null;
		using (MemoryStream mem = new MemoryStream(compressed))
		using (GZipStream zip = new GZipStream(mem, CompressionMode.Decompress))
		{
			data = Decompress(zip);
		}

		return EnumVoxelTypesFromData(data, func);
	}

	/// <summary>
	/// Counts the records whose type equals vt.
	/// </summary>
	public static int CountVoxelTypesFromVoxels(byte[] compressed, VoxelType vt)
	{
		return EnumVoxelTypesFromVoxels(compressed, (_vt) => vt == _vt ? 1 : 0);
	}
	
	/// <summary>
	/// Each record adds 1, giving the voxel count.
	/// </summary>
	public static int CountVoxelsFromVoxels(byte[] compressed)
	{
		return EnumVoxelTypesFromVoxels(compressed, (_vt) => 1);
	}

	/// <summary>
	/// Sums UGen.GetMeta(...).cost over all records; three voxels costing 5 each give 15.
	/// </summary>
	public static int ComputeCostFromVoxels(byte[] compressed)
	{
		return EnumVoxelTypesFromVoxels(compressed, (_vt) => UGen.GetMeta(_vt).cost);
	}

	/// <summary>
	/// Entry point for a full archive file found by level name: the prefix is consumed, the preview
	/// block skipped and the game data block walked. A missing file is logged and counts as 0.
	/// </summary>
	public static int EnumVoxelTypesFromFile(string levelName, Func<VoxelType, int> func)
	{
		byte[] data = null;

		string filePath = FileLocations.LevelNameToFilePath(levelName);
		if (!File.Exists(filePath))
		{
			Debug.LogError($"Missing file {filePath}");
			return 0;
		}

		using (FileStream sourceStream = new FileStream(filePath, FileMode.Open))
		using (GZipStream zip = new GZipStream(sourceStream, CompressionMode.Decompress))
		{
			var version = ReadPrefix(zip);
			// Exact check: prefix numbers above 7 throw before any block is read.
			if (version > archiveCurrentVersion)
			{
				throw new GameArchiveVersionException(version);
			}
			Decompress(zip);
			data = Decompress(zip);
		}
		
		return EnumVoxelTypesFromData(data, func);
	}

	public static int CountVoxelTypesFromFile(string levelName, VoxelType vt)
	{
		return EnumVoxelTypesFromFile(levelName, (_vt) => vt == _vt ? 1 : 0);
	}
	
	public static int CountVoxelsFromFile(string levelName)
	{
		return EnumVoxelTypesFromFile(levelName, (_vt) => 1);
	}

	public static int ComputeCostFromFile(string levelName)
	{
		return EnumVoxelTypesFromFile(levelName, (_vt) => UGen.GetMeta(_vt).cost);
	}
}
