using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// The game's texts, read on first use from the text asset "localization": one KEY=text line each,
/// "\n" in a text is a line break, empty lines and lines starting with '#' are skipped. Keys ignore
/// letter case, so ITEM_NAME_CANNON_pirate and ITEM_NAME_CANNON_PIRATE are the same entry.
/// </summary>
public class Localization {
	private static Localization instance;

	private readonly Dictionary<string, string> entries = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

	public CultureInfo CurrentCultureInfo { get; private set; }

	public static Localization Instance {
		get {
			if (instance == null)
				instance = new Localization();
			return instance;
		}
	}

	private Localization() {
		try {
			CurrentCultureInfo = CultureInfo.GetCultureInfo("en-US");
		}
		catch (CultureNotFoundException) {
			// Runtimes without culture data only have the invariant culture.
			CurrentCultureInfo = CultureInfo.InvariantCulture;
		}

		TextAsset asset = Resources.Load("localization", typeof(TextAsset)) as TextAsset;
		if (asset == null) {
			Debug.LogError("Localization: text asset 'localization' not found");
			return;
		}

		var reader = new StringReader(asset.text);
		string line;
		int lineNumber = 0;
		while ((line = reader.ReadLine()) != null) {
			lineNumber++;
			if (line.Trim().Length == 0 || line.StartsWith("#"))
				continue;

			int separator = line.IndexOf('=');
			if (separator <= 0) {
				Debug.LogWarning("Localization: line " + lineNumber + " has no KEY=text");
				continue;
			}

			// A later line with the same key replaces the earlier one.
			string key = line.Substring(0, separator).Trim();
			entries[key] = line.Substring(separator + 1).Replace("\\n", "\n");
		}
	}

	/// <summary>
	/// The text for the key, or the key itself when there is none; never null.
	/// </summary>
	public static string Get(string key) {
		return Get(key, key);
	}

	public static string Get(string key, string fallback) {
		string text;
		return Instance.entries.TryGetValue(key, out text) ? text : fallback;
	}

	public static bool HasEntry(string key) {
		return Instance.entries.ContainsKey(key);
	}
}
