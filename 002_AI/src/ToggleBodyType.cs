/*
 * Copies a chosen body type into the static SettingsManager.gender when invoked.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class ToggleBodyType : MonoBehaviour
{
    public LoginManager.PlayerSex bodyType;

	public void SetBodyType()
    {
		SettingsManager.gender = bodyType;
    }
}
