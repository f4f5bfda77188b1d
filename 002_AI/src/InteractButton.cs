/*
 * Drives the single interact prompt on the HUD. The static Set call sorts whatever object the
 * player is targeting into a Mode, and each Update maps that mode to one canvas group. In Passive
 * mode, the held object, the target and the local player's weapon also decide which group is used.
 * ShowStateObject sets the chosen group's alpha and zeroes every other group, invoking
 * _onSetAction when the shown group changes. Mode and siloObject are static, so Set works without
 * the instance and the instance picks up the change on its next frame. Each helper also sets the
 * controller button's alt status, which only SetFire can make true.
 */
using UnityEngine;
using UnityEngine.Events;
using NewtonVR;

public class InteractButton : SingleMonoBehaviour<InteractButton>
{
	[System.Serializable]
	private class Components
	{
		/// <summary>
		/// Not serialized: holds the group last passed to ShowStateObject, which compares against
		/// it to decide whether _onSetAction fires; it starts null.
		/// </summary>
		internal CanvasGroup active;
        [SerializeField] internal CanvasGroup customButton;
        [SerializeField] internal TMPro.TextMeshProUGUI customButtonTextLabel;
		[SerializeField] internal CanvasGroup idleButton;
        [SerializeField] internal CanvasGroup fireButton;
		[SerializeField] internal CanvasGroup pickupButton;
        [SerializeField] internal CanvasGroup joinButton;
        [SerializeField] internal CanvasGroup throwButton;
		[SerializeField] internal CanvasGroup placeButton;
		[SerializeField] internal CanvasGroup useButton;
        [SerializeField] internal CanvasGroup playerButton;
		[SerializeField] internal CanvasGroup driveButton;
        [SerializeField] internal CanvasGroup testDriveButton;
        [SerializeField] internal CanvasGroup rideButton;
        [SerializeField] internal CanvasGroup crossOut;
        [SerializeField] internal ControllerButton button;
	}

	[System.Serializable]
	private class Events
	{
		[SerializeField] internal UnityEvent onWeaponFire;
	}

    public enum Mode
    {
        Passive,
        TestDriving,
        Kiosk,
        PlayPortal,
        Player,
        Proxy,
        Driving,
        Riding,
        VendingMachine,
        OutpostPortal,
        LegendBoard,
        TimeTrial,
    }

    [SerializeField] private Components _components;
    [SerializeField] private Events _events;

    /// <summary>
    /// Written by Set and read every frame by UpdateState, so it persists until the next Set call.
    /// </summary>
    public static Mode mode = Mode.Passive;

	/// <summary>
	/// Both held-object properties read the NewtonVR player's right hand on each access, so they
	/// reflect the current grab without any caching here.
	/// </summary>
	public static GameObject heldObject { get { return NVRPlayer.Instance.RightHand.heldGo; } }
	public static bool heldObjectPlaceable { get { return NVRPlayer.Instance.RightHand.placeable; } }

	/// <summary>
	/// The object last passed to Set; null means nothing is targeted and Passive falls through to
	/// the fire or idle prompts.
	/// </summary>
	public static GameObject siloObject;
	private static AvatarProxy siloProxy;

    [SerializeField] private UnityEvent _onSetAction;

    protected override void Awake()
    {
        base.Awake();

        // Zeroes every prompt at startup; because active is already null, passing null does not
        // invoke _onSetAction.
        ShowStateObject(null);
    }

    private void Update()
	{
		UpdateState();
	}

	/// <summary>
	/// Components are tested in a fixed order and the first match wins, so an object carrying both
	/// a KioskBlock and a PlayerCharacter becomes Kiosk, not Player.
	/// </summary>
	public static void Set(GameObject gameObject)
	{
		siloObject = gameObject;
		// Reset first so a null argument, or an object that matches nothing, leaves the mode at
		// Passive.
		mode = Mode.Passive;

        if( gameObject != null ) {
            if( gameObject.GetComponent<GizmoDemoBlock>() ) {
                mode = Mode.TestDriving;
            } else if( gameObject.GetComponent<AvatarProxy>() ) {
                mode = Mode.Proxy;
            } else if( gameObject.GetComponent<QuickPlayPortalBlock>() ) {
                mode = Mode.PlayPortal;
            } else if( gameObject.GetComponent<KioskBlock>() ) {
                // A kiosk whose voxel type is the race mini game is shown as a time trial "START"
                // prompt instead of the plain use prompt.
                if( gameObject.GetComponent<KioskBlock>().voxelType == VoxelType.raceMiniGameKiosk ) {
                    mode = Mode.TimeTrial;
                } else {
                    mode = Mode.Kiosk;
                }
            } else if( gameObject.GetComponent<LeaderboardLegends>() ) {
                mode = Mode.LegendBoard;
            } else if( gameObject.GetComponent<CommonsPortalBlock>() || gameObject.GetComponent<OutpostPortalBlock>() || gameObject.GetComponent<GameModePortalBlock>() ) {
                mode = Mode.OutpostPortal;
            } else if( gameObject.GetComponent<PlayerCharacter>() != null ) {
                mode = Mode.Player;
            } else {
                // Last resort: the gizmo is looked up from the object's transform, and if there is
                // no gizmo or the logged-in user cannot grab it, the mode stays Passive.
                var gizmo = siloObject == null ? null : u.Gizmo.Get(siloObject.transform);
                if( gizmo && gizmo.CanGrab(LoginManager.ugid) ) {
                    mode = (gizmo.CanGrabAsDriver(LoginManager.ugid) ? Mode.Driving : Mode.Riding);
                }
            }
        }
    }

	private void UpdateState()
	{
		// Runs every frame; most helpers guard with CanvasHider.IsActiveSelf, so ShowStateObject
		// is not re-applied while their group is already shown.
		switch( mode ) {
			case Mode.TimeTrial: {
				SetCustom("START");
				break;
			}
			case Mode.Kiosk:
			case Mode.PlayPortal:
			case Mode.OutpostPortal:
			case Mode.LegendBoard: {
				SetUse();
				break;
			}
			case Mode.Player:
			case Mode.Proxy: {
				SetPlayer();
				break;
			}
			case Mode.Driving: {
				SetDrive();
				break;
			}
			case Mode.TestDriving: {
				SetTestDrive();
				break;
			}
			case Mode.Riding: {
				SetRide();
				break;
			}
			// Passive priority is: placeable held object, then any held object, then a targeted
			// object, then an armed local player, then idle; holding a non-placeable object while
			// aiming at something shows Throw, not Pickup.
			case Mode.Passive:
			default: {
				if( heldObjectPlaceable ) {
					SetPlace();
                } else if( heldObject != null ) {
					SetThrow();
				} else if( siloObject != null ) {
					SetPickup();
                } else if( (PlayerCharacter.localInstance != null) && PlayerCharacter.localInstance.hasWeapon ) {
                    SetFire();
				} else {
					SetPassive();
				}

				break;
			}
		}
	}

    /// <summary>
    /// With a null group every listed group goes to 0, and the event still fires only if something
    /// had been active.
    /// </summary>
    private void ShowStateObject(CanvasGroup canvasGroup, float alpha = 1f)
    {
        if( canvasGroup != _components.active ) {
            _onSetAction.Invoke();
        }

		_components.active = canvasGroup;

        CanvasHider.SetAlpha(_components.idleButton, canvasGroup == _components.idleButton ? alpha : 0.0f);
        CanvasHider.SetAlpha(_components.fireButton, canvasGroup == _components.fireButton ? alpha : 0.0f);

		CanvasHider.SetAlpha(_components.pickupButton, canvasGroup == _components.pickupButton ? alpha : 0.0f);
        CanvasHider.SetAlpha(_components.joinButton, canvasGroup == _components.joinButton ? alpha : 0.0f);
		CanvasHider.SetAlpha(_components.throwButton, canvasGroup == _components.throwButton ? alpha : 0.0f);
		CanvasHider.SetAlpha(_components.placeButton, canvasGroup == _components.placeButton ? alpha : 0.0f);

        CanvasHider.SetAlpha(_components.useButton, canvasGroup == _components.useButton ? alpha : 0.0f);
        CanvasHider.SetAlpha(_components.driveButton, canvasGroup == _components.driveButton ? alpha : 0.0f);
        CanvasHider.SetAlpha(_components.testDriveButton, canvasGroup == _components.testDriveButton ? alpha : 0.0f);
        CanvasHider.SetAlpha(_components.rideButton, canvasGroup == _components.rideButton ? alpha : 0.0f);

		// crossOut is part of the set so it is cleared whenever any state other than the keep-away
		// throw is shown.
		CanvasHider.SetAlpha(_components.crossOut, canvasGroup == _components.crossOut ? alpha : 0.0f);
        CanvasHider.SetAlpha(_components.playerButton, canvasGroup == _components.playerButton ? alpha : 0.0f);
        CanvasHider.SetAlpha(_components.customButton, canvasGroup == _components.customButton ? alpha : 0.0f);
    }

    private void SetPassive()
	{
        if( !CanvasHider.IsActiveSelf(_components.idleButton) ) {
            ShowStateObject(_components.idleButton);
		}

		_components.button.SetAltStatus(false);
	}

	private void SetThrow()
	{
        // The keep-away branch has no guard and runs every frame. It shows throw at half alpha and
        // then puts crossOut back to 1 after ShowStateObject has zeroed it, so this order is
        // required. _onSetAction still fires only on the first frame, because active is unchanged
        // afterwards.
        if( PlayerCharacter.localInstance && PlayerCharacter.localInstance.HasKeepAway() ) {
			ShowStateObject(_components.throwButton, 0.5f);
            CanvasHider.SetAlpha(_components.crossOut, 1f);
        } else if( !CanvasHider.IsActiveSelf(_components.throwButton) ) {
            ShowStateObject(_components.throwButton);
		}

		_components.button.SetAltStatus(false);
	}

	private void SetPlace()
	{
        // No guard here, so the place group is re-applied every frame; the event fires only when
        // switching into it.
        ShowStateObject(_components.placeButton);
		_components.button.SetAltStatus(false);
	}

    private void SetFire() {
        if( !CanvasHider.IsActiveSelf(_components.fireButton) ) {
            // A null current weapon makes the comparison false, so the prompt then shows at full
            // alpha; an empty weapon halves it.
            ShowStateObject(_components.fireButton, PlayerCharacter.localInstance.CurrentWeaponSafe?.shotsLeft == 0 ? 0.5f : 1f);
        }

        _components.button.SetAltStatus(PlayerCharacter.localInstance != null && PlayerCharacter.localInstance.hasWeapon);
    }

	private void SetJoin()
	{
        if( !CanvasHider.IsActiveSelf(_components.joinButton) ) {
            ShowStateObject(_components.joinButton);
		}

		_components.button.SetAltStatus(false);
	}

	private void SetPickup()
	{
        if( !CanvasHider.IsActiveSelf(_components.pickupButton) ) {
            ShowStateObject(_components.pickupButton);
		}

		_components.button.SetAltStatus(false);
	}

	private void SetUse()
	{
        if( !CanvasHider.IsActiveSelf(_components.useButton) ) {
            ShowStateObject(_components.useButton);
		}

		_components.button.SetAltStatus(false);
	}

    private void SetCustom(string text)
    {
        if (!CanvasHider.IsActiveSelf(_components.customButton)) {
            ShowStateObject(_components.customButton);
        }

        // The label is rewritten every frame, even while the custom group is already showing.
        _components.customButtonTextLabel.text = text;

        _components.button.SetAltStatus(false);
    }

    private void SetPlayer()
	{
        if( !CanvasHider.IsActiveSelf(_components.playerButton) ) {
            ShowStateObject(_components.playerButton);
		}

		_components.button.SetAltStatus(false);
	}

	private void SetDrive()
	{
        if( !CanvasHider.IsActiveSelf(_components.driveButton) ) {
            ShowStateObject(_components.driveButton);
		}

		_components.button.SetAltStatus(false);
	}

    private void SetTestDrive()
    {
        if( !CanvasHider.IsActiveSelf(_components.testDriveButton) ) {
            ShowStateObject(_components.testDriveButton);
        }

        _components.button.SetAltStatus(false);
    }

    private void SetRide()
	{
        if( !CanvasHider.IsActiveSelf(_components.rideButton) ) {
            ShowStateObject(_components.rideButton);
		}

        _components.button.SetAltStatus(false);
	}

    /// <summary>
    /// Relays a weapon fire to the serialized onWeaponFire event.
    /// </summary>
    internal void OnWeaponFire()
    {
        _events.onWeaponFire.Invoke();
    }
}
