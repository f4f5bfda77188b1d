/*
 * A phone contact row showing an icon, a name and a number, with a toggle that shows or hides a
 * selection overlay.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PhoneContactListItem : MonoBehaviour
{
	[SerializeField]
	private Components _components = default(Components);

	internal bool selected;

	public void UE_ToggleSelect()
	{
		SetSelectionState(!selected);
	}

	internal void Populate(string name, string number)
	{
		_components.nameText.text = name;
		_components.numberText.text = number;
	}

	/// <summary>
	/// Copies the icon, name and number from another row. Its private fields can be read because
	/// both rows are the same class.
	/// </summary>
	internal void Populate(PhoneContactListItem phoneContactListItem)
	{
		_components.iconImage.sprite = phoneContactListItem._components.iconImage.sprite;
		_components.nameText.text = phoneContactListItem._components.nameText.text;
		_components.numberText.text = phoneContactListItem._components.numberText.text;
	}

	internal void TryInvite()
	{
	}

	internal void SetSelectionState(bool value)
	{
		selected = value;
		// The overlay follows the flag whenever it is set, including calls to SetSelectionState
		// from outside.
		_components.selectionGameObject.SetActive(selected);
	}

	[System.Serializable]
	private struct Components
	{
		[SerializeField]
		internal Image iconImage;

		[SerializeField]
		internal TextMeshProUGUI nameText;

		[SerializeField]
		internal TextMeshProUGUI numberText;

		[SerializeField]
		internal GameObject selectionGameObject;
	}
}
