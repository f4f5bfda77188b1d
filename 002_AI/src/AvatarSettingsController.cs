/*
 * Keeps two body type toggles in step with SettingsManager.gender. SetBodyType writes the choice,
 * with false meaning male, and OnEnable reads it back.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvatarSettingsController : SingleWindow<AvatarSettingsController>
{
  [SerializeField] Toggle femaleToggle;
  [SerializeField] Toggle maleToggle;

  public void SetBodyType(bool female)
  {
    SettingsManager.gender = female ?
      LoginManager.PlayerSex.female :
      LoginManager.PlayerSex.male;
  }

  void OnEnable()
  {
    femaleToggle.isOn = SettingsManager.gender == LoginManager.PlayerSex.female;
    maleToggle.isOn = SettingsManager.gender == LoginManager.PlayerSex.male;
  }
}
