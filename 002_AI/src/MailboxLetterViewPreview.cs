/*
 * Renders a draft letter from raw fields rather than a MailboxLetter, reusing
 * MailboxLetterView.ParseMarkup with its own link color. It also repeats the full view's
 * end-of-frame layout correction. It keeps no sprite cache and no mailbox or read state, and the
 * attachments flag only toggles a placeholder object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using EvviNex.TRoutines;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

internal class MailboxLetterViewPreview : MonoBehaviour {
	private TRoutine correctLayoutGroupOnDelayTRoutine = TRoutine.Null;
	
	[System.Serializable]
	private class Components {
		[SerializeField] internal Image banner;
		[SerializeField] internal TextMeshProUGUI subjectText;
		[SerializeField] internal TextMeshProUGUI bodyText;
		[SerializeField] internal GameObject attachments;
		[SerializeField] internal GameObject content;
		[SerializeField] internal ScrollRect scrollRect;
		internal string activeBannerUrl;
	}
	[SerializeField] private Components _components;



	internal void Populate(string banner, string subject, string body, bool attachments) {
		gameObject.SetActive(true);
		_components.subjectText.text = subject;
		_components.bodyText.text = MailboxLetterView.ParseMarkup(body, "F800BB");
		_components.attachments.gameObject.SetActive(attachments);
		// Set before the download starts, so a request still running for an earlier banner no
		// longer matches and is discarded when it finishes.
		_components.activeBannerUrl = banner;
		var hasHeader = !UGen.IsNullOrEmpty(banner);
		if (hasHeader) SetHeaderImage(banner);
		_components.banner.gameObject.SetActive(hasHeader);
		// Reset content scroll view so it starts at the top
		_components.scrollRect.verticalNormalizedPosition = 1;
		CorrectAllLayoutGroups();
		
	}

	internal void CorrectAllLayoutGroups() {
		correctLayoutGroupOnDelayTRoutine = correctLayoutGroupOnDelayTRoutine.Restart(this, CorrectLayoutGroupOnDelayRoutine()).ExecuteWhileEnabled();
	}

	/// <summary>
	/// Waits for end of frame, rebuilds the scroll content, then runs both layout passes on every
	/// active LayoutGroup under content, toggling each object off and on around them.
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

	/// <summary>
	/// Only hides the placeholder; nothing is claimed from a preview.
	/// </summary>
	public void UE_ClaimAttachments() {
		_components.attachments.gameObject.SetActive(false);
	}

	public void UE_Close() {
		gameObject.SetActive(false);
	}

	internal void SetHeaderImage(string url) {
		StartCoroutine(DownloadHeader(url));
	}

	/// <summary>
	/// The created sprite is not cached, so showing the same banner again downloads it again.
	/// </summary>
	private IEnumerator DownloadHeader(string url) {
		if (!System.Uri.TryCreate(url, System.UriKind.Absolute, out var uri)) {
			Debug.LogError($"MailboxLetterViewPreview::DownloadHeader -- invalid URL: {url}");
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
				if (_components.activeBannerUrl == url) {
					_components.banner.sprite = sprite;
				}
			}
		}
	}
}
