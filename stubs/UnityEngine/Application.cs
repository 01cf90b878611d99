// Part of a plain stand-in for the Unity engine, written for this project: the application's data
// folder and quitting, PlayerPrefs kept in a text file there, and Debug writing to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }

	public static class Application
	{
		static string data = Directory.GetCurrentDirectory().Replace('\\', '/');

		public static string dataPath => data;
		public static string persistentDataPath => data;
		public static bool isEditor => false;
		public static bool isPlaying => true;
		public static int targetFrameRate = -1;
		public static RuntimePlatform platform =>
			RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer
			: RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

		// host: the folder Application.dataPath names (with forward slashes, as Unity gives it).
		public static void SetDataPath(string path) => data = Path.GetFullPath(path).Replace('\\', '/').TrimEnd('/');

		public static void Quit() => Host.Quit();
		public static void OpenURL(string url) { }
	}

	// Kept in Application.dataPath/PlayerPrefs.txt: read on first use (again if the data path changes),
	// written on every change. One "type<TAB>key<TAB>value" line each, with \\, \t, \n, \r escaped.
	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();
		static string loadedFrom;

		static string FilePath => Application.dataPath + "/PlayerPrefs.txt";

		static Dictionary<string, object> Prefs
		{
			get
			{
				if (loadedFrom != FilePath) Load();
				return prefs;
			}
		}

		public static bool HasKey(string key) => Prefs.ContainsKey(key);
		public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0f) => Prefs.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value ?? "");
		public static void DeleteKey(string key) { if (Prefs.Remove(key)) Save(); }
		public static void DeleteAll() { Prefs.Clear(); Save(); }

		static void Set(string key, object value)
		{
			Prefs[key] = value;
			Save();
		}

		public static void Save()
		{
			var sb = new StringBuilder();
			foreach (var p in Prefs)
			{
				string type = p.Value is int ? "int" : p.Value is float ? "float" : "string";
				string text = p.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(p.Value, CultureInfo.InvariantCulture);
				sb.Append(type).Append('\t').Append(Escape(p.Key)).Append('\t').Append(Escape(text)).Append('\n');
			}
			try
			{
				Directory.CreateDirectory(Application.dataPath);
				File.WriteAllText(FilePath, sb.ToString());
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				Debug.LogWarning("PlayerPrefs could not be saved: " + e.Message);
			}
		}

		static void Load()
		{
			prefs.Clear();
			loadedFrom = FilePath;
			if (!File.Exists(FilePath)) return;
			foreach (string line in File.ReadAllLines(FilePath))
			{
				string[] parts = line.Split('\t');
				if (parts.Length != 3) continue;
				string key = Unescape(parts[1]), text = Unescape(parts[2]);
				switch (parts[0])
				{
					case "int": if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) prefs[key] = i; break;
					case "float": if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) prefs[key] = f; break;
					case "string": prefs[key] = text; break;
				}
			}
		}

		static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

		static string Unescape(string s)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
				char c = s[++i];
				sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
			}
			return sb.ToString();
		}
	}

	public static class Debug
	{
		public static void Log(object message) => Console.Out.WriteLine(Text(message));
		public static void Log(object message, Object context) => Log(message);
		public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
		public static void LogWarning(object message) => Log(message);
		public static void LogWarning(object message, Object context) => Log(message);
		public static void LogError(object message) => Log(message);
		public static void LogError(object message, Object context) => Log(message);
		public static void LogException(Exception exception) => Log(exception);
		public static void LogException(Exception exception, Object context) => Log(exception);

		static string Text(object message) => message == null ? "Null" : message is Object o && o == null && !ReferenceEquals(o, null) ? "null" : message.ToString();
	}
}
