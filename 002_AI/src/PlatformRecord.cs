/*
 * Serializable record holding only a platform name string.
 */
using System;

[Serializable]
public class PlatformRecord
{
    public string name;
}
