using UnityEngine;

/// <summary>
/// Background music: one AudioSource playing the clip of the current song, at the music volume
/// times the master volume, silent while music is muted.
/// </summary>
public class MusicManager : SingleMonoBehaviour<MusicManager>
{
    public enum Song { lobby, tutorial }

    [SerializeField] private AudioSource source;
    [SerializeField] private AudioClip[] songClips = new AudioClip[0];

    protected override void Awake()
    {
        base.Awake();
        if (source == null) source = GetComponent<AudioSource>();
        UpdateVolume();
    }

    public static void ToggleMute(bool mute)
    {
        SettingsManager.isMusicMuted = mute;
        if (instance != null) instance.UpdateVolume();
    }

    public void SetVolume(float volume)
    {
        SettingsManager.musicVolume = volume;
        UpdateVolume();
    }

    public void UpdateVolume()
    {
        if (source != null) source.volume = SettingsManager.isMusicMuted ? 0f : SettingsManager.musicVolume * SettingsManager.masterVolume;
    }

    public void Play(Song song)
    {
        if (source == null) return;
        int i = (int)song;
        if (i < songClips.Length && songClips[i] != null) source.clip = songClips[i];
        source.loop = true;
        UpdateVolume();
        source.Play();
    }

    public void Stop()
    {
        if (source != null) source.Stop();
    }
}
