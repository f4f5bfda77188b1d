using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using EvviNex;

/// <summary>
/// A wrapper class for default raycast target.
/// </summary>
/// <remarks>
/// The unity Graphic.raycastTarget bool weirdly sets from your prefab - so if you want to set it differently later when your game is actually running,
/// you need a bool value to save this, and call set it if it ever differs from this (since typically that is how you want it and it is persistent between play space)
/// </remarks>
[RequireComponent(typeof(UnityEngine.UI.Graphic))]
public class DefaultRaycastTargetElement : UIBehaviour
{
	[SerializeField] bool				raycastTarget							= true;
	UnityEngine.UI.Graphic				graphic;
	UnityEngine.UI.Graphic				Graphic => this.GetComponentIfNull(ref graphic);

	/// <summary>
	/// Restores the value serialized on this component, not whatever the Graphic had at load.
	/// </summary>
	public void SetDefaultRaycastTarget()
	{
		if (Graphic != null)
			Graphic.raycastTarget = raycastTarget;
	}

	/// <summary>
	/// Leaves the stored default untouched, so SetDefaultRaycastTarget undoes this.
	/// </summary>
	public void SetRaycastTarget(bool isRaycastTarget)
	{
		if (Graphic != null)
			Graphic.raycastTarget = isRaycastTarget;
	}
}
