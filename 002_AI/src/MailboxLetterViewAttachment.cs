/*
 * Fills a fixed row of attachment slots from a letter's attachments, giving each slot up to the
 * list's length an icon and quantity and blanking the rest. Icons fall back from the package's
 * first avatar item, to the marketplace icon lookup, to the inspector default sprite.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;
using EvviNex.TRoutines;

using Debug = UnityEngine.Debug;

internal class MailboxLetterViewAttachment : MonoBehaviour {
	[System.Serializable]
	private class Components {
		[SerializeField] internal Sprite defaultSprite;
		/// <summary>
		/// texts is indexed in parallel with images, so it needs at least as many entries.
		/// Attachments beyond the slot count are not shown.
		/// </summary>
		[SerializeField] internal Image[] images;
		[SerializeField] internal TextMeshProUGUI[] texts;
	}
	[SerializeField] private Components _components;

	internal void Populate(MailboxResponse.MailboxLetterData.Attachment[] attachments) {
		for (int i = 0; i < _components.images.Length; i++) {
			var image = _components.images[i];
			var exists = i < attachments.Length;
			image.enabled = exists;
			if (exists) {
				Sprite icon = null;
				if (attachments[i].package.AvatarItemLookups != null && attachments[i].package.AvatarItemLookups.Length > 0) {
					var lookup = attachments[i].package.AvatarItemLookups[0];
					if (lookup.DefaultVariant != null) {
						icon = lookup.DefaultVariant.rasterIcon;
					}
				}
				if (icon == null) {
					icon = SingleMonoBehaviour<MarketplaceController>.instance.marketplaceItemData.GetItemIcon(attachments[i].icon);
				}
				if (icon == null) {
					icon = _components.defaultSprite;
				}
				image.sprite = icon;
				_components.texts[i].text = attachments[i].package.Quantity.ToString();
			} else {
				_components.texts[i].text = string.Empty;
			}
		}
	}
}
