/*
 * Tracks one costume rental and one gadget rental against Unity's real time since startup, keeping
 * the replaced item alongside the rented one. A TryRent call succeeds only while its slot is
 * empty, and sets the end 600 seconds ahead. RefreshRentals, which both time-left getters call,
 * clears a slot once its end time has passed.
 */
using System;

/// <summary>
/// A simple testing script for temporary costume rental
/// </summary>
public class RentalManager : SingleMonoBehaviour<RentalManager>
{
	/// <summary>
	/// -1 marks no rental. Real time is never negative, so RefreshRentals clears such a slot on
	/// every call.
	/// </summary>
	float costumeRentalEnd = -1f;
	float gadgetRentalEnd = -1f;
	private const float costumeRentalPeriod = 600f;
	private const float gadgetRentalPeriod = 600f;
	private AvatarOutfitData savedOutfit;
	private AvatarOutfitData rentalOutfit;
	private GadgetItemData savedGadget;
	private GadgetItemData rentalGadget;

	// Properties
	public string RoleplaySetRentalTimeLeft
	{
		get
		{
			var timeSpan = System.TimeSpan.FromSeconds(this.GetRoleplaySetRentalTimeLeft());
			// Only minutes and seconds are shown: 125.4 seconds gives "02:05".
			return string.Format("{0:D2}:{1:D2}", timeSpan.Minutes, timeSpan.Seconds);
		}
	}
	public string GadgetRentalTimeLeft
	{
		get
		{
			var timeSpan = System.TimeSpan.FromSeconds(this.GetGadgetRentalTimeLeft());
			return string.Format("{0:D2}:{1:D2}", timeSpan.Minutes, timeSpan.Seconds);
		}
	}

	public void RefreshRentals()
	{
		if (UnityEngine.Time.realtimeSinceStartup >= costumeRentalEnd)
		{
			costumeRentalEnd = -1f;
			savedOutfit = null;
			rentalOutfit = null;
		}
		if (UnityEngine.Time.realtimeSinceStartup >= gadgetRentalEnd)
		{
			gadgetRentalEnd = -1f;
			savedGadget = null;
			rentalGadget = null;
		}
	}
	public bool TryRentRoleplaySet(AvatarOutfitData _currentOutfit, AvatarOutfitData _rentalOutfit)
	{
		// An expired rental still blocks this call until RefreshRentals or a time-left getter has
		// cleared it.
		if (this.savedOutfit != null)
		{
			return false;
		}
		this.savedOutfit = _currentOutfit;
		this.rentalOutfit = _rentalOutfit;
		this.costumeRentalEnd = UnityEngine.Time.realtimeSinceStartup + 600f;
		return true;
	}
	public bool TryRentGadget(GadgetItemData _currentGadget, GadgetItemData _rentalGadget)
	{
		if (this.savedGadget != null)
		{
			return false;
		}
		this.savedGadget = _currentGadget;
		this.rentalGadget = _rentalGadget;
		this.gadgetRentalEnd = UnityEngine.Time.realtimeSinceStartup + 600f;
		return true;
	}
	public float GetRoleplaySetRentalTimeLeft()
	{
		RefreshRentals();

		if (this.savedOutfit == null)
		{
			return 0f;
		}
		return this.costumeRentalEnd - UnityEngine.Time.realtimeSinceStartup;
	}
	public float GetGadgetRentalTimeLeft()
	{
		RefreshRentals();

		if (this.savedGadget == null)
		{
			return 0f;
		}
		return this.gadgetRentalEnd - UnityEngine.Time.realtimeSinceStartup;
	}
}
