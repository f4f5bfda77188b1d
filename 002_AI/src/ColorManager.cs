/*
 * Maps colour names to Unity Color values. A dictionary is built on first access from a few Unity
 * constants plus the entries of a palette JSON file in Resources. Team and chat colours come from
 * assets loaded from Resources on their first request and are then kept in static fields.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UI.Systems.Social.Chat;
using UnityEngine;

public static class ColorManager
{
    [System.Serializable]
    public struct ColorData
    {
        public string id;
        public byte r;
        public byte g;
        public byte b;
        public byte a;
    }

    [System.Serializable]
    public struct PaletteData
    {
        public string name;
        public ColorData[] colors;
    }
    private static string colorsPath = "Data/Templates/Colors";
    private static string teamColorsPath = "Data/Templates/TeamColors";
    private static string chatColorsPath = "Data/Templates/ChatColors";
    private static Dictionary<string, Color> m_colorMap = null;
    private static TeamColorData teamColorData = null;
    private static ChatColorData chatColorData = null;


    public static Dictionary<string, Color> colorMap
    {
        get
        {
            if( m_colorMap == null )
            {
                BuildColorMap();
            }

            return m_colorMap;
        }
    }

    public static TeamColor GetTeamColor( byte teamIndex )
    {
        if( teamColorData == null ) { teamColorData = Resources.Load<TeamColorData>( teamColorsPath); }
        return teamColorData.GetTeamColor( teamIndex );
    }

    public static ChatColor GetChatColor( string key )
    {
        if( chatColorData == null ) { chatColorData = Resources.Load<ChatColorData>( chatColorsPath ); }
        ChatColor color = ChatColor.none;
        chatColorData.TryGetColor( key, out color );
        return color;
    }

    private static void BuildColorMap()
    {
        var dict = new Dictionary<string, Color>();
        // The built-in names go in first, so a palette id that repeats one of them, or repeats
        // across palettes, makes Dictionary.Add throw partway through the build.
        dict.Add("red", Color.red);
        dict.Add("white", Color.white);
        dict.Add("black", Color.black);
        dict.Add("blue", Color.blue);
        dict.Add("clear", Color.clear);
        dict.Add("cyan", Color.cyan);
        dict.Add("magenta", Color.magenta);
        dict.Add("yellow", Color.yellow);
        dict.Add("neon_green", Color.green);

        m_colorMap = dict;

        var textFile = Resources.Load<TextAsset>(colorsPath);
        // The asset must hold a JSON array of palettes, each with a colors array; palette names
        // are not keys, so all palettes share one id space.
        var palettes = JsonConvert.DeserializeObject<PaletteData[]>(textFile.text);
        for (int i = 0; i < palettes.Length; ++i)
        {
            foreach (var colorData in palettes[i].colors)
            {
                // Color32 converts to Color by dividing each byte by 255; for example r=255 gives
                // 1.0 and r=128 gives about 0.502.
                m_colorMap.Add(colorData.id, new Color32( colorData.r, colorData.g, colorData.b, colorData.a ));
            }
        }
    }
}
