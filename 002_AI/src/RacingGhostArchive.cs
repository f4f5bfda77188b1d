/*
 * Holds one recorded run as a date, a race time, serialized gizmo bytes and a list of pose
 * samples, stored as a gzip-compressed binary blob. Serialize writes the fields in a fixed order
 * and then compresses them. Deserialize decompresses and reads them back in that same order, and
 * it rejects any version other than Version. Both public entry points log exceptions and return
 * null on failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Unity.IO.Compression;
using UnityEngine;

public class RacingGhostArchive
{
    /// <summary>
    /// Written first and checked on load. A blob with any other value deserializes to null.
    /// </summary>
    public const ushort Version = 5;

    public DateTime Date;
    public float RaceTime { get; set; } = float.MaxValue;
    public List<RacingGhostSample> Samples { get; private set; } = new List<RacingGhostSample>();
    public const int MaxBytes = 10240;

    /// <summary>
    /// For example, ugid 7 and race mode "time" give "7/time/" followed by the safe level name and
    /// ".rga".
    /// </summary>
    public static string GetFilename(int ugid, string levelName, string raceMode) =>
        $"{ugid}/{raceMode}/{LeaderboardManager.GetSafeLevelName(levelName)}.rga";

    public byte[] SerializedGizmoBytes { get; set; }

    public static RacingGhostArchive Deserialize(byte[] bytes)
    {
        // Null or empty input returns null without logging.
        if (bytes == null || bytes.Length == 0)
            return null;
        try
        {
            using (var memStream = new MemoryStream(bytes))
            using (var gZipStream = new GZipStream(memStream, CompressionMode.Decompress))
            using (var reader = new BinaryReader(gZipStream))
            {
                var archive = new RacingGhostArchive();
                // False only on a version mismatch. Truncated or corrupt data throws instead, and
                // the exception is logged below.
                if (archive.Deserialize(reader))
                {
                    return archive;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        
        return null;
    }

    private bool Deserialize(BinaryReader reader)
    {
        var version = reader.ReadUInt16();
        if (version != Version)
        {
            Debug.LogError($"Racing ghost version mismatch {version} / {Version}");
            return false;
        }

        Date = new DateTime(reader.ReadInt64());
        RaceTime = reader.ReadSingle();
        // The gizmo length and the sample count are each stored as a UInt16, which limits them to
        // 65535.
        int gizmoByteCount = reader.ReadUInt16();
        SerializedGizmoBytes = reader.ReadBytes(gizmoByteCount);

        int sampleCount = reader.ReadUInt16();
        for (int i = 0; i < sampleCount; i++)
        {
            Samples.Add(RacingGhostSample.Deserialize(reader));
        }

        return true;
    }

    /// <summary>
    /// Returns null if writing or compressing throws.
    /// </summary>
    public byte[] Serialize()
    {
        byte[] compressedBytes = null;
        try
        {
            byte[] bytes = null;
            using (var memStream = new MemoryStream())
            {
                var writer = new BinaryWriter(memStream);                
                Serialize(writer);
                bytes = memStream.ToArray();
            }
            
            using (var memStream = new MemoryStream())
            {
                // The GZipStream must be disposed before ToArray so that its final compressed
                // block is written into memStream.
                using (var gZipStream = new GZipStream(memStream, CompressionMode.Compress))
                {
                    gZipStream.Write(bytes, 0, bytes.Length);
                }
                
                compressedBytes = memStream.ToArray();                
            }
        }
        catch (Exception exception)
        {
            Debug.LogException(exception);
        }

        return compressedBytes;
    }

    private void Serialize(BinaryWriter writer)
    {
        // The field order here must match Deserialize(BinaryReader) exactly.
        writer.Write(Version);
        writer.Write(Date.Ticks);
        writer.Write(RaceTime);
        writer.Write((ushort)SerializedGizmoBytes.Length);
        writer.Write(SerializedGizmoBytes);
        writer.Write((ushort)Samples.Count);
        for (int i = 0; i < Samples.Count; i++)
        {
            Samples[i].Serialize(writer);
        }
        // Flushing is needed because the caller reads memStream.ToArray without disposing the
        // writer.
        writer.Flush();
    }

}
