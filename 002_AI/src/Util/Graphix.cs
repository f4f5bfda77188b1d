/*
 * Renders either the game and UI cameras together or the main camera limited to one layer into a
 * temporary render texture at 2^superCount times the requested size, then halves it superCount
 * times with blits and reads the result into a new Texture2D. Each method temporarily changes
 * shared camera state (UI camera rect, target textures, culling masks and canvas modes, or the
 * tonemapper) and puts it back before returning. The byte[] overload encodes the texture to JPG or
 * PNG and destroys it, while the Texture2D overloads leave destroying the returned texture to the
 * caller.
 */
using System;
using System.Collections.Generic;
using UI;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace Util
{
	public static class Graphix
	{
		public enum Format
		{
			jpg,
			png
		}
		
		static Format format;

		/// <summary>
		/// Any format other than jpg encodes PNG; the intermediate texture is destroyed here, so
		/// only the bytes remain.
		/// </summary>
		public static byte[] GrabScreenshotSynchronous(int width, int height, Format format, bool hideUILayer = true, int superCount = 1, bool wantAlpha = false)
		{
			var tex = GrabScreenshotSynchronous(width, height, hideUILayer, superCount, wantAlpha);
			var bytes = format switch
			{
				Format.jpg => tex.EncodeToJPG(),
				_ => tex.EncodeToPNG()
			};
			Object.Destroy(tex);
			return bytes;
		}
		
		public static Texture2D GrabScreenshotSynchronous(int width, int height, bool hideUILayer, int superCount = 1, bool wantAlpha = false)
        {
            // The UI camera is made to cover the same viewport as the main camera so both line up
            // in one capture; oldRect restores it at the end.
            var oldRect = new Rect(CameraManager.uiCamera.rect);
            CameraManager.uiCamera.rect = new Rect(CameraManager.camera.rect);
			
            // Example: 400x300 with superCount 1 renders at 800x600, and one halving pass returns
            // 400x300; superCount 0 renders at the requested size with no downsampling.
            var superscale = (int)Mathf.Pow(2, superCount);
            width *= superscale;
            height *= superscale;

            var renderTexture = RenderTexture.GetTemporary(width, height, 32, RenderTextureFormat.Default, RenderTextureReadWrite.sRGB, 1);

            var customTM = SingleMonoBehaviour<DeluxeTonemapper>.instance;
            bool isUsingTonemapper = customTM && customTM.isActiveAndEnabled;

            // With the tonemapper active, the main camera is not pointed at renderTexture; SetupRT
            // is called with the supersampled size instead, and only the UI camera targets
            // renderTexture.
            if(isUsingTonemapper) {
                customTM.SetupRT(width, height);
            }
            else {
                CameraManager.camera.targetTexture = renderTexture;
            }
            CameraManager.uiCamera.targetTexture = renderTexture;

            var canvases   = new List<Canvas>();
            var uiOverride = new List<Canvas>();
            // Overlay canvases are not drawn by a camera's Render call, so each root overlay
            // canvas is switched to ScreenSpaceCamera and given the UI camera when it has none;
            // the two lists record what to undo.
            if (!hideUILayer)
            {
                foreach (var c in Object.FindObjectsOfType<Canvas>())
                {
                    if (!c.isRootCanvas)
                    {
                        continue;
                    }
                    if (c.renderMode == RenderMode.ScreenSpaceOverlay)
                    {
                        canvases.Add(c);
                        c.renderMode = RenderMode.ScreenSpaceCamera;
                    }
                    if (c.worldCamera == null)
                    {
                        uiOverride.Add(c);
                        c.worldCamera = CameraManager.uiCamera;
                    }
                }
            }

            // The main camera renders first so the UI camera draws on top of it in the same
            // target. With hideUILayer, the UI layer is masked out for this render and the
            // original mask is restored right after.
            foreach(var cam in new []
                    {
                        CameraManager.camera,
                        CameraManager.uiCamera
                    }) {

                int mask = cam.cullingMask;
                if (hideUILayer)
                {
                    cam.cullingMask = mask & ~Layer.uiMask;
                }
                var oldFov = cam.fieldOfView;
                var oldPosition = cam.transform.position;
                cam.Render();

                // The UI camera, and the main camera when no tonemapper is used, drop their target
                // here; with the tonemapper, the main camera's target is cleared just after the
                // loop, followed by SetupDefaultRT.
                if(cam == CameraManager.uiCamera || !isUsingTonemapper)
                    cam.targetTexture = null;
               
                cam.cullingMask = mask;
            }

            CameraManager.uiCamera.targetTexture = null;
            CameraManager.camera.targetTexture   = null;
            if(isUsingTonemapper)
                customTM.SetupDefaultRT();

            // Each pass halves the size and blits into a new temporary texture, releasing the
            // previous one, so renderTexture always names the one still held.
            for (int i = 0; i < superCount; i++)
            {
                width  /= 2;
                height /= 2;
                var antiRenderTexture = RenderTexture.GetTemporary(width, height, 0);
                RenderTexture.active = antiRenderTexture;
                Graphics.Blit(renderTexture, antiRenderTexture);
                RenderTexture.ReleaseTemporary(renderTexture);
                renderTexture = antiRenderTexture;
            }

            // ReadPixels copies from RenderTexture.active, so that must be the final downsampled
            // texture; wantAlpha selects RGBA32 over RGB24.
            var shrinkTexture = new Texture2D(width, height, wantAlpha ? TextureFormat.RGBA32 : TextureFormat.RGB24, false);
            RenderTexture.active = renderTexture;
            shrinkTexture.ReadPixels(new Rect(0, 0, width, height), 0, 0, false);
            RenderTexture.ReleaseTemporary(renderTexture);
            // Restores overlay mode and clears worldCamera only on the canvases this method
            // changed.
            if (!hideUILayer)
            {
                foreach (var c in canvases)
                {
                    c.renderMode = RenderMode.ScreenSpaceOverlay;
                }
                foreach (var c in uiOverride)
                {
                    c.worldCamera = null;
                }
            }

            CameraManager.uiCamera.rect = new Rect(oldRect);
            return shrinkTexture;
        }
		

		/// <summary>
		/// Renders only the cube layer from the main camera with the tonemapper disabled, so the
		/// camera writes straight into cameraRenderTexture; its target, culling mask and the
		/// tonemapper are put back right after Render.
		/// </summary>
		public static Texture2D GrabGizmoScreenshot(int width, int height, int superCount = 1)
		{
			var oldRect = new Rect(CameraManager.uiCamera.rect);
			CameraManager.uiCamera.rect = new Rect(CameraManager.camera.rect);
			
			var superscale    = (int)Mathf.Pow(2, superCount);
			width *= superscale;
			height *= superscale;
			
			var cameraRenderTexture = RenderTexture.GetTemporary(width, height, 32, RenderTextureFormat.Default, RenderTextureReadWrite.sRGB, 1);
			RenderTexture.active = cameraRenderTexture;
			var deluxeTonemapper = SingleMonoBehaviour<DeluxeTonemapper>.instance;
			var isUsingTonemapper = deluxeTonemapper && deluxeTonemapper.isActiveAndEnabled;
			var standardCamera = CameraManager.camera;
			var oldRT         = standardCamera.targetTexture;
			if (isUsingTonemapper)
			{
				deluxeTonemapper.enabled = false;
			}
			var cullingMask = standardCamera.cullingMask;
			standardCamera.cullingMask = Layer.cubeMask;
			standardCamera.targetTexture = cameraRenderTexture;
			standardCamera.Render();
			standardCamera.targetTexture = oldRT;
			standardCamera.cullingMask = cullingMask;
			if (isUsingTonemapper)
			{
				deluxeTonemapper.enabled = true;
			}

			for (int i = 0; i < superCount; i++)
			{
				width /= 2;
				height /= 2;
				var antiRenderTexture = RenderTexture.GetTemporary(width, height, 0);
				RenderTexture.active = antiRenderTexture;
				Graphics.Blit(cameraRenderTexture, antiRenderTexture);
				RenderTexture.ReleaseTemporary(cameraRenderTexture);
				cameraRenderTexture = antiRenderTexture;
			}

			var shrinkTexture = new Texture2D(width, height, TextureFormat.RGBA32, false);
			RenderTexture.active = cameraRenderTexture;
			shrinkTexture.ReadPixels(new Rect(0, 0, width, height), 0, 0, false);
			// Apply uploads the pixels read into the texture so it can be drawn.
			shrinkTexture.Apply();
			RenderTexture.ReleaseTemporary(cameraRenderTexture);

			CameraManager.uiCamera.rect = new Rect(oldRect);
			return shrinkTexture;
		}

		
		/// <summary>
		/// Same steps as GrabGizmoScreenshot, but the main camera is limited to the player layer.
		/// </summary>
		public static Texture2D GrabPlayerScreenshot(int width, int height, int superCount = 1)
		{
			var oldRect = new Rect(CameraManager.uiCamera.rect);
			CameraManager.uiCamera.rect = new Rect(CameraManager.camera.rect);
			
			var superscale    = (int)Mathf.Pow(2, superCount);
			width *= superscale;
			height *= superscale;
			
			var cameraRenderTexture = RenderTexture.GetTemporary(width, height, 32, RenderTextureFormat.Default, RenderTextureReadWrite.sRGB, 1);
			RenderTexture.active = cameraRenderTexture;
			var deluxeTonemapper = SingleMonoBehaviour<DeluxeTonemapper>.instance;
			var isUsingTonemapper = deluxeTonemapper && deluxeTonemapper.isActiveAndEnabled;
			var standardCamera = CameraManager.camera;
			var oldRT         = standardCamera.targetTexture;
			if (isUsingTonemapper)
			{
				deluxeTonemapper.enabled = false;
			}
			var cullingMask = standardCamera.cullingMask;
			standardCamera.cullingMask = Layer.playerMask;
			standardCamera.targetTexture = cameraRenderTexture;
			standardCamera.Render();
			standardCamera.targetTexture = oldRT;
			standardCamera.cullingMask = cullingMask;
			if (isUsingTonemapper)
			{
				deluxeTonemapper.enabled = true;
			}

			for (int i = 0; i < superCount; i++)
			{
				width /= 2;
				height /= 2;
				var antiRenderTexture = RenderTexture.GetTemporary(width, height, 0);
				RenderTexture.active = antiRenderTexture;
				Graphics.Blit(cameraRenderTexture, antiRenderTexture);
				RenderTexture.ReleaseTemporary(cameraRenderTexture);
				cameraRenderTexture = antiRenderTexture;
			}

			var shrinkTexture = new Texture2D(width, height, TextureFormat.RGBA32, false);
			RenderTexture.active = cameraRenderTexture;
			shrinkTexture.ReadPixels(new Rect(0, 0, width, height), 0, 0, false);
			shrinkTexture.Apply();
			RenderTexture.ReleaseTemporary(cameraRenderTexture);
			
			CameraManager.uiCamera.rect = new Rect(oldRect);
			return shrinkTexture;
		}
	}
}
