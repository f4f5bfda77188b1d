/*
 * Maps chat color ids to entries from the serialized Colors list, and OnEnable rebuilds the map.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;
using UI.Systems.Social.Chat;
using UnityEngine;

[CreateAssetMenu]
public class ChatColorData : ScriptableObject
{
    [SerializeField]
    private List<ChatColor> Colors;
    private Dictionary<string, ChatColor> _colorMap;

    public void OnEnable()
    {
        InitializeColorMap();
    }
    public void InitializeColorMap()
    {
        _colorMap = new Dictionary<string, ChatColor>();
        for (int i = 0; i < Colors.Count; i++)
        {
            // Dictionary.Add throws on a duplicate id, which stops the rebuild at that entry.
            _colorMap.Add(Colors[i].id, Colors[i]);
        }
    }
    

    public bool TryGetColor(string key, out ChatColor color)
    {
        // An unknown key returns false with a default color.
        return _colorMap.TryGetValue(key, out color);
    }
}
