/*
 * Keeps a static list of timed, coloured status messages for the editor. Because of
 * Conditional("UNITY_EDITOR"), calls to SC and S are removed outside editor builds. SC returns at
 * once while showStatusMessages is false. The S overloads have empty bodies.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using TMPro;
using UnityEngine;
using Debug = UnityEngine.Debug;

#pragma warning disable 649

internal class Status : SingleMonoBehaviour<Status> {
	private static float cachedTime = 0;
	public bool         damageVerbose;
	public bool         showFps;
	internal float      lastFps = 0;
	public const bool   isDamageVerbose = false;

	private static bool showStatusMessages = false;

	public class Item {
		public Color  color;
		public float  endTime;
		public int    hash;
		public string message;

		public Item(string _message, Color _color, float _endTime, int _hash) {
			this.hash    = _hash;
			this.message = _message;
			this.endTime = _endTime;
			this.color   = _color;
		}
	}

	public TextMeshProUGUI textBox;

	private int   frame;
	private float lastT;

	private float frameTime;

	private static List<Item> items = new List<Item>();

	[Conditional("UNITY_EDITOR")]
	public static void SC(string message, Color color, float duration = 0.0234375f, int _hash = 0) {
		if (!showStatusMessages) {
			return;
		}

		if (_hash != 0) {
			message = "<mspace=18>" + message + "</mspace>";
		}

		// The list is locked while it is searched and extended.
		lock (items) {
			if (_hash != 0) {
				foreach (var item in items) {
					if (item.hash == _hash) {
						item.message = message;
						item.color   = color;
						item.endTime = Mathf.Max(item.endTime, cachedTime + duration);
						return;
					}
				}
			}

			items.Add(new Item(message, color, cachedTime + duration, _hash));
		}
	}

	[Conditional("UNITY_EDITOR")]
	public static void S(string _message, float duration = 0.0859375f, int _hash = 0) { }

	[Conditional("UNITY_EDITOR")]
	public static void S(object _hash, string _message, float duration = 0.0859375f) { }

	[Conditional("UNITY_EDITOR")]
	public static void S(object _hash, string _message, Color color, float duration = 0.0859375f) { }

	/// <summary>
	/// Removes every message regardless of end time.
	/// </summary>
	internal static void Clear() {
		items.Clear();
	}

	private string[] dots = {"", ".", "..", "...", "...."};
}
