using System;

public enum SelectionActionType
{
	none,
	copy,
	move,
	clear,
	rotate
}
public enum GadgetColliderType
{
	BoxCollider,
	SphereCollider,
	CapsuleCollider
}

/// <summary>
/// Explosion type matches index in vfx_explosions prefab
/// </summary>
public enum ExplosionType
{
	explosion = 0,
	ice,
	fire
}

/// <summary>
/// Used to display Graphics matching the ammo type
/// </summary>
[Serializable]
public struct ImageGroup
{
	public UnityEngine.UI.Graphic[] graphics;
	/// <summary>
	/// Key naming the color to look up for these graphics; baseColor holds a fallback color.
	/// </summary>
	public string colorKey;
	public UnityEngine.Color baseColor;
}

/// <summary>
/// All UI Views that are used for the loadout view panel
/// </summary>
public interface IInventoryView
{
	void EnableCanvasGroup(bool enabled);

	void EnableLoadoutView(bool enabled);

	void EnableLoadoutViewCanvasGroup(bool enabled);

	/// <summary>
	/// Updates UI Info
	/// </summary>
	void UpdateView(bool forceViewUpdate, Action onComplete = null);
	void EnableInfoPanel(bool enabled);

	/// <summary>
	/// Clean up the UI Info 
	/// </summary>
	void Cleanup();

	void Hide(Action onHide = null);
}

public enum GadgetState
{
	HIDDEN,
	LOCKED,
	UNLOCKED,
	OWNED
}
