// Stand-in for the Android device: the game's activity com.zero.defenders.UnityPlayerNativeActivity, reached
// through AndroidJavaClass(...).GetStatic("myActivity"). Its settings are set by the host.
using System;
using System.IO;
using UnityEngine;

namespace com.zero.defenders
{
	public class UnityPlayerNativeActivity
	{
		public static UnityPlayerNativeActivity myActivity = new UnityPlayerNativeActivity();

		// The OBB expansion file the host names ("main.170.com.zero.defenders.obb"), none by default.
		public static string obbFile = "";
		// The internal storage folder: empty, as on a device with no SD card.
		public static string internalPath = "";
		// 0 none, 1 Wifi, 2 mobile.
		public static int netState = 1;

		public string GetDeviceID() { return Environment.MachineName; }

		public int GetNetState() { return netState; }

		public string GetInternalPath() { return internalPath; }

		public string getObbName() { return Path.GetFileName(getObbAddress()); }

		public string getObbAddress() { return obbFile.EndsWith("obb") ? obbFile.Substring(0, obbFile.Length - 3) : obbFile; }

		// Shows the dialog and taps its positive button.
		public void OpenDialog(string title, string message, AndroidJavaProxy listener)
		{
			Console.WriteLine("[dialog] " + title + " " + message);
			listener.Invoke("onClick", new object[] { null, -1 });
		}

		public void Exit()
		{
			Console.WriteLine("[exit]");
			Application.Quit();
		}
	}
}
