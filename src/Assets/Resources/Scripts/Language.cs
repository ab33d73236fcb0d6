/*
 * Static, process-wide settings for nation, channel and language name; defaults are China, empty
 * and Chinese.
 */
using System;

public class Language
{
	public enum Nation
	{
		China,
		Korea,
		Thailand,
		Africa,
		Malaysia,
		ChinaTaiwan,
		Japan,
	}

	public static Nation	nation			= Nation.China;
	public static string	channel			= String.Empty;
	public static string	languageName	= "Chinese";
}
