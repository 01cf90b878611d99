// Part of a plain stand-in for the Unity engine, written for this project: the application's data
// folder and quitting, PlayerPrefs kept in a text file there, and Debug writing to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Keeps the data path, PlayerPrefs and Debug in plain process state: unlike Unity, dataPath
	/// starts as the working directory and preferences live in a text file there.
	/// </summary>
	public static class Application
	{
		static string data = Directory.GetCurrentDirectory().Replace('\\', '/');

		public static string dataPath => data;

		// host: the folder Application.dataPath names (with forward slashes, as Unity gives it).
		public static void SetDataPath(string path) => data = Path.GetFullPath(path).Replace('\\', '/').TrimEnd('/');

		public static void Quit() => Host.Quit();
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
		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value ?? "");
		public static void DeleteKey(string key) { if (Prefs.Remove(key)) Save(); }

		static void Set(string key, object value)
		{
			Prefs[key] = value;
			// Unlike Unity, which writes preferences on Save or on quit, every set or delete here
			// rewrites the whole file at once.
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
			Directory.CreateDirectory(Application.dataPath);
			File.WriteAllText(FilePath, sb.ToString());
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
		/// <summary>
		/// Unlike Unity, errors and exceptions go to standard output as plain log lines, with
		/// nothing marking them as errors.
		/// </summary>
		public static void LogError(object message) => Log(message);
		public static void LogException(Exception exception) => Log(exception);

		static string Text(object message) => message == null ? "Null" : message is Object o && o == null && !ReferenceEquals(o, null) ? "null" : message.ToString();
	}
}
