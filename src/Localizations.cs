using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's texts in every language shipped in Resources/translations.txt, the language the page
/// asks for and the language shown. Each line of the file is: language code, key in braces, text, e.g. "it {back} Indietro".
/// </summary>
public class Localizations {

	private static Localizations instance;

	public static Localizations Instance {
		get {
			if (instance == null) {
				instance = new Localizations();
			}
			return instance;
		}
	}

	/// <summary>
	/// Objects told by SendMessage("OnLanguageChanged", code) when the language changes.
	/// </summary>
	public List<GameObject> listeners = new List<GameObject>();

	protected Dictionary<string, Dictionary<string, string>> texts;
	protected string language;

	public string currentLanguage {
		get {
			if (language == null) {
				language = CheckValidLanguage(mcLanguage);
			}
			return language;
		}
		set { language = value; }
	}

	/// <summary>
	/// The "lang" query parameter of the page URL, for example "it" for "http://localhost/?lang=it";
	/// "en" when the page gives none.
	/// </summary>
	public string mcLanguage {
		get {
			string url = Application.absoluteURL ?? "";
			int start = url.IndexOf('?');
			if (start >= 0) {
				string query = url.Substring(start + 1);
				int end = query.IndexOf('#');
				if (end >= 0) {
					query = query.Substring(0, end);
				}
				foreach (string pair in query.Split('&')) {
					if (pair.StartsWith("lang=") && pair.Length > 5) {
						return Uri.UnescapeDataString(pair.Substring(5)).ToLower();
					}
				}
			}
			return "en";
		}
	}

	/// <summary>
	/// Starts a game's localisation: the translations are read once, the language goes back to the
	/// page's and the listeners list is emptied for the caller to fill.
	/// </summary>
	public void initialize() {
		Load();
		language = null;
		listeners.Clear();
	}

	public string CheckValidLanguage(string code) {
		Load();
		return (code != null && texts.ContainsKey(code)) ? code : "en";
	}

	public void changeLanguage(string code) {
		currentLanguage = CheckValidLanguage(code);
		foreach (GameObject listener in listeners) {
			listener.SendMessage("OnLanguageChanged", currentLanguage, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// The text of a key (in braces) in the current language, else in English, else the key itself.
	/// </summary>
	public string Translate(string key) {
		string text;
		if (TryGetText(currentLanguage, key, out text) || TryGetText("en", key, out text)) {
			return text;
		}
		Debug.LogWarning("No translation for " + key);
		return key;
	}

	protected bool TryGetText(string code, string key, out string text) {
		Dictionary<string, string> table;
		text = null;
		Load();
		return texts.TryGetValue(code, out table) && table.TryGetValue(key, out text);
	}

	/// <summary>
	/// Reads the file the first time only.
	/// </summary>
	protected void Load() {
		if (texts != null) {
			return;
		}
		texts = new Dictionary<string, Dictionary<string, string>>();
		TextAsset asset = Resources.Load("translations") as TextAsset;
		if (asset == null) {
			Debug.LogError("translations not found");
			return;
		}
		foreach (string line in asset.text.Split('\n')) {
			string[] parts = line.Trim().Split(new char[] { ' ' }, 3);
			if (parts.Length < 3) {
				continue;
			}
			if (!texts.ContainsKey(parts[0])) {
				texts[parts[0]] = new Dictionary<string, string>();
			}
			texts[parts[0]][parts[1]] = parts[2];
		}
	}
}
