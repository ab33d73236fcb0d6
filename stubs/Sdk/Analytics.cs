// Stand-ins for the analytics SDKs TalkingData and AppsFlyer: they print what they are given.
using System;

public class ZSTalkingData
{
	public static void init(string appId, string channel)
	{
		Console.WriteLine("[analytics] TalkingData init " + appId + " " + channel);
	}
}

public class AppFlyerInterface
{
	public static void init()
	{
		Console.WriteLine("[analytics] AppsFlyer init");
	}

	public static void firstLogin()
	{
		Console.WriteLine("[analytics] AppsFlyer first login");
	}
}
