/*
 * Wraps a typed array so Odin serialization stores it as one object.
 */
using System;
using Sirenix.Serialization;

[Serializable]
public class RecordArray<T> {
    [OdinSerialize] public T[] records;
}
