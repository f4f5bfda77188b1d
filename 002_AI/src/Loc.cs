/*
 * Looks up display strings by key. Each key maps to an array indexed by the current locale.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Loc {

    private static Locale lang = Locale.en;
    private static Dictionary<string, string[]> locTable = new Dictionary<string, string[]> {
        {"locHomeBase", new string[]{"Home Base"}},
        {"locOutpost", new string[]{"Outpost"}},
        {"locOvermap", new string[]{"Quirkiverse"}},
        {"locNexus", new string[]{"Nexus"}},
        {"locGizmo", new string[]{"Gizmo"}}
    };

    public static string Get(string key) {
        if(!locTable.ContainsKey(key)) {
            Debug.LogError("Loca string '" + key + "' doesn't exist in table!");
            // An unknown key logs an error and returns an empty string instead of throwing.
            return "";
        }
        return locTable[key][(int)lang];
    }
}
