/*
 * Letterboxes the UI when the screen is wider than 16:9. SetupViewportBasedOnAspectRatio narrows
 * the UI camera's viewport to a 16:9 band in the centre, places black bars on each side and
 * switches every screen-space canvas to scale by height. The list of canvases is collected once
 * and cached. The overmap canvas is bound to the UI camera later, in a routine that waits for that
 * manager to initialize.
 */
using System;
using System.Collections;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using Sirenix.OdinInspector;

using EvviNex;
using EvviNex.TRoutines;

public class WidescreenCanvasManager : SingleMonoBehaviour<WidescreenCanvasManager> {
    [SerializeField]private Canvas	letterboxCanvas;
	[SerializeField]private Image	leftLetterboxImage;
	[SerializeField]private Image	rightLetterboxImage;

	/// <summary>
	/// Filled on first access; an empty result is treated like null, so the scan runs again on the
	/// next access.
	/// </summary>
	[SerializeField, ReadOnly]private Tuple<Canvas, CanvasScaler>[] screenspaceCanvases;

	/// <summary>
	/// Contains all screenspace canvases that require us to override a UI Scale Mode to adjust for widescreen aspect ratios while retaining cohesion across canvases.
	/// </summary>
	public Tuple<Canvas, CanvasScaler>[] ScreenspaceCanvases => GetScreenspaceCanvases();

	private Tuple<Canvas,CanvasScaler>[] GetScreenspaceCanvases() {
		if(UGen.IsNullOrEmpty(screenspaceCanvases)) {
			// World-space canvases and the letterbox canvas itself are left out; the paired
			// CanvasScaler may be null when a canvas has none.
			screenspaceCanvases = GetComponentsInChildren<Canvas>(true)?.Where(c => c.renderMode != RenderMode.WorldSpace && c != letterboxCanvas)?.ToArray()?.Select(i => new Tuple<Canvas, CanvasScaler>(i, i.GetComponent<CanvasScaler>())).ToArray();
		}
		return screenspaceCanvases;
	}

	/// <summary>
	/// Exact 16:9 (about 1.7778) stays under this threshold, so only wider screens are letterboxed.
	/// </summary>
	public bool IsWidescreenAspectRatio => MiscEx.GetScreenAspectRatio() > 1.78f;

	private void EnableLetterboxCanvas(bool isEnabled) {
		letterboxCanvas?.SetEnabled(isEnabled);
		leftLetterboxImage?.SetEnabled(isEnabled);
		rightLetterboxImage?.SetEnabled(isEnabled);
	}

	public void ActivateLetterboxCanvas(bool isActive) {
		letterboxCanvas?.SetActive(isActive);
		leftLetterboxImage?.SetActive(isActive);
		rightLetterboxImage?.SetActive(isActive);
	}

	/// <summary>
	/// xPos is the width of each bar as a fraction of the screen, mirrored on the left and right
	/// edges.
	/// </summary>
	private void SetupLetterboxImagePositions(float xPos) {
		leftLetterboxImage?.rectTransform.ResetRectTransform();
		leftLetterboxImage?.rectTransform.SetAnchorsX(0, xPos);

		rightLetterboxImage?.rectTransform.ResetRectTransform();
		rightLetterboxImage?.rectTransform.SetAnchorsX(1 - xPos, 1);
	}

	/// <summary>
	/// For a screen ratio of 2.0 and a reference of about 1.778, the viewport width is 0.889 and
	/// each bar is 0.056 wide. The camera rect then starts at x 0.056.
	/// </summary>
	public void SetupViewportBasedOnAspectRatio() {
		bool isWidescreenAspectRatio = IsWidescreenAspectRatio;
		EnableLetterboxCanvas(isWidescreenAspectRatio);
		if(!isWidescreenAspectRatio) return;

		EnableLetterboxCanvas(true);

		var screenAspectRatio = MiscEx.GetScreenAspectRatio();
		var reducedViewportRatio = MiscEx.GetAspectRatio(1920.0f, 1080.0f) / screenAspectRatio;
		var viewportAdjustmentHalf = (1.0f - reducedViewportRatio) * 0.5f;

		// The current rect is copied so its y and height are kept; only the horizontal extent
		// changes.
		var letterboxedRect = new Rect(CameraManager.uiCamera.rect);
		letterboxedRect.width = reducedViewportRatio;
		letterboxedRect.x = viewportAdjustmentHalf;

		CameraManager.uiCamera.rect = letterboxedRect;

		SetupLetterboxImagePositions(viewportAdjustmentHalf);
		SetupScreenspaceCanvases();
	}

	private void SetupScreenspaceCanvases() {
		if(!IsWidescreenAspectRatio) return;

		ScreenspaceCanvases?.ForEach(canvas => {
			if(canvas.Item1 != null && canvas.Item2 != null) {
				var scaler = canvas.Item2;
				SetupCanvasScaler(ref scaler);
			} 
		});
		SetupRemainingScreenspaceCanvases();
	}

	private void SetupRemainingScreenspaceCanvases() {
		TRoutine.Start(SetupRemainingScreenspaceCanvasesRoutine(), true);
	}

	/// <summary>
	/// The overmap canvas may not exist yet, so the camera is assigned only after its manager has
	/// initialized.
	/// </summary>
	private IEnumerator SetupRemainingScreenspaceCanvasesRoutine() {
		yield return OvermapManager.WaitForInstanceToInitialize();
		OvermapManager.instance.ScreenspaceCanvas.worldCamera = CameraManager.uiCamera;
	}

	private void SetupCanvasScaler(ref CanvasScaler scaler) {
		if(scaler != null) {
			scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
			scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
			scaler.referenceResolution = new Vector2(1920.0f, 1080.0f);
			// A value of 1 matches height, so the UI scale follows screen height against 1080 and
			// extra width does not enlarge it.
			scaler.matchWidthOrHeight = 1;
		}
	}
}
