// Stand-in for the Unity engine: time, application, screen, player prefs, resources and the log.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, WindowsWebPlayer = 5,
		WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13
	}

	public static class Time
	{
		public static float time;
		public static float deltaTime;
		public static float realtimeSinceStartup { get { return EngineHost.realtime; } }
	}

	public static class Application
	{
		public static int targetFrameRate = -1;
		// Set by the host: the device's data folder, the APK's assets and the platform.
		public static string persistentDataPath = "";
		public static string streamingAssetsPath = "";
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;

		public static void LoadLevel(string name) { EngineHost.RequestLevel(name); }

		// No browser here: the address is shown.
		public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }

		public static void Quit() { EngineHost.quit = true; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		public static int width = 960;
		public static int height = 640;
		public static int sleepTimeout = SleepTimeout.SystemSetting;
	}

	// Kept in memory for the process.
	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();

		public static bool HasKey(string key) { return s_values.ContainsKey(key); }
		public static void DeleteKey(string key) { s_values.Remove(key); }
		public static void SetInt(string key, int value) { s_values[key] = value; }
		public static int GetInt(string key) { return s_values.TryGetValue(key, out object v) && v is int i ? i : 0; }
		public static void SetString(string key, string value) { s_values[key] = value; }
		public static string GetString(string key) { return s_values.TryGetValue(key, out object v) && v is string s ? s : ""; }
	}

	// Loads from the Resources folder that the build copies beside the program.
	public static class Resources
	{
		public static Object Load(string path)
		{
			string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
			string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*") : new string[0];
			if (files.Length == 0) return null;
			string ext = Path.GetExtension(files[0]).ToLowerInvariant();
			// An image gives an empty 0-by-0 texture here, unlike Unity, which loads its pixels.
			if (ext == ".png" || ext == ".jpg") return new Texture2D(0, 0) { name = Path.GetFileName(path) };
			return new TextAsset(File.ReadAllText(files[0])) { name = Path.GetFileName(path) };
		}

		public static T Load<T>(string path) where T : Object { return Load(path) as T; }
	}

	public static class Debug
	{
		public static void LogError(object message) { Console.Error.WriteLine(message); }
		/// <summary>
		/// The context is ignored here; Unity links the message to that object in the Editor.
		/// </summary>
		public static void LogError(object message, Object context) { Console.Error.WriteLine(message); }
		public static void LogException(Exception exception) { Console.Error.WriteLine(exception); }
	}
}
