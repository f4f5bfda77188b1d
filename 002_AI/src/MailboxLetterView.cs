/*
 * Shows one mailbox letter in full and keeps the rest of the mailbox in step. Populate fills the
 * subject, the rich-text body from ParseMarkup, the attachment strip, the banner and the buttons,
 * then marks the letter read and refreshes the unread display. It asks the owning Mailbox for the
 * neighbouring letters and stores them in Components, so the move handlers just repopulate with
 * them. Finished banner downloads are cached by URL, and activeBannerUrl stops a late download
 * from replacing the banner of a letter shown afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using EvviNex.TRoutines;

using Debug = UnityEngine.Debug;

// the full view
internal class MailboxLetterView : MonoBehaviour {

	private TRoutine correctLayoutGroupOnDelayTRoutine = TRoutine.Null;



	[Serializable]
	private class Components {
		[SerializeField] internal Image banner;
		[SerializeField] internal TextMeshProUGUI subjectText;
		[SerializeField] internal TextMeshProUGUI bodyText;
		[SerializeField] internal MailboxLetterViewAttachment attachments;
		[SerializeField] internal GameObject moveRight;
		[SerializeField] internal GameObject moveLeft;
		[SerializeField] internal GameObject saveButton;
		[SerializeField] internal GameObject unsaveButton;
		[SerializeField] internal GameObject delete;
		[SerializeField] internal GameObject social;
		[SerializeField] internal GameObject content;
		[SerializeField] internal ScrollRect scrollRect;
		internal MailboxLetter current;
		internal MailboxLetter next;
		internal MailboxLetter previous;
		internal Mailbox mailbox;
		internal Dictionary<string, Sprite> images = new Dictionary<string, Sprite>();
		/// <summary>
		/// Populate resets this before setting a new header, and SetHeaderImage writes it before
		/// any download starts. A download that finishes for an earlier letter therefore no longer
		/// matches and is only cached.
		/// </summary>
		internal string activeBannerUrl;
	}
	[SerializeField] private Components _components;

	[SerializeField] private bool _decodeHTML;



	internal void Populate(MailboxLetter mailboxLetter, Mailbox mailbox) {
		gameObject.SetActive(true);
		_components.content.SetActive(false);
		// Save is offered only for an unsaved letter and only when the saved mailbox has room for
		// one more. Delete is hidden for saved letters.
		_components.saveButton.SetActive(!mailboxLetter.data.saved && SingleWindow<MailboxManager>.instance.RoomToSave(1));
		_components.unsaveButton.SetActive(mailboxLetter.data.saved);
		_components.delete.SetActive(!mailboxLetter.data.saved);
		_components.current = mailboxLetter;
		_components.mailbox = mailbox;

		_components.next = mailbox.GetNext(mailboxLetter);
		_components.previous = mailbox.GetPrevious(mailboxLetter);
		_components.moveRight.SetActive(_components.next != null);
		_components.moveLeft.SetActive(_components.previous != null);
		
		_components.subjectText.text = mailboxLetter.data.subject;
		
		// replace all the HTML worth for it to render
		_components.bodyText.text = ParseMarkup(mailboxLetter.data.body);
		
		// A null or empty attachment array, or an already claimed letter, hides the strip.
		var hasAttachments = mailboxLetter.data.attachments != null && mailboxLetter.data.attachments.Length > 0 && !mailboxLetter.data.claimed;
		_components.attachments.gameObject.SetActive(hasAttachments);
		if (hasAttachments) {
			_components.attachments.Populate(mailboxLetter.data.attachments);
		}

		// fetch header image
		_components.activeBannerUrl = string.Empty;
		var hasHeader = !UGen.IsNullOrEmpty(mailboxLetter.data.header);
		if (hasHeader) SetHeaderImage(mailboxLetter.data.header);
		_components.banner.gameObject.SetActive(hasHeader);

		// Reset content scroll view so it starts at the top
		_components.scrollRect.verticalNormalizedPosition = 1;
		
		CorrectAllLayoutGroups();

		_components.content.SetActive(true);

		_components.social.SetActive(mailboxLetter.announcement);

		// ReadUnreadLetter is called only on the first view, before MarkAsRead sets the flag, so
		// reopening a read letter does not call it again.
		if (!mailboxLetter.read) {
			mailbox.ReadUnreadLetter();
		}

		mailboxLetter.MarkAsRead();

		SingleWindow<MailboxManager>.instance.DisplayUnreadCount();
	}

	/// <summary>
	/// Converts a small HTML subset to TextMesh Pro rich text by plain string replacement. Only the
	/// exact text &lt;a href=" is matched, so &lt;a href="x"&gt;Go&lt;/a&gt; becomes
	/// &lt;color=#00ffff&gt;&lt;link="x"&gt;Go&lt;/link&gt;&lt;/color&gt; with the default color.
	/// Break tags are dropped, and
	/// &lt;ul&gt;&lt;li&gt;A&lt;/li&gt;&lt;li&gt;B&lt;/li&gt;&lt;/ul&gt; ends as "\n - A\n - B".
	/// Other tags pass through unchanged, and body must not be null.
	/// </summary>
	internal static string ParseMarkup(string body, string linkColor = "00ffff") {
		// replace all the HTML so it renders
		body = body.Replace("<a href=\"", "<color=#" + linkColor + "><link=\"");
		body = body.Replace("</a>", "</link></color>");
		body = body.Replace("<br>", string.Empty);
		body = body.Replace("<br/>", string.Empty);
		body = body.Replace("<br />", string.Empty);
		body = body.Replace("<li>", "\n - " );
		body = body.Replace("</li>", string.Empty);
		body = body.Replace("<ul>", string.Empty);
		body = body.Replace("</ul>", string.Empty);
		
		return body;
	}

	internal void CorrectAllLayoutGroups() {
		correctLayoutGroupOnDelayTRoutine = correctLayoutGroupOnDelayTRoutine.Restart(this, CorrectLayoutGroupOnDelayRoutine()).ExecuteWhileEnabled();
	}

	/// <summary>
	/// Waits for end of frame so the new text has been measured, then rebuilds the scroll content.
	/// Each active LayoutGroup under content then runs both layout passes while its object is
	/// toggled off and on. GetComponentsInChildren without includeInactive skips groups under
	/// inactive objects.
	/// </summary>
	private IEnumerator CorrectLayoutGroupOnDelayRoutine() {
		yield return TRoutine.WaitForEndOfFrame();
		LayoutRebuilder.ForceRebuildLayoutImmediate(_components.scrollRect.content);
		Canvas.ForceUpdateCanvases();
		var layoutGroups = _components.content.transform.GetComponentsInChildren<LayoutGroup>();
		foreach (var layoutGroup in layoutGroups) {
			layoutGroup.gameObject.SetActive(false);
			layoutGroup.CalculateLayoutInputHorizontal();
			layoutGroup.CalculateLayoutInputVertical();
			layoutGroup.SetLayoutHorizontal();
			layoutGroup.SetLayoutVertical();
			layoutGroup.gameObject.SetActive(true);
		}
		Canvas.ForceUpdateCanvases();
	}

	public void UE_MoveLeft() {
		Populate(_components.previous, _components.mailbox);
	}

	public void UE_MoveRight() {
		Populate(_components.next, _components.mailbox);
	}

	public void UE_ClaimAttachments() {
		_components.current.Claim();
		_components.attachments.gameObject.SetActive(false);
	}

	/// <summary>
	/// Selects the Saved tab before TrySave, then closes the view and sets the buttons the way a
	/// saved letter shows them.
	/// </summary>
	public void UE_Save() {
		SingleWindow<MailboxManager>.instance.SelectTab(MailboxManager.Tab.Saved);
		SingleWindow<MailboxManager>.instance.TrySave(new []{_components.current});
		UE_Close();
		_components.delete.SetActive(false);
		_components.unsaveButton.SetActive(true);
	}

	public void UE_Close() {
		gameObject.SetActive(false);
	}

	public void UE_Delete() {
		_components.mailbox.SelectLetter(_components.current);
		SingleWindow<MailboxManager>.instance.UE_ShowDeleteConfirmation();
	}

	public void UE_SocialYoutube() {
		Application.OpenURL("https://www.youtube.com/examplegame");
	}
	public void UE_SocialDiscord() {
		Application.OpenURL("https://discordapp.com/invite/examplegame");
	}
	public void UE_SocialTwitter() {
		Application.OpenURL("https://twitter.com/examplegame");
	}
	public void UE_SocialInsta() {
		Application.OpenURL("https://www.instagram.com/examplegame/");
	}
	public void UE_SocialFacebook() {
		Application.OpenURL("https://www.facebook.com/examplegame/");
	}
	public void UE_SocialTwitch() {
		Application.OpenURL("https://www.twitch.tv/examplegame");
	}



	/// <summary>
	/// A cached sprite is applied at once. Otherwise a download starts, and it applies its sprite
	/// only if url is still the active one.
	/// </summary>
	internal void SetHeaderImage(string url) {
		_components.activeBannerUrl = url;
		if (_components.images.ContainsKey(url)) {
			_components.banner.sprite = _components.images[url];
		} else {
			StartCoroutine(DownloadHeader(url));
		}
	}

	/// <summary>
	/// Rejects URLs that are not absolute, then requests a non-readable texture. The result is
	/// wrapped in a sprite that covers the whole texture, with a bottom-left pivot at 100 pixels
	/// per unit. On a network or HTTP error the error is logged and the banner keeps its old
	/// sprite.
	/// </summary>
	private IEnumerator DownloadHeader(string url) {
		if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) {
			Debug.LogError($"MailboxLetterView::DownloadHeader -- invalid URL: {url}");
			yield break;
		}
		var www = UnityWebRequestTexture.GetTexture(uri, true);
		yield return www.SendWebRequest();

		if (www.isNetworkError || www.isHttpError) {
			Debug.LogError(www.error);
		} else {
			var sprt = ((DownloadHandlerTexture)www.downloadHandler).texture;
			if (sprt != null) {
				var sprite = Sprite.Create(sprt, new Rect(0.0f, 0.0f, sprt.width, sprt.height), new Vector2(0.0f, 0.0f), 100);
				_components.images[url] = sprite;
				if (_components.activeBannerUrl == url) {
					_components.banner.sprite = sprite;
				}
			}
		}
	}
}
