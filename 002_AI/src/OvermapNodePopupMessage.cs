/*
 * Shows an overmap node popup with one of two text sections, primary or secondary. When the popup
 * is enabled, exactly one section's parent is active, chosen by a flag. When it is disabled, both
 * sections are hidden. Header and body text are set through write-only properties, which do
 * nothing when their text field is unassigned. The primary body field is also exposed so callers
 * can reach it directly.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using EvviNex;

public class OvermapNodePopupMessage : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI primaryHeaderText = null;
	[SerializeField] private TextMeshProUGUI primaryBodyText = null;
	[SerializeField] private TextMeshProUGUI secondaryHeaderText = null;
	[SerializeField] private TextMeshProUGUI secondaryBodyText = null;
	[SerializeField] private Transform primaryTextParent = null;
	[SerializeField] private Transform secondaryTextParent = null;

	public TextMeshProUGUI PrimaryBodyText { get => primaryBodyText; }
	public string PrimaryHeaderMessage { set => primaryHeaderText?.SetText(value); }
	public string PrimaryBodyMessage { set => primaryBodyText?.SetText(value); }
	public string SecondaryHeaderMessage { set => secondaryHeaderText?.SetText(value); }
	public string SecondaryBodyMessage { set => secondaryBodyText?.SetText(value); }

	public void EnablePopupMessage(bool enabled, bool isPrimaryMessage)
	{
		if (gameObject != null)
		{
			gameObject.SetActive(enabled);
		}

		// For example, EnablePopupMessage(true, false) shows only the secondary section, while
		// passing false first hides both sections whatever the second argument is.
		if (enabled)
		{
			EnablePrimaryTextMessage(isPrimaryMessage);
			EnableSecondaryTextMessage(isPrimaryMessage == false);
		}
		else
		{
			EnablePrimaryTextMessage(enabled);
			EnableSecondaryTextMessage(enabled);
		}

		
	}

	public void EnablePrimaryTextMessage(bool enabled)
	{
		if (primaryTextParent != null)
		{
			primaryTextParent?.SetActive(enabled);
		}
	}

	public void EnableSecondaryTextMessage(bool enabled)
	{
		if (secondaryTextParent != null)
		{
			secondaryTextParent?.SetActive(enabled);
		}
	}
}
