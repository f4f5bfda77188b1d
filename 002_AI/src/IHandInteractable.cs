/*
 * Interface for objects that can be checked, grabbed as a GameObject, then dropped or thrown.
 */
using UnityEngine;

public interface IHandInteractable
{
	bool CanInteract(bool hasWeapon, IHandInteractable currentlyHolding);
	GameObject Grabbed();
	void Dropped(bool thrown);
}
