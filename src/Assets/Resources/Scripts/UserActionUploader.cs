/*
 * Reports game-start, extraction and update steps to a server as HTTP GETs whose query carries the
 * action's enum name (such as GameBegin), an escaped parameter and the device ID.
 */
using System;
using UnityEngine;

public class UserActionUploader
{
	public enum Action
	{
		GameBegin,
		ExtractBegin,
		ExtractEnd,
		UpdateCheckBegin,
		UpdateCheckEnd,
		UpdateBegin,
		UpdateEnd,
	}

	public static void uploadAction(Action action)
	{
		uploadAction(action, String.Empty);
	}

	//发送后不等待结果
	public static void uploadAction(Action action, string param)
	{
		string url = string.Format("http://{0}/def/user_action.php?action={1}&param={2}&device={3}",
			Hosts.userActionServer, action, Uri.EscapeDataString(param), Uri.EscapeDataString(GTLogoAndUpdater.GetDeviceID()));
		new WWW(url);
	}
}
