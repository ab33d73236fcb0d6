/*
 * Supplies storage paths and the per-platform folder name used for asset bundles.
 */
using UnityEngine;
using System.IO;

public class GTResourceManagerBase {
	public static string GetExtPath()
	{
		var extPath = Application.persistentDataPath;
		// A non-empty persistent data path is turned into an absolute path through DirectoryInfo.
		// An empty one is replaced by the internal path from the Android activity that
		// GTLogoAndUpdater returns.
		if(!string.IsNullOrEmpty(extPath))
		{
		extPath = new DirectoryInfo (extPath).FullName;
		}else
		{
			extPath = GTLogoAndUpdater.GetAndroidActivity().Call<string>("GetInternalPath");
		}
		return extPath;
	}
	//得到数据存储位置
	public static string GetDataPath()
	{
		return Application.streamingAssetsPath;
	}
	
	public static string GetPlatformFolderForAssetBundles(RuntimePlatform platform)
	{
		switch(platform)
		{
		case RuntimePlatform.Android:
			return "Android";
		case RuntimePlatform.IPhonePlayer:
			return "iOS";
		case RuntimePlatform.WindowsWebPlayer:
		case RuntimePlatform.OSXWebPlayer:
			return "WebPlayer";
		case RuntimePlatform.WindowsPlayer:
			return "Windows";
		case RuntimePlatform.OSXPlayer:
			return "OSX";
		case RuntimePlatform.WindowsEditor:
		case RuntimePlatform.OSXEditor:
			return "Android";//这样方便编辑器调试
		// Unlisted platforms yield null, so callers that build bundle paths must handle a missing
		// folder.
		default:
			return null;
		}
	}
}
