/*
 * Builds the paths for offline levels, lobbies and gizmo files, and turns level names into file
 * names. Encode replaces '{' and every character the platform forbids in file names with '{'
 * followed by that character's code as a fixed-width decimal. Decode reads this back with
 * ParseCharArray. The static constructor creates the offline folders and builds the escape table
 * before any member is used.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public static class FileLocations
{
	const char prefixChar = '{';

	static readonly int maxLength;
	static readonly Dictionary<char, char[]> illegals;

	static public string levelPath => Application.persistentDataPath + "/offline/";
	static public string levelBackupPath => Application.persistentDataPath + "/offline/backup/";
	static public string LevelPathLobby(string lobbyName) { return Application.streamingAssetsPath + "/offline/" + lobbyName + ".uga"; }
	static public string levelPathTest => Application.streamingAssetsPath + "/offline/TestLevel.uga";
	
    static public string starterGizmoPath => Application.streamingAssetsPath + "/gizmo/__starter_gizmo.uga";

    static public string AiGizmoPath(int id) { return string.Format("{0}/gizmo/{1}{2}{3}", Application.streamingAssetsPath, "__gizmo_ai", id, ".uga"); }
    
	
    static public string demoGizmoPath => Application.streamingAssetsPath + "/gizmo/";
    static public string GetDemoGizmoPath(int index)
    {
        // Indexes outside 1..6 are pinned to the nearest end, so 0 gives demo_gizmo1.uga and 9
        // gives demo_gizmo6.uga.
        int demoIndex = Mathf.Clamp(index, 1, 6);
	    return demoGizmoPath + "demo_gizmo" + demoIndex.ToString() + ".uga";
    }

	static FileLocations()
	{
		// Check to see if the default offline level folders exist, and if not create them.
		if (!Directory.Exists(levelPath)) Directory.CreateDirectory(levelPath);
		if (!Directory.Exists(levelBackupPath)) Directory.CreateDirectory(levelBackupPath);

		// '{' is escaped too, so a literal brace in a name cannot be taken for the start of an
		// escape when decoding.
		List<char> options = new List<char>();
		options.Add('{');
		options.AddRange(Path.GetInvalidFileNameChars());

		// Width of the longest character code in decimal. '{' is 123, so the width is at least 3,
		// and every code is zero-padded to it; for example, '/' (47) becomes "047".
		maxLength = options.Select(x => ((int)x).ToString().Length).Max();
		illegals = options.ToDictionary(x => x, x => ((int)x).ToString("D" + maxLength).ToCharArray());
	}

	public static string Encode(string s)
	{
		StringBuilder sb = new StringBuilder();
		using (var reader = new StringReader(s))
		{
			while (true)
			{
				int value = reader.Read();
				if (value == -1) break;
				char c = (char)value;
				// With width 3, "a/b" encodes to "a{047b" and "{x" encodes to "{123x".
				if (illegals.TryGetValue(c, out char[] buffer))
				{
					sb.Append(prefixChar);
					sb.Append(buffer);
				}
				else
					sb.Append(c);
			}
		}
		return sb.ToString();
	}

	public static string Decode(string s)
	{
		StringBuilder sb = new StringBuilder();
		char[] buffer = new char[FileLocations.maxLength];
		using (var reader = new StringReader(s))
		{
			while (true)
			{
				int value = reader.Read();
				if (value == -1) break;
				char c = (char)value;
				// After a '{', the next maxLength characters are read as the code, matching the
				// padding that Encode writes.
				if (c == prefixChar)
				{
					reader.Read(buffer, 0, FileLocations.maxLength);
					char decodedChar = (char)FileLocations.ParseCharArray(buffer);
					sb.Append(decodedChar);
				}
				else
					sb.Append(c);
			}
		}
		return sb.ToString();
	}

	public static int ParseCharArray(char[] buffer)
	{
		int decodedInt = 0;
		foreach (var c in buffer)
		{
			int v = c - 48; // Subtract '0' to convert into integer 0-9
			if (v < 0 || v > 9)
			{
				Debug.LogError("Invalid name");
			}
			decodedInt *= 10;
			decodedInt += v;
		}
		return decodedInt;
	}

	public static string LevelNameToFilePath(string name, bool isCommons = false)
	{
		// Lobby names map to the streaming assets lobby path without encoding; other names are
		// encoded and placed in the writable offline folder.
		if (isCommons)
		{
			return LevelPathLobby(name);
		}
		return levelPath + Encode(name) + ".uga";
	}

	public static string LevelNameToBackupFilePath(string name)
	{
		return levelBackupPath + Encode(name) + ".uga";
	}

	public static List<FileInfo> GetOfflineLevels()
	{
		DirectoryInfo info = new DirectoryInfo(levelPath);
		FileInfo[] fileInfo = info.GetFiles("*.uga");
		return fileInfo.ToList();
	}
}
