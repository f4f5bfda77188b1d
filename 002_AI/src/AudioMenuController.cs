/*
 * Copies the stored mute settings into two toggles each time the menu is enabled, and sends toggle
 * changes back to the music and sound managers.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioMenuController : SingleMonoBehaviour<AudioMenuController>
{
  public const float maxSoundVolume = 0.5f;
  public AudioMenuComponents components;

  GameObject optionPrefab;

  void OnEnable()
  {
    components.musicToggle.isOn = !SettingsManager.isMusicMuted;
    components.soundToggle.isOn = !SettingsManager.isSoundMuted;
  }

  public void ToggleMusic()
  {
    // The value is inverted because a checked toggle means the channel is playing, not muted.
    MusicManager.ToggleMute(!components.musicToggle.isOn);
  }

  public void ToggleSound()
  {
    SoundManager.ToggleMute(!components.soundToggle.isOn);
  }
}

[System.Serializable]
public class AudioMenuComponents
{
  public Toggle musicToggle;
  public Toggle soundToggle;
}
