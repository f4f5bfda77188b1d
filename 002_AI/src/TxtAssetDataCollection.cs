/*
 * ScriptableObject asset, created from the Unity asset menu, that holds two text assets: the
 * profanity blacklist and whitelist.
 */
using UnityEngine;
using Sirenix.Serialization;
using Sirenix.OdinInspector;


[CreateAssetMenu(fileName = "TxtAssetDataCollection", menuName = "UGenData/Collections/TxtAssetDataCollection", order = 21)]
public class TxtAssetDataCollection : SerializedScriptableObject 
{
	public TextAsset profanityBlackList;
    public TextAsset profanityWhiteList;    
}
