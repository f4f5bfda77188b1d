/*
 * Stores one timed pose of the ghost, packed into 10 bytes: a float timestamp, three
 * half-precision position components and three sbyte Euler angles in 3-degree steps. Deserialize
 * reads the fields back in the same order that Serialize writes them.
 */
using System.IO;
using Unity.Mathematics;
using u;
using UnityEngine;

public class RacingGhostSample
{
    public float TimeStamp;
    public Vector3 Position;
    public Quaternion Rotation;

    public void Serialize(BinaryWriter writer)
    {
        writer.Write(TimeStamp);
        
        // Half precision coarsens far from the origin; near 1000 units the step is 0.5.
        writer.Write(new half(Position.x).value);
        writer.Write(new half(Position.y).value);
        writer.Write(new half(Position.z).value);
        
        var eulerAngles = Rotation.eulerAngles;
        // Unity gives Euler angles in 0..360, so dividing by 3 yields 0..120, which fits an sbyte.
        // For example, 271° becomes 90.33, is stored as 90 and reads back as 270°, an error of at
        // most 1.5°.
        writer.Write((sbyte)FloatN.RoundToInt(eulerAngles.x / 3f));
        writer.Write((sbyte)FloatN.RoundToInt(eulerAngles.y / 3f));
        writer.Write((sbyte)FloatN.RoundToInt(eulerAngles.z / 3f));
    }

    private void DeserializeInPlace(BinaryReader reader)
    {
        TimeStamp = reader.ReadSingle();
        // The raw UInt16 bits are put back into a half, which converts to float for the Vector3.
        Position = new Vector3(new half{value = reader.ReadUInt16()},
            new half{value = reader.ReadUInt16()},
            new half{value = reader.ReadUInt16()});
        Rotation = Quaternion.Euler(
            reader.ReadSByte() * 3f, 
            reader.ReadSByte() * 3f, 
            reader.ReadSByte() * 3f
        );
    }

    public static RacingGhostSample Deserialize(BinaryReader reader)
    {
        var instance = new RacingGhostSample();
        instance.DeserializeInPlace(reader);
        return instance;
    }
}
