using System.Collections.Generic;
using UnityEngine;

/// <summary>Looping sounds started for a networked object, by sound name and photon view id, so a later RPC can stop them.</summary>
public class NetworkedSoundManager
{
    public static readonly NetworkedSoundManager Instance = new NetworkedSoundManager();

    private readonly Dictionary<(string, int), AudioSource> sounds = new Dictionary<(string, int), AudioSource>();

    /// <summary>Forgets and returns the sound playing for this view (null when none).</summary>
    public AudioSource RemoveSound(string sound, int viewId)
    {
        if (!sounds.TryGetValue((sound, viewId), out var source)) return null;
        sounds.Remove((sound, viewId));
        return source;
    }
}
