/*
 * Drives the in-match gadget tray for the local player. It shows or hides itself from match state
 * and flips its horizontal anchor side. Each frame it shows the swap and ammo widgets only when
 * the player can hold a gun. It tracks which loadout gadget is current, cycles through the loadout
 * with the swap buttons and equips the result. It also draws ammo with low-ammo events.
 * RefreshForContext clears currentGadgetRecord, GetCurrentWeapon picks it again lazily, and
 * EquipCurrentWeapon records it as lastEquippedGadgetRecord, so a refresh returns to the last
 * equipped gadget when the loadout still holds it.
 */
namespace MiniGame
{
	using System;


	using UnityEngine;
	using UnityEngine.Events;
	using UnityEngine.UI;

	using TMPro;

	sealed class GadgetLoadoutTray : SingleMonoBehaviourAuto<GadgetLoadoutTray>
	{
		#region Methods

		#region Private

		GadgetRecord[] currentGadgetLoadout => InventoryManager.CurrentGadgetLoadout;
        
		/// <summary>
		/// &amp;&amp; binds tighter than ||, so the PvP and race clauses are each a pair,
		/// (IsPvPOutpost &amp;&amp; SessionIsActive) or (HasActiveGame &amp;&amp; race enabled);
		/// any clause counts only while not restarting.
		/// </summary>
		bool isInBattle => ((GameStateManager.isInActiveMatch || GameStateManager.isPreviewMode || (GameStateManager.IsPvPOutpost && BackyardBrawlMiniGame.SessionIsActive || RaceComposable.HasActiveGame && MiniGameS<QuickMatchRace>.instance.enabled)) && !GameStateManager.isRestarting);

		#endregion

		#region Internal

		void Update()
		{
			UpdateUse();
		}


		internal void RefreshForContext()
		{
            // Clearing the record makes the next GetCurrentWeapon choose again from the current
            // loadout.
            _data.currentGadgetRecord = null;
			// In a PvP outpost visibility follows the brawl session alone, ignoring the restart
			// check inside isInBattle.
			if(GameStateManager.IsPvPOutpost)
			{
				gameObject.SetActive(BackyardBrawlMiniGame.SessionIsActive);
			}
			else
			{
				gameObject.SetActive(isInBattle);
			}

			RectTransform rT = (RectTransform)transform;
			Vector2 anchoredPosition = rT.anchoredPosition;
			// Keeps the distance but sets the sign, e.g. x = -200 becomes 200 in battle and stays
			// -200 outside it.
			anchoredPosition.x = Mathf.Abs(anchoredPosition.x) * (isInBattle ? 1f : -1f);
			rT.anchoredPosition = anchoredPosition;
		}


		/// <summary>
		/// Manage UI state based on local player's state, can be very bad if player's don't have or unmount gun first but I don't have time to retroactively patch event machine
		/// </summary>
		internal void UpdateUse()
		{
			var player = PlayerCharacter.localInstance;
			// No player gives false, a player on foot gives true, and a driving player gives true
			// only when the gizmo has a gun mount.
			var inMech = player != null && (player.isDriving ? player.GetGizmo().HasGunMount() : true);

			_components.swapLeft.SetActive(inMech);
			_components.swapRight.SetActive(inMech);
			_components.noMount.SetActive(!inMech);

			_components.chargeUpGraphicRectTransform.gameObject.SetActive(inMech);
			_components.resourcesContainer.gameObject.SetActive(inMech);
			_components.weaponImage.gameObject.SetActive(inMech);
		}


		internal void WeaponReloaded()
		{
			_events.onWeaponReloaded.Invoke();
		}


		internal GadgetRecord GetCurrentWeapon()
		{
			if (_data.currentGadgetRecord == null)
			{
                // Defaults to the first gadget, so the loadout must hold at least one entry or
                // this indexing throws.
                _data.currentGadgetRecord = currentGadgetLoadout[0];

                // Starts at 1 because slot 0 is already the default; a last-equipped gadget still
                // in the loadout wins over it.
                for (int i = 1; i < currentGadgetLoadout.Length; i++)
                {
                    if (_data.lastEquippedGadgetRecord == currentGadgetLoadout[i])
                    {
                        _data.currentGadgetRecord = _data.lastEquippedGadgetRecord;
                        break;
                    }
                }
			}

			return _data.currentGadgetRecord;
		}


		/// <summary>
		/// NOTE: This is called when the player's instance has been assigned (i.e. when it is possible to equip a gun for the local player)
		/// - (hence the hook in the player's Start)
		/// </summary>
		internal void EquipCurrentWeapon()
		{
			// Without a local player nothing is equipped and lastEquippedGadgetRecord stays
			// unchanged.
			if (PlayerCharacter.localInstance == null) return;

			// Recording the choice here lets a later RefreshForContext and GetCurrentWeapon return
			// to the same gadget.
			_data.lastEquippedGadgetRecord = GetCurrentWeapon();

			_components.weaponImage.sprite = _data.lastEquippedGadgetRecord.GadgetSprite;

			if (PlayerCharacter.localInstance.isDriving)
			{
				PlayerCharacter.localInstance.GetGizmo()?.SetupGunMounts(); // this takes care of equipping
			}
			else // KNOWN ISSUE: Player can spawn into some other area like Resort (passive space)
			{
				// In a passive space the player gets fists instead of the chosen gadget, though
				// the tray image still shows the gadget.
				if (!GameStateManager.IsPassiveSpace)
				{
					PlayerCharacter.localInstance.CmdSetWeapon(_data.lastEquippedGadgetRecord);
				}
				else
				{
					PlayerCharacter.localInstance.CmdSetWeapon((WeaponId)WeaponFamily.Fists);
				}
			}
		}


		public void PopulateAmmunition(int currentAmmoCount, int totalAmmoCount)
		{
			// An empty weapon is drawn at half alpha.
			_components.weaponImage.color = currentAmmoCount == 0 ? new Color(1f, 1f, 1f, .5f) : Color.white;
			// The fraction fills the charge graphic, e.g. 3 of 20 rounds gives 0.15.
			float fillAmount = (float)currentAmmoCount / totalAmmoCount;

			_components.chargeUpGraphicFillImage.fillAmount = fillAmount;

			_components.resourcesText.text = currentAmmoCount != 0 ? currentAmmoCount.ToString() : "EMPTY";

			// Low means under 20 percent, e.g. 3/20 = 0.15 is low and 4/20 = 0.2 is not.
			bool isLowAmmo = ((float)currentAmmoCount / totalAmmoCount) < .2f;
			// _data.lowAmmo holds the last reported state, so each event fires once per crossing
			// and not on every call.
			if (isLowAmmo && !_data.lowAmmo)
			{
				_data.lowAmmo = true;
				_events.onLowAmmo.Invoke();
			}
			else if (!isLowAmmo && _data.lowAmmo)
			{
				_data.lowAmmo = false;
				_events.onSufficientAmmo.Invoke();
			}
		}


		#region Swering

		void Swap(bool right)
		{
			// With no current record, the swap equips slot 0 without stepping in either direction.
			int index = 0;
			if (_data.currentGadgetRecord != null)
			{
                // Finds the slot of the current record; with duplicates the last match is used.
                for (int i = 0; i < currentGadgetLoadout.Length; i++)
                {
                    if (_data.currentGadgetRecord == currentGadgetLoadout[i])
                    {
                        index = i;
                    }
                }
				if (right)
				{
					index++;
					// Wraps around, e.g. with 3 gadgets a right swap from index 2 goes to 0, and a
					// left swap from 0 goes to 2.
					if (index > currentGadgetLoadout.Length - 1)
					{
						index = 0;
					}
				}
				else
				{
					index--;
					if (index < 0)
					{
						index = currentGadgetLoadout.Length - 1;
					}
				}
			}

            _data.currentGadgetRecord = currentGadgetLoadout[index];
			// Equipping also updates lastEquippedGadgetRecord and the tray image.
			EquipCurrentWeapon();
		}
	
		#region UIEvent

		public void UE_SwapRight() => Swap(true);


		public void UE_SwapLeft() => Swap(false);

		#endregion

		#endregion

		#endregion

		#endregion

		#region Datatypes

		#region Nested

		[Serializable]
		class Components
		{
			#region Statics

			#region Inspector

			[SerializeField]
			internal Image weaponImage;

			[SerializeField]
			internal GameObject noMount;
			[SerializeField]
			internal GameObject swapLeft;
			[SerializeField]
			internal GameObject swapRight;

			[SerializeField]
			internal TextMeshProUGUI resourcesText;
			[SerializeField]
			internal RectTransform resourcesContainer;

			[SerializeField]
			internal RectTransform chargeUpGraphicRectTransform;
			[SerializeField]
			internal Image chargeUpGraphicFillImage;
			#endregion

			#endregion
		}


		[Serializable]
		class Data
		{
			/// <summary>
			/// Set only by EquipCurrentWeapon; GetCurrentWeapon prefers it when choosing after a
			/// reset.
			/// </summary>
			internal GadgetRecord lastEquippedGadgetRecord;

            internal GadgetRecord currentGadgetRecord;

			#region Statics

			#region Inspector

			[SerializeField]
			internal float chargeUpGraphicSquareSize = 140f;

			#endregion

			#endregion

			#region Instance

			/// <summary>
			/// Last low-ammo state sent to the events, compared in PopulateAmmunition to detect
			/// transitions.
			/// </summary>
			internal bool lowAmmo;

			#endregion
		}


		[Serializable]
		class Events
		{
			#region Statics

			#region Inspector

            [SerializeField]
			internal UnityEvent onLowAmmo;
			[SerializeField]
			internal UnityEvent onSufficientAmmo;

            [SerializeField]
            internal UnityEvent onWeaponReloaded;

			#endregion

			#endregion
		}

		#endregion

		#endregion

		#region Properties

		#region Serialized

		#region Components

		[SerializeField]
		Components _components = null;

		#endregion

		#region Data

		[SerializeField]
		Data _data = new Data();

		#endregion

		#region Events

		[SerializeField]
		Events _events = null;

		#endregion

		#endregion

		#endregion
	}
}
