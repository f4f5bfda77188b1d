/*
 * Shows the header for one gizmo tier: its sprite, and a "reach level" message while the player's
 * level is below the unlock level. When the tier is unlocked, the message and locked background
 * are hidden and the height is set from the number of slot rows.
 */
using TMPro;
using EvviNex;
using EvviNex.TRoutines;
using EvviNex.UI;
using UnityEngine;
using UnityEngine.UI;

public class InventoryGizmoStatsTierPanel : BellaRenUIBaseBehaviour
{
	[SerializeField]
	private Image tierImage = null;

	[SerializeField]
	private TextMeshProUGUI text = null;

	[SerializeField]
	private GameObject _lockedBackground = null;

	[SerializeField]
	private TextMeshProUGUI headerText = null;

	[SerializeField]
	private Transform slotElementParentTransform = null;

	private const string defaultMessage = "Reach Level XX To Unlock";

	public int LockedHeight = 300;
	public int UnlockedHeight = 570;
	public int Tier;
	private int levelToUnlock;
	private int columnHeightMultiplier = 400;

	public Transform SlotElementParentTransform =>
		slotElementParentTransform;

	public int LevelToUnlock
	{
		get
		{
			return levelToUnlock;
		}
		set
		{
			// For example, a value of 10 gives "Reach Level 10 To Unlock".
			text?.SetText(string.Format(defaultMessage.Replace("XX", "{0}"), value.ToString()));
			levelToUnlock = value;
		}
	}

	public void ProcessIfTierUnlocked()
	{
		var isUnlocked = InventoryManager.PlayerCurrentLevel >= LevelToUnlock;
		UnlockTier(isUnlocked);
	}

	private void UnlockTier(bool isUnlocked)
	{
		text?.gameObject.SetActive(!isUnlocked);
		_lockedBackground.gameObject.SetActive(!isUnlocked);
		// If the tier is unlocked but has no slots, it uses UnlockedHeight (570); a locked tier
		// uses LockedHeight (300).
		var targetHeight = isUnlocked ? UnlockedHeight : LockedHeight;

		var gridLayout = GetComponentInChildren<GridLayoutGroup>(true);

		// Calculate height dynamically
		if (gridLayout != null && isUnlocked && gridLayout.transform.childCount > 0)
		{
			float count = gridLayout.transform.GetComponentsInChildren<InventorySlotElement>().Length;

			float constraintCount = gridLayout.constraintCount;
			// Height is the number of rows times 400. For example, 7 slots with a constraint of 3
			// give 3 rows, which is 1200.
			var row = Mathf.CeilToInt((count / constraintCount));
			targetHeight = row * columnHeightMultiplier;
		}

		var layoutElement = GetComponent<LayoutElement>();
		if (layoutElement != null)
		{
			// Sets both the min and preferred height so the parent layout uses this height.
			layoutElement.minHeight = targetHeight;
			layoutElement.preferredHeight = targetHeight;
		}
		RectTransform.SetHeight(targetHeight);
	}

	public void UpdateTierImage(Sprite sprite)
	{
		if (tierImage != null)
		{
			tierImage.sprite = sprite;
		}
		headerText.text = "";
	}
}
