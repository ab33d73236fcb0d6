// Stand-in for the ZS channel SDK: which store and channel this build is for. An Android build by default.
using System;
using UnityEngine;

public class ZSInterface
{
	public static class Channel
	{
		public const int AppStore = 19001;
	}

	public static bool isAppstore = false;
	public static int channel = 0;
	public static string channelName = "";
	// The device's advertising identifier, as iOS gives one per device.
	static readonly string s_idfa = Guid.NewGuid().ToString().ToUpperInvariant();

	public static void init(AndroidJavaObject activity)
	{
		Console.WriteLine("[sdk] ZSInterface init, channel " + channel + " " + channelName);
	}

	public static string getIosIDFA()
	{
		return s_idfa;
	}
}
