/*
 * On Android start-up, looks for an expansion archive at a folder reported by the native activity
 * and moves it to a versioned zip under the external resource path. It then unpacks that zip
 * through native unzip calls, while a progress bar and a percentage label track the bytes written.
 * Update holds the scene while is_extra_zip is true. Otherwise it loads "logo_and_updater" once a
 * second of real time has passed, so the scene changes straight away when no archive exists.
 * Extraction runs as a coroutine that yields at most every m_update_delay seconds so the UI can
 * redraw.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using Ionic.Zip;
using JsonFx.Json;

public class ExtraObb : MonoBehaviour {

	private const string LIBNAME = "sqlite_unity_plugin";
	UITexture m_progress_texture;
	UILabel m_progress_label;
	static public readonly string program_version = "1.7.0";
	private float proWidth;
	/// <summary>
	/// Set before extraction starts and cleared on each failure exit and after the archive is
	/// deleted; Update waits while it is true.
	/// </summary>
	private bool is_extra_zip = false;
	readonly float m_update_delay = 0.3f;

	/// <summary>
	/// Position of one entry in the archive, recorded in a first pass so the second pass can seek
	/// straight back to each entry.
	/// </summary>
	class ZipFileData
	{
		public int filenum;
		public int filepos;
		public string filename;
	}
	
	void init()
	{
		m_progress_label = transform.Find("Camera/update/progress/label_ver_progress").GetComponent<UILabel>();
		m_progress_texture = transform.Find("Camera/update/progress/progress").GetComponent<UITexture>();
		// Full width of the bar at load; progress is drawn as a fraction of it.
		proWidth = m_progress_texture.width;
	}
	
	// Use this for initialization
	void Start () {
		Debug.LogError("ExtraObb   start!!!!");
		init();
		AndroidJavaObject activityclass = new AndroidJavaClass("com.zero.defenders.UnityPlayerNativeActivity").GetStatic<AndroidJavaObject>("myActivity");
		string temp = activityclass.Call<string>("getObbName");
		string obb_name = temp + "obb";
		string zip_name = temp + "zip";
		temp = activityclass.Call<string>("getObbAddress");
		
		// The folder returned by getObbAddress with "obb" appended is the archive path checked
		// below.
		string obb_src = temp + "obb";
		string zip_des = GTResourceManagerBase.GetExtPath() + "/" + program_version + ".zip";
		
		Debug.LogError("obb_src  " + obb_src);
		Debug.LogError("zip_des  " + zip_des);
		if(File.Exists(obb_src))
		{
			is_extra_zip = true;
			Debug.LogError("find file2  " + temp);
			// The archive is renamed to <ext path>/1.7.0.zip, which is the path the coroutine
			// opens and finally deletes.
			File.Move(obb_src, zip_des);
			File.Delete(obb_src);
			StartCoroutine(ExtractResFromCPlus(zip_des));
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(Time.realtimeSinceStartup > 1 && !is_extra_zip)
		{
			Application.LoadLevel("logo_and_updater");
		}
	}

	private IEnumerator ExtractResFromCPlus(string path)
	{

		string output_dir = GTResourceManagerBase.GetExtPath();
		
		// A 2 MB working buffer in native memory, released with FreeUnZipBuffer on every exit
		// after it is allocated.
		const int unZipBufflen = 2 * 1024 * 1024;
		if (!MallocUnZipBuffer(unZipBufflen))
		{
			Debug.LogError("can't malloc memery");
			is_extra_zip = false;
			yield break;
		}
		
		IntPtr zip = OpenZipArchive(path);
		if (zip == IntPtr.Zero)
		{
			Debug.LogError(string.Format("open zip archive : {0} failed!", path));
			FreeUnZipBuffer();
			is_extra_zip = false;
			yield break;
		}
		if (!GotoFirstFileInZipArchive(zip))
		{
			Debug.LogError(string.Format("goto first file failed!"));
			CloseZipArchive(zip);
			FreeUnZipBuffer();
			is_extra_zip = false;
			yield break;
		}
		
		// The frame rate cap is raised during extraction so the coroutine resumes more often; the
		// saved value is restored at the end.
		int targetFrameRate = Application.targetFrameRate;
		Application.targetFrameRate = 120;
		
		ulong filenum = 0;
		ulong filepos = 0;
		ulong extraSize = 0;
		ulong extraSizeAll = 0;
		IntPtr filepath = IntPtr.Zero;
		List<ZipFileData> filelist = new List<ZipFileData>();
		int count = 0;
		bool findnext = true;
		// First pass: walks every entry, adds the size each one reports to extraSizeAll for the
		// percentage, and keeps its name and position. PtrToStringAnsi copies the native name
		// string before the cursor moves on.
		while (findnext)
		{
			if (GetCurrentFileInfoInZipArchive(zip, ref filepath, ref extraSize, ref filenum, ref filepos))
			{
				count++;
				extraSizeAll += extraSize;
				ZipFileData data = new ZipFileData();
				data.filename = Marshal.PtrToStringAnsi(filepath);
				data.filenum = (int)filenum;
				data.filepos = (int)filepos;
				filelist.Add(data);
			}
			findnext = GotoNextFileInZipArchive(zip);
		}
		
		// Reused as the running count of bytes written in the second pass.
		extraSize = 0;
		float updateTime = Time.realtimeSinceStartup;	
		foreach(ZipFileData item in filelist)
		{
			if (GotoFilePosInZipArchive(zip, item.filenum, item.filepos))
			{
				string output = string.Format("{0}/{1}", output_dir, item.filename);
				// Entry names come from the archive, so a name like "../x" could resolve outside
				// output_dir; such entries are skipped.
				if (!IsInsideFolder(output_dir, output))
				{
					Debug.LogError("skip entry outside output folder: " + item.filename);
					continue;
				}
				Debug.LogError("output=" + output);
				FileInfo fi = new FileInfo(output);
				if (!fi.Directory.Exists)
				{
					fi.Directory.Create();
				}
				
				if (BeginUnCompress(zip, output))
				{
					int extra = UnCompress(zip);					
					// UnCompress is called until it returns 0. Positive results are added to the
					// written total; other nonzero results are not counted but do not end the
					// loop.
					while (extra != 0)
					{	
						if (extra > 0)
						{
							extraSize += (ulong)extra;
						}
						extra = UnCompress(zip);
						// Progress is refreshed and a frame yielded at most once per 0.3 s; for
						// example, 50 MB written of 200 MB shows 25%.
						if (Time.realtimeSinceStartup - updateTime >= m_update_delay)
						{
							updateTime = Time.realtimeSinceStartup;
							UpdateProgress((int)(extraSize/(float) extraSizeAll * 100f));
							yield return 0;
						}
						
					}
					EndUnCompress(zip);
				}
			}
		}
		Debug.LogError("ExtractResFromCPlus finished  path=" + path);
		CloseZipArchive(zip);
		FreeUnZipBuffer();
		// Deleting the consumed archive also clears is_extra_zip, which lets Update load the next
		// scene.
		if(File.Exists(path))
		{
			File.Delete(path);
			is_extra_zip = false;
		}
		Application.targetFrameRate = targetFrameRate;
	}
	
	/// <summary>
	/// Resolves both paths and tests that the target lies under baseDir. The trailing separator
	/// keeps "/data/out" from accepting "/data/output/f". GetFullPath collapses "..", so
	/// "/data/out/../x" becomes "/data/x" and fails. Paths rejected with ArgumentException return
	/// false.
	/// </summary>
	public static bool IsInsideFolder(string baseDir, string path)
	{
		try
		{
			string root = Path.GetFullPath(baseDir + "/");
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
			{
				root += Path.DirectorySeparatorChar;
			}
			string full = Path.GetFullPath(path);
			return full.StartsWith(root, StringComparison.Ordinal);
		}
		catch (ArgumentException)
		{
			return false;
		}
	}
	
	void UpdateProgress(float progress)
	{
		if (m_progress_label != null)
		{
			m_progress_label.text = string.Format("{0}%", progress);
		}
		
		if (m_progress_texture != null)
		{
			// With proWidth 400 and progress 25, the width becomes 100 and the UV width 0.25, so
			// the texture is cropped rather than squeezed.
			m_progress_texture.width = (int)(proWidth * (progress / 100f));
			
			m_progress_texture.uvRect = new Rect(0, 0, m_progress_texture.width / proWidth, 1);
		}	
	}
	
	/// <summary>
	/// Native unzip calls used above. MallocUnZipBuffer pairs with FreeUnZipBuffer, OpenZipArchive
	/// returns the handle later passed to CloseZipArchive, and each entry is written between
	/// BeginUnCompress and EndUnCompress.
	/// </summary>
	[DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
	private static extern bool MallocUnZipBuffer(int size);
	
	[DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
	private static extern void FreeUnZipBuffer();
	
	[DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
	private static extern IntPtr OpenZipArchive([MarshalAs(UnmanagedType.LPStr)]string path);
	
	[DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
	private static extern IntPtr CloseZipArchive(IntPtr content);
	
	[DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
	private static extern bool GotoFirstFileInZipArchive(IntPtr content);
	
	[DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
	private static extern bool GotoNextFileInZipArchive(IntPtr content);
	
	[DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
	private static extern bool GotoFilePosInZipArchive(IntPtr content, int ufileNum, int ufilePos);
	
	[DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
	private static extern bool GetCurrentFileInfoInZipArchive(
		IntPtr content, ref IntPtr path, ref UInt64 size, ref UInt64 ufileNum, ref UInt64 ufilePos);
	
	[DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
	private static extern bool IsCurrentFileNameStartWith(IntPtr content, [MarshalAs(UnmanagedType.LPStr)]string str);
	
	[DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
	private static extern bool BeginUnCompress(IntPtr content, [MarshalAs(UnmanagedType.LPStr)]string path);
	
	[DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
	private static extern int UnCompress(IntPtr content);
	
	[DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
	private static extern bool EndUnCompress(IntPtr content);
}
