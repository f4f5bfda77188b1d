/*
 * Keeps a map from strings to NewAlertState in PlayerPrefs under one key and loads it lazily on
 * first use. SetState writes the whole map back and saves. GetState adds Unvisited for unknown
 * keys in memory only, and that entry reaches storage with the next SetState.
 */
using System.Collections.Generic;
using EvviNex;
using UnityEngine;

public static class NewAlertManager
{
	private static Dictionary<string, NewAlertState> newAlertsDictionary;
	private const string prefsPrefix = "newAlert_";

	private static void InitializeDictionary ()
	{
		// An empty map is reloaded too, so until the first entry exists each call reads
		// PlayerPrefs again.
		if (newAlertsDictionary.IsNullOrEmpty ())
		{
			newAlertsDictionary = PlayerPrefsX.GetDictionary<string, NewAlertState> ("newAlertsDictionary");
		}
	}

	public static void SetState (string key, NewAlertState newAlertState)
	{
		InitializeDictionary ();

		if (newAlertsDictionary.ContainsKey (key))
		{
			newAlertsDictionary [key] = newAlertState;
		}
		else
		{
			newAlertsDictionary.Add (key, newAlertState);
		}
		PlayerPrefsX.SetDictionary ("newAlertsDictionary", newAlertsDictionary);
		ForceSave ();
	}

	public static NewAlertState GetState (string key)
	{
		InitializeDictionary ();
		if (!newAlertsDictionary.ContainsKey (key))
		{
			newAlertsDictionary.Add (key, NewAlertState.Unvisited);
		}

		return newAlertsDictionary [key];
	}

	public static bool HasEntry (string key)
	{
		InitializeDictionary ();
		return newAlertsDictionary.ContainsKey (key);
	}

	public static void ForceSave ()
	{
		InitializeDictionary ();
		PlayerPrefs.Save ();
	}
}
