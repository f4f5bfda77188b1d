/*
 * Shows how much of the construction block budget is left, as a "remaining / max" label and a fill
 * meter. It also tints the meter and its outline by how close the count is to the limit. OnEnable
 * reads the maximum and the local player's ugid. Update then polls the current count every frame,
 * using the per-player count when building an outpost. The property setters redraw the label and
 * meter only when a value actually changes, while the colours are reapplied on every frame.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class BlockCountController : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI blockCountLabel;
	
	[SerializeField]
	private MeterFill blockCountMeter;

	[SerializeField]
	private Graphic meterGraphic;

	[SerializeField]
	private Graphic outlineGraphic;

	[SerializeField]
	private ColorSet _safeColors;

	[SerializeField]
	private ColorSet _lowColors;

	[SerializeField]
	private ColorSet _emptyColors;

	private int m_currentBlockCount;
	private int m_maxBlockCount;
	/// <summary>
	/// Stays -1 when no local player exists at enable time.
	/// </summary>
	private int playerUgid = -1;

	public int currentBlockCount {
		get {
			return m_currentBlockCount;
		}
		set {
			// Because Update assigns this every frame, the early return keeps the label and meter
			// from being rewritten when the count has not moved.
			if (value == m_currentBlockCount) {
				return;
			}
			
			m_currentBlockCount = value;

			UpdateBlockCount();
		}
	}

	public int maxBlockCount {
		get {
			return m_maxBlockCount;
		}
		set {
			if (value == m_maxBlockCount) {
				return;
			}
			
			m_maxBlockCount = value;

			UpdateBlockCount();
		}
	}

	private void Update() {
		// Without a label nothing is polled, so the count, meter and colours all stay as they
		// were.
		if (blockCountLabel == null) {
			return;
		}

		currentBlockCount = (GameStateManager.IsBuildOutpost)
			? ConstructionManager.GetCostedBlockCountByUgid(playerUgid)
			: ConstructionManager.GetCostedBlockCount();
		
		// Warning covers the last 19 units before the limit: with max 200, counts 181 to 199 get
		// the low colours, and 200 or more get the empty colours, since empty is checked first.
		bool isWarning = currentBlockCount > (maxBlockCount - 20);
		bool isEmpty = currentBlockCount >= maxBlockCount;
		if (isWarning || isEmpty) {
			var infoToUse = isEmpty ? _emptyColors : _lowColors;

			infoToUse.Apply(meterGraphic, outlineGraphic);
		} else {
			_safeColors.Apply(meterGraphic, outlineGraphic);
		}
		
	}

	private void OnEnable() {
		maxBlockCount = ConstructionManager.GetMaxBlockCost();
		playerUgid = PlayerCharacter.localInstance
			         ? PlayerCharacter.localInstance.GetUgid()
			         : -1;
	}

	private void UpdateBlockCount() {
		if (blockCountLabel != null) {
			// Shows what is left rather than what is used: current 150 and max 200 gives "50 /
			// 200". Going over the max makes the first number negative.
			blockCountLabel.text = string.Format("{0} / {1}", (maxBlockCount - currentBlockCount), maxBlockCount);
		}

		// A zero max is skipped to avoid dividing by zero. The fill is the remaining fraction, so
		// 150 of 200 gives 0.25.
		if (blockCountMeter != null && maxBlockCount != 0) {
			blockCountMeter.SetMeter(1f - ((float) currentBlockCount / maxBlockCount));
		}
	}
	
	#region Nested Types

	[System.Serializable]
	private class ColorSet {
		[SerializeField]
		internal Color meterColor;

		[SerializeField]
		internal Color outlineColor;

		/// <summary>
		/// Writes both colours, so both graphics must be assigned.
		/// </summary>
		internal void Apply(Graphic meter, Graphic outline) {
			meter.color = meterColor;
			outline.color = outlineColor;
		}
	}
	
	#endregion
}
