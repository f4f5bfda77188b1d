using System;
using System.Linq;
using UnityEngine;
using Sirenix.Serialization;
using Sirenix.OdinInspector;

/// <summary>
/// Base for editor-authored collections of data assets keyed by the integer value of their enum
/// type.
/// </summary>
public abstract class UGenBaseDataCollectionObject<TData, TEnum> : SerializedScriptableObject where TData : UGenBaseScriptableObject<TEnum>
{
    [SerializeField] protected TEnum defaultType;

    [SerializeField, PropertyOrder(15)] protected TData[] collection;

    protected string[] cachedNames;
        
    protected string errorMessage => "Error GetData from " + GetType() + " does not contain type: ";

    /// <summary>
    /// Overridable match rule; by default an entry matches when its enum value equals the requested
    /// id.
    /// </summary>
    protected virtual Func<TData, int, bool> GetDataPredicate { get { return (d, value) => { return d.Id == value; }; } } 

    public virtual TData GetData (int typeId)
    {
        TData data = collection.Where(d => GetDataPredicate(d, typeId)).FirstOrDefault();
        // Never returns null: a missing id yields a new, unsaved default instance instead.
        return data == null ? GetDefaultObject(typeId) : data;
    }

    public TData[] GetCollection() {
        return collection;
    }

    public virtual TData[] GetBaseCollection() {
    // Only items whose direct base class is TData; items derived two or more levels down are
    // excluded.
    return collection.Where(item => item.GetType().BaseType == typeof(TData)).ToArray();
    }

    public virtual T[] GetDerivedCollection<T>() {
        return collection.OfType<T>().ToArray();
    }

    public virtual TData GetData(TEnum type) {
        return GetData(UGenBaseScriptableObject<TEnum>.GetIntFromEnumType(type));
    }

    public string GetName (int typeId)
    {
        return GetData(typeId).TextName;
    }

    public string[] GetAllDataNames()
    {
        // Names are computed once and cached; edits to the collection afterwards are not picked up
        // unless the cache is empty.
        if(UGen.IsNullOrEmpty(cachedNames)) cachedNames = collection.OrderBy(x => x.Id).Select(x => x.TextName).Distinct().ToArray();
        return cachedNames;
    }

    /// <summary>
    /// Creates an empty scriptable object of type TData with the specified ID, if the item doesn't exist in the collection.
    /// Do not call this method explicitly unless it's intended. The returned object is not supposed to be persistent. 
    /// </summary>
    protected virtual TData GetDefaultObject(int typeId)
    {
        return (TData)ScriptableObject.CreateInstance(typeof(TData));
    }
}
