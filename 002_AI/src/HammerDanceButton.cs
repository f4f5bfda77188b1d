/*
 * Each frame, this chooses what a shared controller button shows. It shows dance in passive spaces
 * or while the local player drives, and hammer otherwise, and sets the button's alt status to
 * match. The dance icon comes from the local character's roleplay set, or the default sprite when
 * there is none.
 */
using UnityEngine;
using UnityEngine.UI;


internal sealed class HammerDanceButton : MonoBehaviour
{

    [System.Serializable]
    private class Components
    {
        [SerializeField] internal GameObject hammer;
        [SerializeField] internal GameObject dance;
        [SerializeField] internal ControllerButton controllerButton;
        [SerializeField] internal Image danceImage;
    }
    [System.Serializable]
    private class Data
    {
        [SerializeField] internal Sprite defaultDanceImage;
    }

    [SerializeField] private Components _components;
    [SerializeField] private Data _data;

    private void Update()
    {
        UpdateState();
    }
    private void UpdateState()
    {
        if(PlayerCharacter.localInstance != null && PlayerCharacter.localInstance.roleplaySetData != null)
        {
            _components.danceImage.sprite = PlayerCharacter.localInstance.roleplaySetData.Icon;
        }
        else
        {
            _components.danceImage.sprite = _data.defaultDanceImage;
        }
        // The ?. with == true treats a missing local character as not driving.
        bool activeState = GameStateManager.IsPassiveSpace || PlayerCharacter.localInstance?.isDriving == true;
        _components.dance.SetActive(activeState);
        _components.hammer.SetActive(!activeState);
        _components.controllerButton.SetAltStatus(activeState);
    }
}
