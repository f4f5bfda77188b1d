/*
 * Holds a character's id, outfit and avatar URL; the outfit is parsed from appearance JSON with
 * JsonUtility, and a missing URL becomes empty.
 */
using System;
using UnityEngine;
using Daldatec;

[Serializable]
public struct Character
{
    public int id;
    public AvatarOutfitData appearance;
    public string avatar_url;

    public Character(Daldatec.Character p, int id)
    {
        this.id = id;
        appearance = JsonUtility.FromJson<AvatarOutfitData>(p.Appearance);
        avatar_url = !p.AvatarUrl.HasValue ? "" : p.AvatarUrl.Value.Value;
    }
}
