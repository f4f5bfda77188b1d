/*
 * Extension methods that show and hide CanvasGroups by alpha. SetAlphaAndFlags ties raycast
 * blocking and interactability to visibility, and SetAlpha changes only alpha, snapping values
 * near 0 or 1. A static cache maps each group to a CanvasGroupMeta node. The nodes form a tree
 * that mirrors nested groups and turn Graphic components on or off. A graphic is on only when its
 * own group and every ancestor group are enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using EvviNex;

public static class CanvasHider
{
	static Dictionary<CanvasGroup, CanvasGroupMeta> canvasGroups = new Dictionary<CanvasGroup, CanvasGroupMeta>();

	/// <summary>
	/// On a cache miss this calls UpdateCanvases on the group's GameObject and then indexes the
	/// dictionary directly, so the entry must exist by then.
	/// </summary>
	static CanvasGroupMeta GetMeta(this CanvasGroup me)
	{
		if (canvasGroups.TryGetValue(me, out CanvasGroupMeta ret))
			return ret;
		UpdateCanvases(me.gameObject);
		return canvasGroups[me];
	}
 	
	public static void UpdateCanvases(GameObject go)
	{
	}

	public static void Activate(this CanvasGroup canvasGroup) => canvasGroup.SetAlphaAndFlags(1);
	public static void Deactivate(this CanvasGroup canvasGroup) => canvasGroup.SetAlphaAndFlags(0);
	public static void Enable(this CanvasGroup canvasGroup, bool enabled) => canvasGroup.SetAlphaAndFlags(enabled ? 1 : 0);
	/// <summary>
	/// Any alpha above zero counts as visible, so 0.01 turns blocksRaycasts and interactable on,
	/// while 0 turns both off; each property is written only when it differs.
	/// </summary>
	public static void SetAlphaAndFlags(this CanvasGroup group, float alpha)
	{
		if (group == null)
			return;

		var visible = alpha > 0;
		if (group.alpha != alpha)
			group.alpha = alpha;

		if (group.blocksRaycasts != visible)
			group.blocksRaycasts = visible;

		if (group.interactable != visible)
			group.interactable = visible;
	}

	public static void SetAlpha0(this CanvasGroup canvasGroup) => canvasGroup.SetAlpha(false);
	public static void SetAlpha1(this CanvasGroup canvasGroup) => canvasGroup.SetAlpha(true);
	public static void SetAlpha(this CanvasGroup group, bool enabled) => group.SetAlpha(enabled ? 1 : 0);
	/// <summary>
	/// Example: 0.005 becomes 0 and 0.995 becomes 1, while 0.5 passes through unchanged; the flags
	/// are left alone.
	/// </summary>
	public static void SetAlpha(this CanvasGroup group, float alpha)
	{
		if (group == null)
			return;

		//these are value that can lead to renderactive = true due to floating point rounding, avoid this specifically
		//	(since the shader & glsl pipeliner also equates these stuff as 0/1, so it's not worth the risk of rounding for the few cases where you need 0.12312 opacity)
		if (alpha < 0.0078125f)
			alpha = 0;
		if (alpha > .9921875f)
			alpha = 1;

		if (alpha == group.alpha)
			return;
		
		group.alpha = alpha;
	}
	
	public static bool IsActiveSelf(this CanvasGroup canvasGroup)
	{
		if(canvasGroup == null)
			return false;
		return canvasGroup.alpha > 0;
	}
	
	class CanvasGroupMeta
	{
		internal CanvasGroup			canvasGroup;
		internal bool				enabledSelf;
		internal bool				cachedEnabled;
		internal CanvasGroupMeta	parent;
		/// <summary>
		/// Recomputed on every read by walking up the parent chain, so one disabled ancestor makes
		/// it false.
		/// </summary>
		internal bool				enabledInHierarchy => enabledSelf && (parent == null || parent.enabledInHierarchy);
		internal List<UnityEngine.UI.Graphic> graphics = new List<UnityEngine.UI.Graphic>();
		internal List<CanvasGroupMeta> children = new List<CanvasGroupMeta>();

		internal static CanvasGroupMeta Create(CanvasGroup cg, CanvasGroupMeta parent)
		{
			if(!CanvasHider.canvasGroups.TryGetValue(cg, out var ret))
			{
				ret = new CanvasGroupMeta();
				// Registered before Populate runs, so a later Create for the same group returns
				// this entry.
				CanvasHider.canvasGroups[cg] = ret;
				
				if (ret.enabledSelf = cg.alpha != 0)
				{
					cg.interactable = true;
					cg.blocksRaycasts = true;
				}

				ret.canvasGroup = cg;
				ret.parent = parent;
				ret.cachedEnabled = ret.enabledInHierarchy;
			}

			ret.Populate(cg.transform);
			return ret;
		}
		/// <summary>
		/// Scans the subtree, stopping at each child with its own CanvasGroup, which gets its own
		/// node; graphics already disabled when scanned are skipped.
		/// </summary>
		internal void Populate(Transform trBase)
		{
			var enabledInHierarchy = this.enabledInHierarchy;
			var comps = trBase.GetComponents<UnityEngine.UI.Graphic>();
			foreach (var graphic in comps)
				if (graphic.enabled)
				{
					graphic.enabled = enabledInHierarchy;

					this.graphics.AddIfAbsent(graphic);
				}

			foreach (Transform tr in trBase)
			{
				var cg = tr.gameObject.GetComponent<CanvasGroup>();
				if(cg)
					this.children.Add(CanvasGroupMeta.Create(cg, this));
				else
					this.Populate(tr);
			}
		}
		internal void UpdateVisibility(bool parentEnabled)
		{
			var enabledInHierarchy = parentEnabled && this.enabledSelf;
			
			// Returning here also skips the children, so descendants are revisited only when this
			// group's effective state flips.
			if (enabledInHierarchy == this.cachedEnabled)
				return;

			this.cachedEnabled = enabledInHierarchy;
			foreach (var graphic in this.graphics)
				if (graphic != null)
					graphic.enabled = enabledInHierarchy;

			foreach (var c in this.children)
				c.UpdateVisibility(enabledInHierarchy);
		}
	}
}
