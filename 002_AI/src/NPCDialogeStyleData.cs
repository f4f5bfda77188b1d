/*
 * Asset of lookup tables for NPC dialogue: a style per character, a label per action id and an
 * icon per id. Each table is searched with Array.Find, which returns the first matching entry.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "NPCDialogeStyleData", menuName = "BellaRenData/Other/NPCDialogeStyleData", order = 1)]
sealed class NPCDialogeStyleData : ScriptableObject
{
	[SerializeField] internal Style directedStyle;
	[SerializeField] internal Style[] style;
	[SerializeField] internal ActionName[] actionNames;
	[SerializeField] internal IconMapEntry[] iconMap;
	
	internal Style GetStyleByNPCCharacter(NPCCharacter value, bool directed)
	{
		var defaultStyle = Array.Find(style, p => p.nPCCharacter == value);
		if (!directed) return defaultStyle;
		// The directed path returns the single shared directedStyle after copying the character's
		// nameplate onto it. Every directed caller therefore gets the same object, carrying the
		// nameplate of the most recent request.
		directedStyle.nameplateGraphic = defaultStyle.nameplateGraphic;
		return directedStyle;
	}
	
	internal string GetActionNameById(string value)
	{
		var actionName = Array.Find(actionNames, p => p.id == value);
		if(actionName != null) return actionName.label;
		// Unknown ids fall back to showing the id itself.
		return value;
	}

	internal Sprite GetIconById(string value)
	{
		var iconMapEntry = Array.Find(iconMap, p => p.id == value);
		if(iconMapEntry != null) return iconMapEntry.icon;
		return null;
	}

	[Serializable] internal sealed class Style
	{
		[SerializeField] internal NPCCharacter nPCCharacter;
		[SerializeField] internal Sprite defaultBobSprite;
		[SerializeField] internal Sprite sequenceCompleteBobSprite;
		[SerializeField] internal Color bobColor;
		[SerializeField] internal Sprite nameplateGraphic;
	}
	
	[Serializable] internal sealed class ActionName
	{
		[SerializeField] internal string id;
		[SerializeField] internal string label;
	}
	
	[Serializable] internal sealed class IconMapEntry
	{
		[SerializeField] internal string id;
		[SerializeField] internal Sprite icon;
	}
}
