/*
 * Collects on-screen button presses into static per-button state lists and updates the HUD
 * buttons' visibility and usability each frame. ControllerButton instances call SetButton, which
 * only ever raises a flag for the current frame. Each Controller Update first refreshes the
 * visuals, then moves the current flags into the previous-state list and clears them. GetButton,
 * GetButtonDown and GetButtonUp compare those two lists to report held, pressed and released
 * states. The lists are static, so the getters can be called without a Controller reference. They
 * return false until Initialize has filled the lists.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

sealed class Controller : MonoBehaviour {

    [Serializable]
    private class Components {
        [SerializeField]
        internal CanvasGroup dropButton;
        [SerializeField]
        internal CanvasGroup exitButton;
        [SerializeField]
        internal CanvasGroup putAwayButton;
        [SerializeField]
        internal CanvasGroup dashButton;
        [SerializeField]
        internal CanvasGroup jumpButton;
        [SerializeField]
        internal CanvasGroup meleeButton;
        [SerializeField]
        internal ButtonCooldown dashButtonCooldown;
    }

    [SerializeField]
    private Components _components;
    
    /// <summary>
    /// Holds the flags as they were before the last clear, indexed by the int value of
    /// ControllerButtonType. The getters read it, and ControllerButton writes through SetButton.
    /// </summary>
    private static List<bool> _deltaButtonStateMap = new List<bool>();

    /// <summary>
    /// Holds the flags raised by SetButton since the last UpdateStates. UpdateStates resets every
    /// entry to false.
    /// </summary>
    private static List<bool> _buttonStateMap = new List<bool>();
    
	private int _enumCount;

    private void Awake() {
        Initialize();
    }

    private void Initialize() {
		// Creates one slot per ControllerButtonType name, so each enum value cast to int indexes a
		// slot.
		_enumCount = Enum.GetNames(typeof(ControllerButtonType)).Length;
		for (int i = 0; i < _enumCount; i++) {
            _buttonStateMap.Add(false);
            _deltaButtonStateMap.Add(false);
        }
    }

    private void Update() {
        // Visuals are refreshed before UpdateStates clears this frame's flags.
        UpdateVisualStates();
        UpdateStates();
    }

    private void UpdateVisualStates() {
        if (PlayerCharacter.localInstance == null) {
            return;
        }

        PlayerCharacter playerCharacter = PlayerCharacter.localInstance;
        // Drop is offered when the player carries a droppable item. In race mode it is always
        // hidden.
        bool showDrop = playerCharacter.hasNonFFWeapon || playerCharacter.hasJetpack || playerCharacter.HasFlag();
        if (showDrop && ScoreManager.gameMode == GameMode.race) {
            showDrop = false;
        }

        _components.exitButton.gameObject.SetActive(playerCharacter.isInGizmo);
        // This runs after the previous line, so exit stays visible only if the player is in a
        // gizmo and no race game is active.
        _components.exitButton.gameObject.SetActive(_components.exitButton.gameObject.activeSelf && !MiniGame.RaceComposable.HasActiveGame);
        _components.putAwayButton.gameObject.SetActive(!playerCharacter.isInGizmo && u.Gizmo.localInstance != null && !u.Gizmo.localInstance.isDestroyed && !GameStateManager.isPreviewMode);

        // Dash is usable on foot. Inside a gizmo it also needs a boost block and the player must
        // not be a passenger. During a race game it additionally needs an active race.
        bool showDashButton = (!_components.dashButtonCooldown.cooling) && (!playerCharacter.isInGizmo || (playerCharacter.GetGizmo().hasBoostBlock && !playerCharacter.isPassenger));
        if (MiniGame.RaceComposable.HasActiveGame) {
            showDashButton = showDashButton && MiniGame.RaceComposable.HasActiveRace;
        }
        float dashAlpha = showDashButton ? 1f : 0.5f;

        _components.dropButton.gameObject.SetActive(showDrop);

        // Alpha is written only when it changes, so CanvasHider is not called every frame.
        if (_components.dashButton.alpha != dashAlpha) {
            CanvasHider.SetAlpha(_components.dashButton, dashAlpha);
        }
        _components.dashButton.interactable = showDashButton;
        _components.dashButton.blocksRaycasts = showDashButton;

        // Jump follows the dash rule, but needs a jump block and has no race condition.
        bool showJumpButton = (!playerCharacter.isInGizmo) || (playerCharacter.GetGizmo().hasJumpBlock && !playerCharacter.isPassenger);
        float jumpAlpha = showJumpButton ? 1f : 0.5f;
        if (_components.jumpButton.alpha != jumpAlpha) {
            CanvasHider.SetAlpha(_components.jumpButton, jumpAlpha);
        }
        _components.jumpButton.interactable = showJumpButton;
        _components.jumpButton.blocksRaycasts = showJumpButton;
    }

    private void UpdateStates() {
		for (int i = 0; i < _enumCount; i++) {
            // Shifts current to previous and then clears current. A button that is still held must
            // call SetButton again to read as held.
            _deltaButtonStateMap[i] = _buttonStateMap[i];
            _buttonStateMap[i] = false;
        }
    }

    internal static bool GetButton(ControllerButtonType controllerButton) {
        if (_deltaButtonStateMap.Count == 0) {
            return false;
        }

        // Reads true while any source has set the flag since the last clear.
        return _buttonStateMap[(int)controllerButton];
    }

    internal static bool GetButtonDown(ControllerButtonType controllerButton) {
        if (_deltaButtonStateMap.Count == 0) {
            return false;
        }

        // Example: previous false, current true gives true. If the button is held over two cycles,
        // both are true and the result is false.
        return (!_deltaButtonStateMap[(int)controllerButton]) && (_buttonStateMap[(int)controllerButton]);
    }

    internal static bool GetButtonUp(ControllerButtonType controllerButton) {
        if (_deltaButtonStateMap.Count == 0) {
            return false;
        }

        // Example: previous true, current false gives true. This is the cycle after the last
        // SetButton(true).
        return (_deltaButtonStateMap[(int)controllerButton]) && (!_buttonStateMap[(int)controllerButton]);
    }

    internal static void SetButton(ControllerButtonType controllerButton, bool value) {
        // ORs with the stored value, so several buttons mapped to the same type cannot clear each
        // other. Any one of them pressing keeps the flag true.
        _buttonStateMap[(int)controllerButton] = _buttonStateMap[(int)controllerButton] || value;
    }
}
