// Stands in for the engine's services (UnityEngine): PlayerPrefs kept in a JSON file, Resources
// reading text assets from the copied Assets folder, Application, Handheld, RenderSettings,
// Screen, GUI, Gizmos and Debug (printing to the console).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
	// The file is PLAYERPREFS_PATH, or playerprefs.json beside the binaries; it is read again when
	// that path changes and written on every set.
	public static class PlayerPrefs
	{
		static string loadedPath;
		static Dictionary<string, object> prefs;

		static string FilePath => Environment.GetEnvironmentVariable("PLAYERPREFS_PATH") is string p && p != "" ? p : Path.Combine(AppContext.BaseDirectory, "playerprefs.json");

		static Dictionary<string, object> Prefs {
			get {
				string path = FilePath;
				if (path == loadedPath) return prefs;
				loadedPath = path;
				prefs = new Dictionary<string, object>();
				if (File.Exists(path)) {
					using (var doc = JsonDocument.Parse(File.ReadAllText(path))) {
						foreach (var e in doc.RootElement.EnumerateObject()) {
							if (e.Value.ValueKind == JsonValueKind.String) prefs[e.Name] = e.Value.GetString();
							else if (e.Value.TryGetInt32(out int i)) prefs[e.Name] = i;
						}
					}
				}
				return prefs;
			}
		}

		static void Set(string key, object value)
		{
			Prefs[key] = value;
			string dir = Path.GetDirectoryName(Path.GetFullPath(loadedPath));
			Directory.CreateDirectory(dir);
			File.WriteAllText(loadedPath, JsonSerializer.Serialize(prefs, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
		}

		public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value ?? "");
	}

	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; }
	}

	// Text assets only: Resources/PATH.xml, .txt or .json under Application.dataPath.
	public static class Resources
	{
		public static Object Load(string path)
		{
			foreach (string ext in new[] { ".xml", ".txt", ".json" }) {
				string file = Application.dataPath + "/Resources/" + path + ext;
				if (File.Exists(file)) return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
			}
			return null;
		}

		public static T Load<T>(string path) where T : Object => Load(path) as T;
	}

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		public static string dataPath => AppContext.BaseDirectory + "Assets";
		// The host or a test may change it.
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static void Quit() => EngineLoop.Quit();
		// The hosting web page's side of the call.
		public static void ExternalCall(string functionName, params object[] args) => Console.WriteLine("ExternalCall: " + functionName + "(" + string.Join(", ", args) + ")");
	}

	public enum AndroidActivityIndicatorStyle { DontShow = -1, Large = 0, InversedLarge = 1, Small = 2, InversedSmall = 3 }

	public static class Handheld
	{
		public static AndroidActivityIndicatorStyle activityIndicatorStyle { get; private set; } = AndroidActivityIndicatorStyle.DontShow;
		public static bool isActivityIndicatorShown { get; private set; }
		public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) => activityIndicatorStyle = style;
		/// <summary>
		/// Unity shows the device's spinner; this stub only records the flag.
		/// </summary>
		public static void StartActivityIndicator() => isActivityIndicatorShown = true;
		public static void StopActivityIndicator() => isActivityIndicatorShown = false;
	}

	public static class RenderSettings
	{
		public static bool fog;
		public static Color fogColor;
		public static float fogDensity;
	}

	public static class Screen
	{
		/// <summary>
		/// Unity's Screen.width and height are read-only and give the real window size; here they
		/// are plain fields that start at 1024 by 768 and can be assigned.
		/// </summary>
		public static int width = 1024;
		public static int height = 768;
	}

	public class GUIStyle { }

	// There is no pointer, so a GUI button is never pressed.
	public static class GUI
	{
		public static Color color = Color.white;
		public static bool Button(Rect position, string text) => false;
		/// <summary>
		/// Draws nothing, unlike Unity, where Label renders its text during OnGUI.
		/// </summary>
		public static void Label(Rect position, string text, GUIStyle style) { }
	}

	public static class Gizmos
	{
		public static Color color = Color.white;
		/// <summary>
		/// The Gizmos calls draw nothing here; in Unity they appear in the editor's Scene view.
		/// </summary>
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawRay(Vector3 from, Vector3 direction) { }
		public static void DrawSphere(Vector3 center, float radius) { }
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(Text(message));
		public static void LogWarning(object message) => Console.WriteLine("Warning: " + Text(message));
		public static void LogError(object message) => Console.WriteLine("Error: " + Text(message));
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
		/// <summary>
		/// Does nothing, whereas in Unity Break pauses the editor.
		/// </summary>
		public static void Break() { }
		static string Text(object message) => message == null ? "Null" : message.ToString();
	}
}
