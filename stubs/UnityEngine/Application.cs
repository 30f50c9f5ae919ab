// Stand-in for the Unity engine (UnityEngine): Application, level loading, the web page and network (recorded, none here), PlayerPrefs, Resources, Debug. Not the real engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class Application
	{
		/// <summary>The level last loaded; the host sets the first scene's name.</summary>
		public static string loadedLevelName { get; set; } = "";
		/// <summary>The page URL (host option).</summary>
		public static string absoluteURL { get; set; } = "http://localhost/";

		/// <summary>Over the next two frames: progress 0.5, then the scene swap (objects not kept are destroyed, the host builds the level).</summary>
		public static AsyncOperation LoadLevelAsync(string levelName) { return Engine.LoadLevel(levelName); }
		public static bool CanStreamedLevelBeLoaded(string levelName) { return true; }
		public static float GetStreamProgressForLevel(string levelName) { return 1f; }

		/// <summary>Records "call fn(a, b)" and runs the page function of that name, if the page has one.</summary>
		public static void ExternalCall(string functionName, params object[] args) {
			args = args ?? new object[0];
			string[] texts = Array.ConvertAll(args, a => Convert.ToString(a, CultureInfo.InvariantCulture));
			WebPage.Requests.Add("call " + functionName + "(" + string.Join(", ", texts) + ")");
			if (WebPage.Functions.TryGetValue(functionName, out Action<object[]> function)) {
				try {
					function(args);
				} catch (Exception e) {
					Engine.LogException(e);
				}
			}
		}
		public static void ExternalEval(string script) { WebPage.Requests.Add("eval " + script); }
	}

	/// <summary>The web page around the game, and the network (none here).</summary>
	public static class WebPage
	{
		/// <summary>What the game asked: "call fn(a, b)", "eval script", "www GET url", "www POST url".</summary>
		public static readonly List<string> Requests = new List<string>();
		/// <summary>Page functions that a stand-in (the portal) answers.</summary>
		public static readonly Dictionary<string, Action<object[]>> Functions = new Dictionary<string, Action<object[]>>();
	}

	public class AsyncOperation : YieldInstruction
	{
		internal readonly string levelName;
		internal readonly int requestFrame;

		internal AsyncOperation(string levelName, int requestFrame) {
			this.levelName = levelName;
			this.requestFrame = requestFrame;
		}

		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
	}

	/// <summary>A request to the network, recorded in WebPage.Requests; with no network it completes at once with an empty text.</summary>
	public class WWW
	{
		public WWW(string url, byte[] postData) { WebPage.Requests.Add("www POST " + url); }

		public bool isDone { get { return true; } }
	}

	/// <summary>Kept in a plain text file, one "key=type:value" line each (type i, or s with the text URL-escaped); loaded lazily, written by Save().</summary>
	public static class PlayerPrefs
	{
		static string filePath = "PlayerPrefs.txt";
		static Dictionary<string, string> values;

		public static string FilePath {
			get { return filePath; }
			set {
				filePath = value;
				values = null;
			}
		}

		internal static void ClearCache() { values = null; }

		static Dictionary<string, string> Values {
			get {
				if (values == null) {
					values = new Dictionary<string, string>();
					if (File.Exists(filePath)) {
						foreach (string line in File.ReadAllLines(filePath)) {
							int eq = line.IndexOf('=');
							if (eq > 0 && line.Length >= eq + 3 && line[eq + 2] == ':') values[line.Substring(0, eq)] = line.Substring(eq + 1);
						}
					}
				}
				return values;
			}
		}

		static bool TryGet(string key, char type, out string value) {
			value = null;
			if (!Values.TryGetValue(key, out string stored) || stored[0] != type) return false;
			value = stored.Substring(2);
			return true;
		}

		public static int GetInt(string key, int defaultValue) {
			return TryGet(key, 'i', out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
		}
		public static void SetInt(string key, int value) { Values[key] = "i:" + value.ToString(CultureInfo.InvariantCulture); }

		public static void Save() {
			StringBuilder text = new StringBuilder();
			foreach (KeyValuePair<string, string> pair in Values) text.Append(pair.Key).Append('=').Append(pair.Value).Append('\n');
			string dir = Path.GetDirectoryName(Path.GetFullPath(filePath));
			if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
			File.WriteAllText(filePath, text.ToString());
		}
	}

	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; private set; }
	}

	public static class Resources
	{
		/// <summary>The text file Resources/&lt;path&gt;.txt next to the program, as a TextAsset; null if there is none.</summary>
		public static Object Load(string path) {
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
			if (!File.Exists(file)) return null;
			TextAsset asset = new TextAsset(File.ReadAllText(file));
			asset.name = Path.GetFileName(path);
			return asset;
		}
	}

	public static class Debug
	{
		/// <summary>Gets every Log / LogWarning / LogError line ("WARNING: " / "ERROR: " prefixed); prints to Console.Out by default.</summary>
		public static Action<string> LogHandler = message => Console.Out.WriteLine(message);

		static string Text(object message) { return message == null ? "Null" : message.ToString(); }

		public static void Log(object message) { LogHandler?.Invoke(Text(message)); }
		public static void LogWarning(object message) { LogHandler?.Invoke("WARNING: " + Text(message)); }
		public static void LogError(object message) { LogHandler?.Invoke("ERROR: " + Text(message)); }

		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
	}
}
