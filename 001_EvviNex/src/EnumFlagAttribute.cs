/*
 * Unity property attribute that stores a column count, an enum length offset and optional
 * replacement names for the field it marks.
 */
using UnityEngine;

public class EnumFlagAttribute : PropertyAttribute
{
    public int columnCount;
    public int enumLengthOffset;
    public string[] enumNamesOverride;

    public EnumFlagAttribute(
        int rowCount = 2,
        int enumLengthOffset = 0,
        params string[] enumNamesOverride)
    {
        // The rowCount argument is stored as the column count.
        columnCount = rowCount;
        this.enumLengthOffset = enumLengthOffset;
        this.enumNamesOverride = enumNamesOverride;
    }
}
