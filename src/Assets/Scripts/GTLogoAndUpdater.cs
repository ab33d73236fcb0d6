using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Threading;
using System.Runtime.InteropServices;
using LitJson;


public class GTLogoAndUpdater : MonoBehaviour 
{
    private const string LIBNAME = "sqlite_unity_plugin";

    public static readonly string s_DbHideName = "UI.PAK";
    public static readonly string s_DbHideName_English = "UI_English.PAK";
    public static readonly string s_LuaHideName = "activities.lua.txt";
    public static readonly string program_version = "1.7.0";
	/// <summary>
	/// Both values are read once, when the class's static fields are initialized, and are then
	/// reused in every version request URL built by RequestVersion.
	/// </summary>
	private  	static string channel = Language.channel;
    private static string host = Hosts.updateServer;
    
    /// <summary>
    /// Set to true by deleteBigRes whenever resources are wiped for a full re-extraction or a
    /// full-package update; it is public so that other code can read it later.
    /// </summary>
    public static bool  isFirstDownload = false;
    public static readonly string shared_fonts_path = "Assets/Defenders/Res Internal/shared fonts.prefab";
    public static readonly string Localization_path = "text/Localization/Localization";
    public enum NetState
    {
        None = 0,
        Wifi,
        Mobile,
    }

    /// <summary>
    /// The resource version this install currently holds, in "major.minor.patch" form. It starts as
    /// program_version, is replaced by ReadResVersion, and advances to each package's version as
    /// OnOneFileDone applies it. It is also sent to the server as the version query parameter.
    /// </summary>
    private static string m_res_version = program_version;

    public static AssetBundle m_FontAssetBundle = null;
    public static AssetBundle m_LocalAssetBundle = null;

    public static UnityEngine.Object[] m_ShareFonts = null;
    /// <summary>
    /// Set by ReadResVersion when no resource version is stored or the stored one is older than the
    /// program. OnUpdateFadeInDone then wipes the resource folders and runs ExtractFilesFromAPK
    /// before any server check.
    /// </summary>
    bool m_need_extract_internal_res = false;
    /// <summary>
    /// True when the server asks for complete resource packages rather than incremental ones. It
    /// then selects the url_full, md5_full and size_full fields instead of the *_update ones
    /// everywhere sizes and downloads are computed.
    /// </summary>
    bool m_need_full_res = false;


    /// <summary>
    /// Each extraction pass asks for a 2 MB buffer here before opening an archive and gives it back
    /// with FreeUnZipBuffer after closing the archive, including on the early open and first-entry
    /// failures.
    /// </summary>
    [DllImport("sqlite_unity_plugin", CallingConvention = CallingConvention.Cdecl, EntryPoint = "MallocUnZipBuffer")]        
    ////是给ZipArchiveUnity.cpp提供缓存的接口，
     static extern bool MallocUnZipBuffer(
                        Int32 size);


    [DllImport("sqlite_unity_plugin", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FreeUnZipBuffer")]    
    ////是清除缓存的接口。
    static extern void FreeUnZipBuffer();


    /// <summary>
    /// Returns IntPtr.Zero on failure. Both extractors test for that and free the buffer before
    /// giving up.
    /// </summary>
    [DllImport("sqlite_unity_plugin", CallingConvention = CallingConvention.Cdecl, EntryPoint = "OpenZipArchive")]    
    //****是打开一个zip文件句柄.
    static extern System.IntPtr OpenZipArchive(
                    [MarshalAs(UnmanagedType.LPStr)]   
                    string  path);
                                    

    [DllImport("sqlite_unity_plugin", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CloseZipArchive")]
    //是关闭一个zip文件句柄的接口
    static extern System.IntPtr CloseZipArchive(
                                System.IntPtr content);


    [DllImport("sqlite_unity_plugin", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GotoFirstFileInZipArchive")]
    //表明是跳转到unzip中的第一个文件。
    static extern bool GotoFirstFileInZipArchive(
                                System.IntPtr content);


    [DllImport("sqlite_unity_plugin", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GotoNextFileInZipArchive")]
    //跳转到下一个文件。   
    static extern bool GotoNextFileInZipArchive(
                                System.IntPtr content);
        

    [DllImport("sqlite_unity_plugin", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GotoFilePosInZipArchive")]  
    //这个能跳到指定的文件
    static extern bool GotoFilePosInZipArchive(
                                System.IntPtr content,                                
                                Int32 ufileNum,                                
                                Int32 ufilePos);        
        
    /// <summary>
    /// Fills in the entry's name as a native ANSI string, its size, and the two position numbers
    /// that GotoFilePosInZipArchive later uses to seek straight back to this entry during the
    /// second pass.
    /// </summary>
    [DllImport("sqlite_unity_plugin", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetCurrentFileInfoInZipArchive")]
    //获取当前文件的详细信息
    static extern bool GetCurrentFileInfoInZipArchive(
                                System.IntPtr content,                                
                                ref System.IntPtr path,
                                ref System.UInt64 size,
                                ref System.UInt64 ufileNum,
                                ref System.UInt64 ufilePos);
        

    [DllImport("sqlite_unity_plugin", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IsCurrentFileNameStartWith")]
    //判断当前文件的文件名是不是某个开始字符串
    static extern bool IsCurrentFileNameStartWith(
                                System.IntPtr content,
                                [MarshalAs(UnmanagedType.LPStr)]   
                                string str);        
        

    /// <summary>
    /// BeginUnCompress, UnCompress and EndUnCompress form one sequence per entry. UnCompress is
    /// called repeatedly and returns the bytes it just wrote (&gt;0), 0 when the entry is finished,
    /// or -1 when the device has no more storage, and every started entry is closed with
    /// EndUnCompress.
    /// </summary>
    [DllImport("sqlite_unity_plugin", CallingConvention = CallingConvention.Cdecl, EntryPoint = "BeginUnCompress")]
    //开始解压当前文件
    static extern bool BeginUnCompress(
                                System.IntPtr content,                                
                                [MarshalAs(UnmanagedType.LPStr)]   
                                string path);
        
    [DllImport("sqlite_unity_plugin", CallingConvention = CallingConvention.Cdecl, EntryPoint = "UnCompress")]
    //解压当前文件
    static extern int UnCompress(
                                System.IntPtr content);                                                                
        
    [DllImport("sqlite_unity_plugin", CallingConvention = CallingConvention.Cdecl, EntryPoint = "EndUnCompress")]
    //结束解压当前文件
    static extern bool EndUnCompress(
                                System.IntPtr content);

    /// <summary>
    /// Hashes the bytes with MD5 and renders the 16-byte digest as 32 lowercase hex characters, two
    /// per byte through "x2" (a byte of 10 becomes "0a"). Internal asset bundles are stored under
    /// these hashes of their asset paths.
    /// </summary>
    public static string GetMD5(byte[] src)
    {
        MD5 md5 = MD5.Create();
        byte[] byte_array = md5.ComputeHash(src);        
        md5.Clear();   
        StringBuilder md5String = new StringBuilder();
        for (int i = 0; i < byte_array.Length; i++)
            md5String.Append(byte_array[i].ToString("x2"));                       
        return md5String.ToString();
    }
    
    /// <summary>
    /// Sends this device's ID and its advertising identifier to the background server as a query
    /// string. It waits for the request to finish and ignores the response. Start launches it only
    /// for App Store builds.
    /// </summary>
    IEnumerator sendIDFAToServer() 
    {
        string forStr = "http://{0}/master/duoluotaitanGM/tmp_process/record_idfa.php?device_id={1}&idfa={2}";
        forStr = string.Format(forStr,Hosts.backGroundServer,GetDeviceID(),ZSInterface.getIosIDFA()); 
        WWW re = new WWW(forStr);
        yield return re;
    }

    /// <summary>
    /// Asks the Java activity for its device ID. It needs the Android activity returned by
    /// GetAndroidActivity to exist.
    /// </summary>
    public static string GetDeviceID()
    {
        return GetAndroidActivity().Call<string>("GetDeviceID");
    }


    
    /// <summary>
    /// Locates the shared-fonts bundle by its hashed name: "Assets/" is stripped from the prefab
    /// path, the rest is MD5-hashed, and the file is loaded from &lt;data
    /// path&gt;/InterAssetBundles/&lt;platform folder&gt;/&lt;hash&gt;. The result is passed back
    /// through holder because a coroutine cannot return a value, and holder gets null when the load
    /// fails.
    /// </summary>
    IEnumerator loadFontAssetBundleAsyn(AssetBundleHolder holder)
    {
        string path = shared_fonts_path.Substring("Assets/".Length);        
        string md5 = GetMD5(Encoding.UTF8.GetBytes(path));
        string name = "/InterAssetBundles/" + GTResourceManagerBase.GetPlatformFolderForAssetBundles(Application.platform) + "/" + md5;        
        name = GTResourceManagerBase.GetDataPath() + name;
        WWW www = new WWW(name);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            holder.assetBundle = www.assetBundle;
        }
        else
        {
            holder.assetBundle = null;
            GTDebug.LogError(www.error);
        }
    }
 
    /// <summary>
    /// A mutable box that lets a loading coroutine hand its AssetBundle back to the coroutine that
    /// yielded on it.
    /// </summary>
    public class AssetBundleHolder
    {
        public AssetBundle assetBundle;
    }

    /// <summary>
    /// Records an entry chosen in the first pass over a zip archive: its name and the native
    /// position pair used to seek back to it when it is extracted in the second pass.
    /// </summary>
    private class ZipFileData
    {
        public int filenum;
        public int filepos;
        public string filename;
    }

    void showBanner()
    {
    }

    void onBannerLoaded()
    {
    }

    void onBannerClick()
    {
    }

    /// <summary>
    /// Runs once when the component starts. It registers the session, loads localization, binds the
    /// UI references, picks the progress bar variant, resolves fonts and then starts playLogoCg.
    /// The SD-card check returns early, so none of the UI setup or the update flow happens when the
    /// external path is empty.
    /// </summary>
    IEnumerator Start()
    {
        ZSInterface.init(GetAndroidActivity());
        // Reading the version here also sets m_need_extract_internal_res, which decides later
        // whether OnUpdateFadeInDone extracts the APK resources or goes straight to the version
        // request.
        m_res_version = ReadResVersion();
        UserActionUploader.uploadAction(UserActionUploader.Action.GameBegin, m_res_version);
        GTDebug.LogError("GTLogoAndUpdater Start");

        //appflyer统计
        AppFlyerInterface.init();

        if (ZSInterface.isAppstore)
        {
            StartCoroutine(sendIDFAToServer());
        }
        // Stops the screen from dimming during what may be a long extraction or download.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        if (m_ShowIad)
        {
            showBanner();
        }

        // 读取编码

        UnityEngine.Object locaOb = Resources.Load(Localization_path);

        if(locaOb == null)
        {            
            if (m_LocalAssetBundle == null)
            {
                AssetBundleHolder holder = new AssetBundleHolder();
                yield return StartCoroutine(loadLocalAssetBundleAsyn(holder));
                m_LocalAssetBundle = holder.assetBundle;
            }

            if (m_LocalAssetBundle != null)
            {
                locaOb = m_LocalAssetBundle.mainAsset;
                if (m_LocalAssetBundle != null)
                {
                    m_LocalAssetBundle.Unload(false);
                    m_LocalAssetBundle = null;
                }
                
            }
            else
            {
                GTDebug.LogError("m_LocalAssetBundle == null");
            }
            
        }

        // Later steps in Start call Localization.Get for every UI string, so a failed load here
        // only logs an error and startup carries on.
        if (locaOb != null)
        {
            TextAsset ta = locaOb as TextAsset;
            if (ta != null)        
            {
                Localization.LoadCSV(ta);
                Localization.language = Language.languageName;
            }
            else
            {
                GTDebug.LogError("GTLogoAndUpdater::getLocalizationObjFail!!Type is not TextAsset!!!");
            }
        }
        else
        {
            GTDebug.LogError("GTLogoAndUpdater::getLocalizationObjFail!!");
        }
        

		if(Language.nation == Language.Nation.China && ZSInterface.isAppstore ){
            ZSTalkingData.init("YOUR_TALKINGDATA_APP_ID", "AppStore");
		}



        if (ZSInterface.isAppstore)
        {
            GTAppListener.create();
        }

        // 检测存储介质
        if (string.IsNullOrEmpty(GTResourceManagerBase.GetExtPath()))
        {   
            GetAndroidActivity().Call("OpenDialog", new object[] { string.Empty, "检测不到SD卡，请确保安装与设置正确后重新进入游戏。", new PathErrorDialogClickListener() });
            yield break;
        }        


        Application.targetFrameRate = 60;

        m_panel_logo = this.gameObject.transform.Find("Camera/logo").gameObject;

        m_logo_cover = this.gameObject.transform.Find("Camera/logo/cover").GetComponent<UITexture>();


        m_panel_update = this.gameObject.transform.Find("Camera/update").gameObject;
                
        m_update_cover = this.gameObject.transform.Find("Camera/update/cover").GetComponent<UITexture>();
        m_update_label = this.gameObject.transform.Find("Camera/update/label_state").GetComponent<UILabel>();
        // The lock is created here and not in a field initializer, and UpdateFileSize returns
        // early while it is still null. OnFileWrite and UpdateFileSize use it to share the
        // download byte counters.
        m_lock = new System.Object();
        m_update_label.text = Localization.Get("LABEL_STATE_CHECK_VERSION");
        m_dialog_label_button = this.gameObject.transform.Find("Camera/update/dialog/label_button_beauty").GetComponent<UILabel>();
        m_dialog_label_title = this.gameObject.transform.Find("Camera/update/dialog/label_0").GetComponent<UILabel>();
        m_dialog_label_size = this.gameObject.transform.Find("Camera/update/dialog/label_1").GetComponent<UILabel>();
        m_dialog_label_netstate = this.gameObject.transform.Find("Camera/update/dialog/label_2").GetComponent<UILabel>();
        m_dialog_label_one_text = this.gameObject.transform.Find("Camera/update/dialog/label_3").GetComponent<UILabel>();
        m_dialog = this.gameObject.transform.Find("Camera/update/dialog").gameObject;
        m_dialog_button = this.gameObject.transform.Find("Camera/update/dialog/button").GetComponent<UITexture>();

        m_progress = this.gameObject.transform.Find("Camera/update/progress").gameObject;
        m_progress_texture = this.gameObject.transform.Find("Camera/update/progress/progress").GetComponent<UITexture>();
        // Only these two nations choose between localized progress bars. The LanguageSelect
        // preference defaults to 1 when absent: 0 shows the Chinese bar, 1 the English bar, and
        // any other value falls back to the plain bar. Each branch activates its own bar and
        // background and hides the other two pairs.
        if (Language.nation == Language.Nation.Malaysia || Language.nation == Language.Nation.Africa)
        {
            int mark = 1;
            if (PlayerPrefs.HasKey("LanguageSelect"))
            {
                mark = PlayerPrefs.GetInt("LanguageSelect");
            }

            if (mark == 0)
            {
                m_progress_texture = this.gameObject.transform.Find("Camera/update/progress/malaysia_chinese_progress").GetComponent<UITexture>();
                this.gameObject.transform.Find("Camera/update/progress/malaysia_chinese_progress").gameObject.SetActive(true);
                this.gameObject.transform.Find("Camera/update/progress/malaysia_chinese_bg").gameObject.SetActive(true);
                this.gameObject.transform.Find("Camera/update/progress/malaysia_english_progress").gameObject.SetActive(false);
                this.gameObject.transform.Find("Camera/update/progress/malaysia_english_bg").gameObject.SetActive(false);
                this.gameObject.transform.Find("Camera/update/progress/progress").gameObject.SetActive(false);
                this.gameObject.transform.Find("Camera/update/progress/bg").gameObject.SetActive(false);
            }
            else if (mark == 1)
            {
                m_progress_texture = this.gameObject.transform.Find("Camera/update/progress/malaysia_english_progress").GetComponent<UITexture>();
                this.gameObject.transform.Find("Camera/update/progress/malaysia_chinese_progress").gameObject.SetActive(false);
                this.gameObject.transform.Find("Camera/update/progress/malaysia_chinese_bg").gameObject.SetActive(false);
                this.gameObject.transform.Find("Camera/update/progress/malaysia_english_progress").gameObject.SetActive(true);
                this.gameObject.transform.Find("Camera/update/progress/malaysia_english_bg").gameObject.SetActive(true);
                this.gameObject.transform.Find("Camera/update/progress/progress").gameObject.SetActive(false);
                this.gameObject.transform.Find("Camera/update/progress/bg").gameObject.SetActive(false);
            }
            else
            {
                m_progress_texture = this.gameObject.transform.Find("Camera/update/progress/progress").GetComponent<UITexture>();
                this.gameObject.transform.Find("Camera/update/progress/malaysia_chinese_progress").gameObject.SetActive(false);
                this.gameObject.transform.Find("Camera/update/progress/malaysia_chinese_bg").gameObject.SetActive(false);
                this.gameObject.transform.Find("Camera/update/progress/malaysia_english_progress").gameObject.SetActive(false);
                this.gameObject.transform.Find("Camera/update/progress/malaysia_english_bg").gameObject.SetActive(false);
                this.gameObject.transform.Find("Camera/update/progress/progress").gameObject.SetActive(true);
                this.gameObject.transform.Find("Camera/update/progress/bg").gameObject.SetActive(true);
            }
        }

        // The bar's full width is recorded once. UpdateProgress then scales the width from this
        // value, so it must be taken before any progress is shown.
        proWidth = m_progress_texture.width;
        m_progress_poly = this.gameObject.transform.Find("Camera/update/progress/poly").GetComponent<UITexture>();
        m_progress_label = this.gameObject.transform.Find("Camera/update/progress/label_ver_progress").GetComponent<UILabel>();
        m_label_ver_self = this.gameObject.transform.Find("Camera/update/progress/label_ver_0").GetComponent<UILabel>();
        m_label_ver_server = this.gameObject.transform.Find("Camera/update/progress/label_ver_1").GetComponent<UILabel>();

        m_poly_frames = new Texture2D[3];
        m_poly_frames[0] = Resources.Load<Texture2D>("ui/update/poly");
        m_poly_frames[1] = Resources.Load<Texture2D>("ui/update/poly_2");
        m_poly_frames[2] = Resources.Load<Texture2D>("ui/update/poly_3");
        m_poly_frame = 0;
        m_poly_update_time = Time.realtimeSinceStartup;

        m_dialog_label_title.text = Localization.Get("LABEL_0");
        // The Java side returns an int that is cast to NetState (0 None, 1 Wifi, 2 Mobile). A
        // value outside these three leaves the label's text unchanged.
        switch (GetNetState())
        {
            case NetState.Wifi:
                m_dialog_label_netstate.text = Localization.Get("LABEL_2_WIFI");
                break;
            case NetState.Mobile:
                m_dialog_label_netstate.text = Localization.Get("LABEL_2_MOBILE");
                break;
            case NetState.None:
                m_dialog_label_netstate.text = string.Empty;
                break;
        }

        // Builds a 2x2 opaque black texture in code for the logo cover, so no asset has to be
        // loaded for it.
        Texture2D black = new Texture2D(2, 2, TextureFormat.ARGB32, false);
        Color c = new Color(0, 0, 0, 1);
        black.SetPixel(0, 0, c);
        black.SetPixel(0, 1, c);
        black.SetPixel(1, 0, c);
        black.SetPixel(1, 1, c);
        black.Apply();
        m_logo_cover.mainTexture = black;

        //update res version
        m_res_version = ReadResVersion();

        // The bundle is kept in a static field, so a later run of Start in the same process reuses
        // it instead of loading it again.
        if (m_FontAssetBundle == null)
        {
            AssetBundleHolder holder = new AssetBundleHolder();
            yield return StartCoroutine(loadFontAssetBundleAsyn(holder));
            m_FontAssetBundle = holder.assetBundle;
        }

        // The bundle's main asset is expected to be a GameObject whose SharedObjects list holds
        // the normal font at index 0 and, optionally, the decorative font at index 1. Any label
        // whose GameObject name contains "beauty" gets the decorative font, and all other labels
        // get the normal one. With only one font, both kinds of label use it.
        if (m_FontAssetBundle != null)
        {
            UnityEngine.Object ob = m_FontAssetBundle.mainAsset;
            GameObject fontHolderObj = ob as GameObject;
            if (fontHolderObj != null)
            {
                SharedObjects fontHolder = fontHolderObj.GetComponent<SharedObjects>();
                m_ShareFonts = fontHolder.objects;
                Font normalFont = m_ShareFonts[0] as Font;
                Font beautyFont = normalFont;
                if (m_ShareFonts.Length > 1 && m_ShareFonts[1] != null)
                {
                    beautyFont = m_ShareFonts[1] as Font;
                }

                UILabel[] labels = this.gameObject.GetComponentsInChildren<UILabel>(true);
                for (int i = 0, imax = labels.Length; i != imax; ++i)
                {
                    UILabel la = labels[i];

                    if (la.gameObject.name.Contains("beauty"))
                    {
                        la.trueTypeFont = beautyFont;
                    }
                    else
                    {
                        la.trueTypeFont = normalFont;
                    }
                }
            }
        }
        else
        {
            m_ShareFonts = new UnityEngine.Object[2];
            UILabel[] labels = this.gameObject.GetComponentsInChildren<UILabel>(true);
            for (int i = 0, imax = labels.Length; i != imax; ++i)
            {
                UILabel la = labels[i];

                if (la.gameObject.name.Contains("beauty"))
                {
                    if (m_ShareFonts[1] == null)
                    {
                        m_ShareFonts[1] = la.trueTypeFont;
                        if (m_ShareFonts[1] != null && m_ShareFonts[0] != null)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    if (m_ShareFonts[0] == null)
                    {
                        m_ShareFonts[0] = la.trueTypeFont;
                        if (m_ShareFonts[1] != null && m_ShareFonts[0] != null)
                        {
                            break;
                        }
                    }
                }
            }

            if (m_ShareFonts[0] == null && m_ShareFonts[1] == null)
            {
                m_ShareFonts = null;
            }
            else if (m_ShareFonts[0] == null && m_ShareFonts[1] != null)
            {
                m_ShareFonts[0] = m_ShareFonts[1];
            }
            else if (m_ShareFonts[1] == null && m_ShareFonts[0] != null)
            {
                m_ShareFonts[1] = m_ShareFonts[0];
            }
        }

        StartCoroutine(playLogoCg());

    }


    /// <summary>
    /// Mirrors loadFontAssetBundleAsyn for the localization CSV. For example, the path
    /// "Assets/Defenders/Resources/text/Localization/Localization.txt" becomes
    /// "Defenders/Resources/text/Localization/Localization.txt", and its MD5 hex string is the file
    /// name under InterAssetBundles/&lt;platform folder&gt;.
    /// </summary>
    IEnumerator loadLocalAssetBundleAsyn(AssetBundleHolder holder)
    {
        string p = "Assets/Defenders/Resources/" + Localization_path + ".txt";
        string path = p.Substring("Assets/".Length);
        string md5 = GetMD5(Encoding.UTF8.GetBytes(path));
        string name = "/InterAssetBundles/" + GTResourceManagerBase.GetPlatformFolderForAssetBundles(Application.platform) + "/" + md5;
        name = GTResourceManagerBase.GetDataPath() + name;
        WWW www = new WWW(name);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            holder.assetBundle = www.assetBundle;
        }
        else
        {
            holder.assetBundle = null;
            GTDebug.LogError(" holder.assetBundle = null .www.error = " + www.error);
        }
    }


    /// <summary>
    /// Applies the screen scaling and waits two end-of-frame points, so the update panel is laid
    /// out before the cover is hidden. It then starts the extract-or-request flow and shows the
    /// update panel.
    /// </summary>
    IEnumerator playLogoCg()
    {

       
        setScreenResolution();        

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        m_update_cover.gameObject.SetActive(false);
        OnUpdateFadeInDone();
        OnShowUpdate();        
    }

    private void UpdateLabel(string text)
    {
        m_update_label.text = text;
    }


    /// <summary>
    /// Packs a "major.minor.patch" string into one comparable integer, major*1,000,000 +
    /// minor*1,000 + patch, so "1.7.0" becomes 1,007,000. It needs at least three numeric parts,
    /// and the ordering only holds while minor and patch stay below 1000.
    /// </summary>
    public static int ConvertVersion(string ver)
    {
        string[] vers = ver.Split('.');
        return Convert.ToInt32(vers[0]) * 1000 * 1000 + Convert.ToInt32(vers[1]) * 1000 + Convert.ToInt32(vers[2]);
    }

    public static int GetResVersion()
    {
        return ConvertVersion(m_res_version);
    }

    public static string GetResVersionString()
    {
        return m_res_version;
    }

    public static int GetProgramVersion()
    {
        return ConvertVersion(program_version);
    }

    /// <summary>
    /// Returns the stored resource version and decides whether bundled resources must be unpacked
    /// again. If nothing is stored, or the stored version is older than program_version, it flags
    /// extraction, sets the ResVersion preference to 0 and returns the program version. An older
    /// res_version.txt is deleted in that case. Otherwise the stored string is returned unchanged.
    /// </summary>
    string ReadResVersion()
    {
        string version = null;


        string path = GTResourceManagerBase.GetExtPath() + "/res_version.txt";
        PlayerPrefs.DeleteKey("res_versiontxt");
        if (PlayerPrefs.HasKey("res_versiontxt"))
        {
            version = PlayerPrefs.GetString("res_versiontxt");
        }
        else if (File.Exists(path))
        {
            version = File.ReadAllText(path);
        }


       
        if (string.IsNullOrEmpty(version))
        {			
           // ResVersion 0 marks the resources as not yet brought up to date. OnOneFileDone sets it
           // to 1 after the last package has been applied.
           PlayerPrefs.SetInt("ResVersion", 0);
            m_need_extract_internal_res = true;
            version = m_res_version;
        }

        else if (ConvertVersion(version) < ConvertVersion(program_version))
        {
            File.Delete(path);
            m_need_extract_internal_res = true;
            PlayerPrefs.SetInt("ResVersion", 0);
            version = program_version;
        }
        m_need_full_res = false;

        return version;      
        
    }
    /// <summary>
    /// Stores the version both in res_version.txt and in the res_versiontxt preference.
    /// deleteBigRes(true) removes both copies again.
    /// </summary>
    void WriteResVersion(string version)
    {
        string path = GTResourceManagerBase.GetExtPath() + "/res_version.txt";
        File.WriteAllText(path, version);
        PlayerPrefs.SetString("res_versiontxt", version);
    }

    public static float ExtractFilesTime = 0f;
    /// <summary>
    /// Unpacks the resources bundled inside the APK into the external path in two passes. The first
    /// pass collects the matching entries and their total uncompressed size, and the second pass
    /// seeks to each entry and decompresses it in chunks, yielding so that the progress bar can
    /// update. When it finishes it records the resource version and sets m_to_request, which makes
    /// Update start the server version check.
    /// </summary>
    IEnumerator ExtractFilesFromAPK()
    {
        string output_dir = GTResourceManagerBase.GetExtPath();
        yield return 0;
        ExtractFilesTime =  0;
        float time = Time.realtimeSinceStartup;

        string root = "assets";
        string asset_assetbundle_filter = root + "/AssetBundles";
        string asset_inter_assetbundle_filter = root + "/InterAssetBundles";
        string asset_bin_filter = root + "/bin";



        string path = Application.streamingAssetsPath;
        path = path.Substring("jar:file://".Length, path.Length - "jar:file://".Length);
        string apk = path.Substring(0, path.Length - "!/assets".Length);

        int unZipBufflen = 2 * 1024 * 1024;

        if (!MallocUnZipBuffer(unZipBufflen))
        {
            Debug.LogError("can't malloc memery");
            yield break;
        }


        IntPtr zip = OpenZipArchive(apk);

        if (zip == IntPtr.Zero)
        {
            Debug.LogError(string.Format("open zip archive : {0} failed!", path));
            FreeUnZipBuffer();
            yield break;
        }

        if (!GotoFirstFileInZipArchive(zip))
        {
            Debug.LogError(string.Format("goto first file failed!"));
            CloseZipArchive(zip);
            FreeUnZipBuffer();
            yield break;
        }
        int oldtarget = Application.targetFrameRate;
        // The frame-rate target is raised while unpacking, since each frame only processes a slice
        // of the work between yields. The previous value is restored when extraction completes.
        Application.targetFrameRate = 120;
        
        UInt64 filenum = 0;
        UInt64 filepos = 0;
        UInt64 extraSize = 0;
        UInt64 extraSizeAll = 0;
        IntPtr filepath = IntPtr.Zero;

        List<ZipFileData> filelist = new List<ZipFileData>();
        int count = 0;
        bool findnext = true;
        while(findnext)
        {
            // Selects entries under "assets" except those under "assets/bin" and
            // "assets/InterAssetBundles". GetCurrentFileInfoInZipArchive is called last, so size
            // and position are only read for entries that pass the name checks. extraSizeAll adds
            // up their sizes as the denominator for progress.
            if (!IsCurrentFileNameStartWith(zip, asset_bin_filter) 
                && !IsCurrentFileNameStartWith(zip, asset_inter_assetbundle_filter) 
                && IsCurrentFileNameStartWith(zip, root)
                && GetCurrentFileInfoInZipArchive(zip, ref filepath, ref extraSize, ref filenum, ref filepos )
                )
            {
                count += 1;
                extraSizeAll += extraSize;
                ZipFileData data = new ZipFileData();
                data.filename = Marshal.PtrToStringAnsi(filepath);
                data.filenum = (int)filenum;
                data.filepos = (int)filepos;
                filelist.Add(data);
            }


            findnext = GotoNextFileInZipArchive(zip);
        }


        
        extraSize = 0;
        float updateTime = Time.realtimeSinceStartup;

        foreach (ZipFileData item in filelist)
        {
            if (GotoFilePosInZipArchive(zip, item.filenum, item.filepos))
            {
                // The leading "assets" is cut from the entry name, so "assets/db/a.db" is written
                // to <ext path>/db/a.db. The parent directory is created first because the native
                // writer needs it to exist.
                string output = String.Format("{0}{1}", output_dir, item.filename.Substring(root.Length));
                FileInfo fi = new FileInfo(output);
                if (!fi.Directory.Exists)
                {
                    fi.Directory.Create();
                }

                if (BeginUnCompress(zip, output))
                {
                    int extra = UnCompress(zip);
                    // Running out of storage shows a single-message dialog and then parks the
                    // coroutine forever. The player's only way on is the button, whose
                    // OnClickButton handler quits the app because nomore_memory is set.
                    if (extra == -1)
                    {//no more space
                        nomore_memory = true;
                        m_dialog_label_title.gameObject.SetActive(false);
                        m_dialog_label_size.gameObject.SetActive(false);
                        m_dialog_label_netstate.gameObject.SetActive(false);
                        m_dialog_label_one_text.text = Localization.Get("LABEL_NOMORE_USABLE_SPACE");
                        m_dialog_label_one_text.gameObject.SetActive(true);
                        m_dialog_label_button.text = Localization.Get("LABEL_BUTTON_SURE");
                        m_dialog.SetActive(true);
                        EndUnCompress(zip);

                        while (true)
                        {
                            yield return 0;
                        }
                    }
                    while (extra != 0)
                    {
                        if (extra > 0)
                        {
                            extraSize += (UInt64)extra;
                        }
                        extra = UnCompress(zip);
                        if (extra == -1)                        
                        {//no more space
                            nomore_memory = true;
                            m_dialog_label_title.gameObject.SetActive(false);
                            m_dialog_label_size.gameObject.SetActive(false);
                            m_dialog_label_netstate.gameObject.SetActive(false);
                            m_dialog_label_one_text.text = Localization.Get("LABEL_NOMORE_USABLE_SPACE");
                            m_dialog_label_one_text.gameObject.SetActive(true);
                            m_dialog_label_button.text = Localization.Get("LABEL_BUTTON_SURE");
                            m_dialog.SetActive(true);
                            EndUnCompress(zip);

                            while (true)
                            {
                                yield return 0;
                            }                            
                        }

                        // The label is refreshed at most once every m_update_delay seconds (0.3).
                        // For example, 50 MB written of 200 MB gives UpdateProgress(25), after
                        // which the coroutine yields one frame.
                        if (Time.realtimeSinceStartup - updateTime >= m_update_delay)
                        {
                            updateTime = Time.realtimeSinceStartup;                            
                            UpdateProgress((int)((float)extraSize / (float)extraSizeAll * 100));
                            yield return 0;
                        }
                    }

                    EndUnCompress(zip);
                }
            }
        }

        CloseZipArchive(zip);
        FreeUnZipBuffer();

        Application.targetFrameRate = oldtarget;
        ExtractFilesTime = Time.realtimeSinceStartup - time;
        GTDebug.LogError("uncompress cost："+ExtractFilesTime);
        WriteResVersion(m_res_version);
        yield return 0;

        m_to_request = true;
        UpdateProgress(100);
        UpdateLabel(string.Empty);
        ExtractFilesTime =  Time.time - ExtractFilesTime;
        UserActionUploader.uploadAction(UserActionUploader.Action.ExtractEnd);
    }

    /// <summary>
    /// Unpacks every entry of a downloaded package zip into the external path, using the same
    /// two-pass scheme and the same no-space handling as ExtractFilesFromAPK. Entries are written
    /// to &lt;ext path&gt;/&lt;entry name&gt;. It neither records a version nor triggers a request;
    /// OnOneFileDone does that after it returns.
    /// </summary>
    IEnumerator ExtractResFromCPlus(string path)
    {
        string output_dir = GTResourceManagerBase.GetExtPath();
        
        int unZipBufflen = 2 * 1024 * 1024;

        if (!MallocUnZipBuffer(unZipBufflen))
        {
            Debug.LogError("can't malloc memery");
            yield break;
        }


        IntPtr zip = OpenZipArchive(path);

        if (zip == IntPtr.Zero)
        {
            Debug.LogError(string.Format("open zip archive : {0} failed!", path));
            FreeUnZipBuffer();
            yield break;
        }

        if (!GotoFirstFileInZipArchive(zip))
        {
            Debug.LogError(string.Format("goto first file failed!"));
            CloseZipArchive(zip);
            FreeUnZipBuffer();
            yield break;
        }

        this.UpdateLabel(Localization.Get("LABEL_STATE_UNCOMPRESS"));
        

        int oldtarget = Application.targetFrameRate;
        Application.targetFrameRate = 120;

        UInt64 filenum = 0;
        UInt64 filepos = 0;
        UInt64 extraSize = 0;
        UInt64 extraSizeAll = 0;
        IntPtr filepath = IntPtr.Zero;

        List<ZipFileData> filelist = new List<ZipFileData>();
        int count = 0;
        bool findnext = true;
        while (findnext)
        {
            if (GetCurrentFileInfoInZipArchive(zip, ref filepath, ref extraSize, ref filenum, ref filepos))
            {
                count += 1;
                extraSizeAll += extraSize;
                ZipFileData data = new ZipFileData();
                data.filename = Marshal.PtrToStringAnsi(filepath);
                data.filenum = (int)filenum;
                data.filepos = (int)filepos;
                filelist.Add(data);
            }
            findnext = GotoNextFileInZipArchive(zip);
        }
        extraSize = 0;
        float updateTime = Time.realtimeSinceStartup;

        foreach (ZipFileData item in filelist)
        {
            if (GotoFilePosInZipArchive(zip, item.filenum, item.filepos))
            {
                string output = String.Format("{0}/{1}", output_dir, item.filename);
                // Any entry that ExtraObb.IsInsideFolder reports as not inside the output folder
                // is logged and left unwritten, and the loop moves on to the next entry.
                if (!ExtraObb.IsInsideFolder(output_dir, output))
                {
                    Debug.LogError("skip entry outside output folder: " + item.filename);
                    continue;
                }
                Debug.LogError("output="+ output);
                FileInfo fi = new FileInfo(output);
                if (!fi.Directory.Exists)
                {
                    fi.Directory.Create();
                }

                if (BeginUnCompress(zip, output))
                {
                    int extra = UnCompress(zip);
                    if (extra == -1)
                    {//no more space
                        nomore_memory = true;
                        m_dialog_label_title.gameObject.SetActive(false);
                        m_dialog_label_size.gameObject.SetActive(false);
                        m_dialog_label_netstate.gameObject.SetActive(false);
                        m_dialog_label_one_text.text = Localization.Get("LABEL_NOMORE_USABLE_SPACE");
                        m_dialog_label_one_text.gameObject.SetActive(true);
                        m_dialog_label_button.text = Localization.Get("LABEL_BUTTON_SURE");
                        m_dialog.SetActive(true);
                        EndUnCompress(zip);

                        while (true)
                        {
                            yield return 0;
                        }
                    }
                    while (extra != 0)
                    {
                        if (extra > 0)
                        {
                            extraSize += (UInt64)extra;
                        }
                        extra = UnCompress(zip);
                        if (extra == -1)
                        {//no more space
                            nomore_memory = true;
                            m_dialog_label_title.gameObject.SetActive(false);
                            m_dialog_label_size.gameObject.SetActive(false);
                            m_dialog_label_netstate.gameObject.SetActive(false);
                            m_dialog_label_one_text.text = Localization.Get("LABEL_NOMORE_USABLE_SPACE");
                            m_dialog_label_one_text.gameObject.SetActive(true);
                            m_dialog_label_button.text = Localization.Get("LABEL_BUTTON_SURE");
                            m_dialog.SetActive(true);
                            EndUnCompress(zip);

                            while (true)
                            {
                                yield return 0;
                            }
                        }

                        if (Time.realtimeSinceStartup - updateTime >= m_update_delay)
                        {
                            updateTime = Time.realtimeSinceStartup;
                            UpdateProgress((int)((float)extraSize / (float)extraSizeAll * 100));
                            yield return 0;
                        }
                    }

                    EndUnCompress(zip);
                }
            }
        }

        CloseZipArchive(zip);
        FreeUnZipBuffer();

        Application.targetFrameRate = oldtarget;
    }

    /// <summary>
    /// Yields one frame before unpacking, so the frame that detected the completed download
    /// finishes first.
    /// </summary>
    IEnumerator ExtractResPackage(string path) {
        yield return 0;
        yield return StartCoroutine(ExtractResFromCPlus(path));
    }
  
    /// <summary>
    /// Reads the static myActivity field of the game's Java activity class. Every native call in
    /// this class (device ID, network state, dialogs, exit) goes through it.
    /// </summary>
    public static AndroidJavaObject GetAndroidActivity()
    {
       return (new AndroidJavaClass("com.zero.defenders.UnityPlayerNativeActivity")).GetStatic<AndroidJavaObject>("myActivity");
    }


    public static GTLogoAndUpdater.NetState GetNetState()
    {
        return (NetState)GetAndroidActivity().Call<int>("GetNetState");
    }
   

    /// <summary>
    /// Opens the native quit-confirmation dialog. Its listener exits the app only when the positive
    /// button is pressed.
    /// </summary>
    public static void OnBackKeyDown()
    {
        GetAndroidActivity().Call("OpenDialog", new object[] { string.Empty, Localization.Get("LABEL_BUTTON_Quitgame"), new ExitDialogClickListener()});
    }

    /// <summary>
    /// Performs a blocking GET with a 2000 ms timeout and reads the body as UTF-8. On success it
    /// returns the body with error set to null. Any exception is caught instead, and the method
    /// returns an empty string with error holding the exception text.
    /// </summary>
    public static string HttpGet(string Url, out string error)
    {
        try
        {
            System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(Url);
            request.Method = "GET";
            request.ContentType = "text/html;charset=UTF-8";
            //设定连接超时时间
            request.Timeout = 2000;
            using (System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse())
            using (System.IO.Stream myResponseStream = response.GetResponseStream())
            using (System.IO.StreamReader myStreamReader = new System.IO.StreamReader(myResponseStream, System.Text.Encoding.GetEncoding("utf-8")))
            {
                string retString = myStreamReader.ReadToEnd();
                error = null;
                return retString;
            }
        }
        catch (Exception ex)
        {
            error = ex.ToString();
        }
        return string.Empty;
    }

     //服务器相关
   private string getUpdateServer()
   {
        if (Language.nation != Language.Nation.China)
        {
            string testServer = "test150";
            if (isGoogle)
            {
                return "testgoogle150";
            }
            if (!string.IsNullOrEmpty(testServer))
            {
                return testServer;
            }
            return "test150";
        }

        if (ZSInterface.channelName.Equals("Sdk_yingyongbao"))
        {
            return "yingyongbao135";
        }

        if (ZSInterface.channel == ZSInterface.Channel.AppStore)
        {
            if (Hosts.appstorePackType == Hosts.AppStorePackType.One)
            {
                return "AppStoreOne150";
            }
            if (Hosts.appstorePackType == Hosts.AppStorePackType.Two)
            {
                return "AppStoreTwo140";
            }
            return "AppStore140";
        }

        return "GongCe170";
   }
    
    /// <summary>
    /// Implements Android's DialogInterface.OnClickListener through a Java proxy. On Android, id -1
    /// is the positive button, so only that button exits the app.
    /// </summary>
    class ExitDialogClickListener : AndroidJavaProxy
    {
        public ExitDialogClickListener():base("android.content.DialogInterface$OnClickListener")
        {
        }

        public void onClick(AndroidJavaObject dialog,int id)
        {
            if(id == -1)
            {              
                GetAndroidActivity().Call("Exit");
            }
        }
    }
    
    class UpdateDialogClickListener : AndroidJavaProxy
    {        
        public UpdateDialogClickListener():base("android.content.DialogInterface$OnClickListener")
        {
        }

        /// <summary>
        /// The positive button opens the program download URL. Whichever button is pressed, the app
        /// exits afterwards.
        /// </summary>
        public void onClick(AndroidJavaObject dialog, int id)
        {
            if(id == -1)
            {
                Application.OpenURL(m_url_program);
            }
            GetAndroidActivity().Call("Exit");
        }
    }

    class PathErrorDialogClickListener : AndroidJavaProxy
    {
        public PathErrorDialogClickListener(): base("android.content.DialogInterface$OnClickListener") {

        }

        public void onClick(AndroidJavaObject dialog, int id)
        {
            GetAndroidActivity().Call("Exit");
        }
    }
    



    /// <summary>
    /// Asks the update server which resource packages this version needs. A network error or a
    /// nonzero "result" sets m_error, which Update turns into a retry dialog. A JSON parse failure
    /// shows a retry dialog at once and marks m_RetryJson. When the reply is good it stores the
    /// update decision and package list and sets m_to_download for Update to act on.
    /// </summary>
    IEnumerator RequestVersion()
    {
        UserActionUploader.uploadAction(UserActionUploader.Action.UpdateCheckBegin);
        

        string actionSize = "NoUpdate";

        string updatefull = "0";
        if (m_need_full_res)
        {
            updatefull = "1";
        }
        else
        {
            updatefull = "0";
        }

        //support multiple platform.
        string platform = "Android";

        string server = getUpdateServer();

        // The query carries the current resource version, the fixed platform "Android", the
        // channel, the server name from getUpdateServer, the full-package flag as "1" or "0", and
        // the game channel name.
        string url = "http://" + host + "/def/res_update.php?version=" + m_res_version + "&platform=" + platform + "&channel=" + channel + "&server=" + server + "&updatefull=" + updatefull+ "&gamechannel=" + ZSInterface.channelName;
        GTDebug.Log(url);
        WWW www = new WWW(url);
        yield return www;
        string error = www.error;
        string txt = www.text;
        if (!string.IsNullOrEmpty(error))
        {
            m_error = true;
            GTDebug.LogError("res version request error:" + error);
            yield break;
        }
        GTDebug.Log(txt);
        JsonData result = null;
        try
        {
            result = JsonMapper.ToObject(txt);
        }
        catch(Exception epc)        
        {
            //update json parse error!show error info
            m_dialog_label_title.gameObject.SetActive(false);
            m_dialog_label_size.gameObject.SetActive(false);
            m_dialog_label_netstate.gameObject.SetActive(false);
            m_dialog_label_one_text.text = Localization.Get("LABEL_ERROR_RETRY");
            m_dialog_label_one_text.gameObject.SetActive(true);
            m_dialog_label_button.text = Localization.Get("LABEL_BUTTON_RETRY");
            m_dialog.SetActive(true);
            m_RetryJson = true;
            GTDebug.LogError("update json parse error!json=" + txt + "\n url=" + url);
            GTDebug.LogError("RequestVersion parse json catch error message=" + epc.Message);
            yield break;
        }
        if ((int)result["result"] != 0)
        {
            m_error = true;
            GTDebug.LogError("res version result error:" + (string)result["error"]);
            yield break;
        }



        //from the server info ,we need to supply the support for updating the full res package
        if (!result.Keys.Contains("update_full"))
        {//no key，it is old servers,no need to update full res package             
            m_need_full_res = false;
        }
        else
        {
            m_need_full_res = (bool)result["update_full"];
            if (m_need_full_res)
            {
                deleteBigRes(false);
            }
        }


        //this eables the downloading process
        m_to_download = true;
            

        m_update = (bool)result["update"];
        if (!m_update)
        {
            GTDebug.Log("it is the most new version");
            actionSize = "NoUpdate";
        }
        else
        {
            m_update_program = (bool)result["update_program"];
            if (m_update_program)
            {//need to update whole program
                GTDebug.Log("must update the program");
                m_url_program = (string)result["url_program"];
                actionSize = "UpdateProgram";
            }
            else
            {
                JsonData update_packages = result["update_packages"];
                m_packages = new List<JsonData>();
                // update_packages is a JSON object keyed by version. Its values are gathered into
                // a list so that ProcessPackages can sort them by their own "version" field.
                foreach (string version in update_packages.Keys)
                {
                    JsonData package = update_packages[version];
                    m_packages.Add(package);
                }
                ProcessPackages();
                GTDebug.Log(string.Format("found {0} file package to be download.", m_packages.Count));
                // The size is reported in megabytes, so a total of 5,242,880 bytes becomes "5M".
                actionSize = (m_size_total * 1.0f / 1024 / 1024).ToString() + "M";
            }
        }
        UserActionUploader.uploadAction(UserActionUploader.Action.UpdateCheckEnd, actionSize);
    }

    /// <summary>
    /// Deletes each subdirectory recursively, one at a time, and then the directory itself. Each
    /// failure is logged and does not stop the rest, and a path that does not exist is ignored.
    /// </summary>
    void DeleteDirectory(string path)
    {
        DirectoryInfo dir = new DirectoryInfo(path);

        if (dir.Exists)
        {
            DirectoryInfo[] childs = dir.GetDirectories();

            foreach (DirectoryInfo child in childs)
            {
                try
                {
                    child.Delete(true);
                }
                catch (Exception exc)
                {
                    GTDebug.LogError("GTLogoAndUpdater::DeleteDirectory child error=" + exc.ToString() + ",path=" + child.FullName);
                }                
            }

            try
            {
                dir.Delete(true);
            }
            catch (Exception exc)
            {
                GTDebug.LogError("GTLogoAndUpdater::DeleteDirectory error=" + exc.ToString() + ",path=" + path);
            }
            
        }                
    }

    /// <summary>
    /// Sets isFirstDownload and returns early when the external path is missing. With allRes true
    /// it deletes the db, text, ui and video folders and the listed top-level files, and clears the
    /// res_versiontxt preference. With allRes false nothing else happens.
    /// </summary>
    void deleteBigRes(bool allRes)
    {
        isFirstDownload = true;

		string rootPath = GTResourceManagerBase.GetExtPath();
		if(! Directory.Exists(rootPath)){
			GTDebug.LogError("GTLogoAndUpdate::deleteBigRes error!pak path is not exist!!!path="+rootPath);
			return;
		}

		if (allRes) {
			for (int i = 0; i != s_ResDirs.Length; ++i) {
				string path_dir = rootPath + "/" + s_ResDirs [i] + "/";
				DeleteDirectory(path_dir);
			}

			for (int i = 0; i != s_ResFiles.Length; ++i) {
				string path_file = rootPath + "/" + s_ResFiles [i];
				if (File.Exists (path_file)) {
					try {
						File.Delete (path_file);
					} catch (Exception exc) {
						GTDebug.LogError ("GTLogoAndUpdate::deleteBigRes delete file error:" + exc.ToString () + ",path=" + path_file);
					}
				}
			}


        if (PlayerPrefs.HasKey("res_versiontxt"))
        {
            PlayerPrefs.DeleteKey("res_versiontxt");
        }        
        }
    }


    static readonly string[] s_ResDirs = new string[]{
        "db",
        "text",
        "ui",
        "video",
    };

    static readonly string[] s_ResFiles = new string[]{
        "DEF_DATA",
        "res_version.txt",
        "Ixnevia3D.dll",
    };



    /// <summary>
    /// Sorts the packages from oldest to newest version by comparing the first three numeric parts,
    /// so 1.7.1 comes before 1.7.2 and 1.10.0. It then sets m_size_total and fills in the dialog
    /// and version labels. It needs at least one package, because it reads the last element.
    /// </summary>
    void ProcessPackages()
    {
        m_packages.Sort((a, b) =>
        {
            string version0 = (string)a["version"];
            string version1 = (string)b["version"];


            string[] toks0 = version0.Split('.');
            string[] toks1 = version1.Split('.');

            {
                for (int i = 0; i < 3; ++i)
                {
                    int n0 = Convert.ToInt32(toks0[i]);
                    int n1 = Convert.ToInt32(toks1[i]);

                    if (n0 != n1)
                    {
                        return n0 - n1;
                    }
                }
            }

            return 0;
        });

        int total_size = 0;
	
        // A full update counts only the newest package's size_full. Incremental updates add up
        // every size_update, so packages of 2 MB and 3 MB give a 5 MB total.
        if (m_need_full_res)
        {
            m_size_total = (int)m_packages[m_packages.Count - 1]["size_full"];            
        }
        else
        {
            for (int i = 0; i < m_packages.Count; i++)
            {
                total_size += (int)m_packages[i]["size_update"];
            }
            m_size_total = total_size;
        }
        

        string version_end = (string)m_packages[m_packages.Count - 1]["version"];
        m_dialog_label_size.text = string.Format(Localization.Get("LABEL_1"), version_end, m_size_total * 1.0f / 1024 / 1024);

        m_label_ver_self.text = string.Format(Localization.Get("LABEL_VER_0"), m_res_version);
        m_label_ver_server.text = string.Format(Localization.Get("LABEL_VER_1"), version_end);
    }





    /// <summary>
    /// The fade does not start until game time passes 1 second. After that each call adds 0.05 to
    /// the cover's alpha, about 20 calls from 0 to 1, and once alpha exceeds 1 it clamps to 1,
    /// clears the fade flag and reapplies the screen scaling.
    /// </summary>
    void LogoFadeOut()
    {
        if (Time.time > 1)
        {            
            m_logo_cover.alpha += 0.05f;
            
            if (m_logo_cover.alpha > 1f)
            {
                m_to_logo_fade_out = false;
                m_logo_cover.alpha = 1f;
                m_BlackFrame = 0;
                setScreenResolution();
            }
        }
        
    }

    /// <summary>
    /// Uses the scale factor returned by ScreenResolution.setResolution to scale the whole update
    /// panel uniformly.
    /// </summary>
    void setScreenResolution()
    {

        float ratio = ScreenResolution.setResolution();
        m_panel_update.transform.localScale = new Vector3(ratio, ratio, ratio);            
    }

    private void OnShowUpdate()
    {
        m_panel_logo.SetActive(false);
        m_panel_update.gameObject.SetActive(true);
        m_to_update_fade_in = true;
    }


    /// <summary>
    /// The mirror of the logo fade: each call removes 0.05 alpha from the update cover. Once alpha
    /// drops below 0 it clamps to 0, stops and starts the extract-or-request flow.
    /// </summary>
    void UpdateFadeIn()
    {
        m_update_cover.alpha -= 0.05f;

        if (m_update_cover.alpha < 0f)
        {
            m_to_update_fade_in = false;
            m_update_cover.alpha = 0f;
            OnUpdateFadeInDone();
        }
    }

    /// <summary>
    /// The branch point after the panels appear. When no extraction is needed it sets m_to_request,
    /// so Update starts the version check on the next frame. Otherwise it wipes the existing
    /// resources, shows the progress bar with the version labels hidden, and starts
    /// ExtractFilesFromAPK, which sets m_to_request when it finishes.
    /// </summary>
    void OnUpdateFadeInDone()
    {
        UserActionUploader.uploadAction(UserActionUploader.Action.ExtractBegin);
        m_update_time = Time.time;

        if (!m_need_extract_internal_res)
        {
            GTDebug.Log("do not need to extract internal res");
            m_to_request = true;
            UserActionUploader.uploadAction(UserActionUploader.Action.ExtractEnd);
            return;
        }

        deleteBigRes(true);
        m_progress.SetActive(true);
        m_panel_update.gameObject.SetActive(true);
        this.m_label_ver_self.gameObject.SetActive(false);
        this.m_label_ver_server.gameObject.SetActive(false);
        UpdateLabel(Localization.Get("LABEL_STATE_UNCOMPRESS"));
        UpdateProgress(0);
        StartCoroutine(ExtractFilesFromAPK());
    }

    /// <summary>
    /// Takes a percentage from 0 to 100. It resizes the bar and sets its UV width to the same
    /// fraction, so the texture is cropped rather than stretched. With proWidth 400 and progress
    /// 25, the width becomes 100 and the uvRect width 0.25.
    /// </summary>
    private void UpdateProgress(float progress)
    {
        m_progress_label.text = String.Format("{0}%", progress);	
        m_progress_texture.width = (int)(proWidth * (progress / 100.0f));
        m_progress_texture.uvRect = new Rect(0, 0, m_progress_texture.width / proWidth, 1);
    }

    /// <summary>
    /// Shows the version labels and the bar reset to 0, and then starts the first package. Each
    /// later package is started by OnOneFileDone once the previous one has been unpacked, so
    /// downloads run strictly one at a time.
    /// </summary>
    private void DownloadPackages()
    {
        this.m_label_ver_self.gameObject.SetActive(true);
        this.m_label_ver_server.gameObject.SetActive(true);
        UpdateProgress(0);
        m_progress.SetActive(true);
        int size = ((int)m_packages[0]["size_update"]);
        UpdateLabel(String.Format(Localization.Get("LABEL_STATE_UPDATE_SPEED"), size / 1024.0f / 1024.0f, 0.0f, m_size_total * 1.0f / 1024 / 1024));

        m_downloading_index = 0;
        DownloadPackage(m_downloading_index);

    }

    /// <summary>
    /// Simulates a download over m_TestFrame frames, one step per frame. With 300 frames, frame 150
    /// shows 50% and half of m_size_total, and at the end it sets m_to_load_level.
    /// </summary>
    IEnumerator TestDownloadPackages()
    {
        for(int per = 0; per < m_TestFrame; ++per)
        {
            float p = (float)per / m_TestFrame;
            UpdateProgress((int)(p * 100f));            
            UpdateLabel(String.Format(Localization.Get("LABEL_STATE_UPDATE_SPEED"), m_size_total * p / 1024.0f / 1024.0f, 0.0f, m_size_total * 1.0f / 1024 / 1024));
            yield return 0;
        }

        m_to_load_level = true;

        
    }

    /// <summary>
    /// Downloads the package at the given index to &lt;ext path&gt;/&lt;version&gt;.zip. The URL,
    /// expected MD5 and size come from the full or the update fields according to m_need_full_res.
    /// The three callbacks only set fields or flags, which UpdateFileSize and Update read.
    /// </summary>
    private void DownloadPackage(int index)
    {
        JsonData package = m_packages[index];
        string version = (string)package["version"];
        string url = string.Empty;
        string md5 = string.Empty;

        if (m_need_full_res)
        {
            url = (string)package["url_full"];
            md5 = (string)package["md5_full"];
            m_downloading_size = ((int)package["size_full"]);
        }
        else
        {
            url = (string)package["url_update"];
            md5 = (string)package["md5_update"];
            m_downloading_size = ((int)package["size_update"]);
        }

        GTFileDownloader.DonwloadFileToPath(url, GTResourceManagerBase.GetExtPath() + "/" + version + ".zip", m_downloading_size, md5, OnFileWrite, OnFileDownloadComplete, OnFileDownloadError);
    }

    /// <summary>
    /// Stores the downloader's byte counts under m_lock, which UpdateFileSize also takes before
    /// reading and resetting the same fields.
    /// </summary>
    void OnFileWrite(GTFileDownloader.FileInfos info)
    {
        Monitor.Enter(m_lock);
        try
        {
            m_file_size_wrote = info.size_wrote;
            m_file_size = info.size;
        }
        finally
        {
            Monitor.Exit(m_lock);
        }
    }

    void OnFileDownloadComplete(GTFileDownloader.FileInfos info)
    {
        m_one_file_done = true;
    }

    void OnFileDownloadError(GTFileDownloader.FileInfos info)
    {
        GTDebug.LogError("OnFileDownloadError");
        m_error_download = true;
    }

    /// <summary>
    /// Unpacks the finished package, then records its version in m_res_version, in res_version.txt
    /// and in the preference before deleting the zip. Because each package is recorded as soon as
    /// it is applied, an interrupted update restarts from the last unpacked version. After the last
    /// package it marks ResVersion 1 and requests the scene load; otherwise it starts the next
    /// download.
    /// </summary>
    IEnumerator OnOneFileDone()
    {
        JsonData package = m_packages[m_downloading_index];
        string version = (string)package["version"];

        string path = GTResourceManagerBase.GetExtPath() + "/" + version + ".zip";
        GTDebug.Log("OnOneFileDone:" + path);
        yield return StartCoroutine(ExtractResPackage(path));
        m_res_version = version;
        WriteResVersion(version);
        if (File.Exists(path))
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception exc)
            {
                if (exc != null)
                {
                    GTDebug.LogError("delete used zip failed!path=" + path+ ",error="+exc.ToString());
                }
            }
            
        }

        m_downloading_index++;
        if (m_downloading_index >= m_packages.Count)
        {
            UserActionUploader.uploadAction(UserActionUploader.Action.UpdateEnd); 
            UpdateLabel(Localization.Get("LABEL_STATE_UPDATE_DONE"));
            m_to_load_level = true;
            PlayerPrefs.SetInt("ResVersion", 1);
        }
        else
        {
            DownloadPackage(m_downloading_index);
        }
    }

    /// <summary>
    /// Runs every frame from Update and acts only when OnFileWrite has posted new counts (both 0 or
    /// more). It then resets them to -1, so the same data is not counted twice. The speed is
    /// measured over windows longer than one second. Overall progress adds up the sizes of the
    /// packages already finished plus the bytes written for the current one.
    /// </summary>
    private void UpdateFileSize()
    {
        if (m_lock == null)
        {
            return;
        }
        Monitor.Enter(m_lock);
        try
        {
            if (m_file_size >= 0 && m_file_size_wrote >= 0)
            {
                if (m_file_begin_size < 0)
                {
                    m_file_begin_size = m_file_size_wrote;
                    m_file_begin_time = Time.realtimeSinceStartup;
                }
                float d_time = Time.realtimeSinceStartup - m_file_begin_time;
                if (d_time > 1.0f)
                {
                    m_file_speed = (m_file_size_wrote - m_file_begin_size) / d_time;
                    m_file_begin_size = m_file_size_wrote;
                    m_file_begin_time = Time.realtimeSinceStartup;
                }

                // Example: packages of 2 MB and 3 MB, index 1 and 1 MB written give 3 MB of the 5
                // MB total, so 60%.
                int total_wrote = 0;
                {
                    int i = 0;
                    for (; i < m_packages.Count; ++i)
                    {
                        if (m_downloading_index > i)
                        {
                            total_wrote += ((int)m_packages[i][m_need_full_res ? "size_full" : "size_update"]);
                        }
                        else
                        {
                            break;
                        }
                    }
                }                
                total_wrote += m_file_size_wrote;
                int total_size = m_size_total;
                float progress = ((float)total_wrote / (float)total_size) * 100;
                float total_mb = m_size_total * 1.0f / 1024 / 1024;
                float wrote_mb = total_wrote * 1.0f / 1024 / 1024;
                float speed_kb = m_file_speed / 1024;

                if (speed_kb < 0.0f)
                {
                    speed_kb = 0;
                }

                UpdateLabel(String.Format(Localization.Get("LABEL_STATE_UPDATE_SPEED"), speed_kb, wrote_mb, total_mb));
                UpdateProgress(progress);
                m_file_size = -1;
                m_file_size_wrote = -1;
            }
        }
        finally
        {
            Monitor.Exit(m_lock);
        }
    }


    private void OpenDialogUpdateProgram()
    {
    }
    
    /// <summary>
    /// Swaps the dialog button's texture between the pressed and normal images as the press starts
    /// and ends.
    /// </summary>
    private void OnPressButton(GTUIEventDispatcher.Event e)
    {
        if (e.press_is_down)
        {
            Texture2D button = Resources.Load<Texture2D>("ui/update/button_press");
            m_dialog_button.mainTexture = button;
        }
        else
        {
            Texture2D button = Resources.Load<Texture2D>("ui/update/button");
            m_dialog_button.mainTexture = button;
        }
    }

    /// <summary>
    /// A single dialog button serves every dialog, so its meaning comes from flags checked in a
    /// fixed order: out of storage quits, a JSON failure repeats the version request, a network
    /// error re-requests through m_to_request, and otherwise the shown update is accepted and
    /// m_to_download_ok is set.
    /// </summary>
    private void OnClickButton()
    {
        m_dialog.SetActive(false);
        if(nomore_memory)
        {
            nomore_memory = false;
            Application.Quit();
            return;
        }

        if (m_RetryJson)
        {
            m_RetryJson = false;
            StartCoroutine(RequestVersion());
            return;
        }

        if (m_retry)
        {
            m_retry = false;
            m_to_request = true;
        }
        else
        {
            UserActionUploader.uploadAction(UserActionUploader.Action.UpdateBegin);
            m_to_download_ok = true;
        }
    }

    /// <summary>
    /// Reuses the dialog in single-message mode. Setting m_retry makes the next button press
    /// request the version again instead of starting a download.
    /// </summary>
    private void ShowRetryDialog(string textKey)
    {
        m_retry = true;
        m_dialog_label_title.gameObject.SetActive(false);
        m_dialog_label_size.gameObject.SetActive(false);
        m_dialog_label_netstate.gameObject.SetActive(false);
        m_dialog_label_one_text.text = Localization.Get(textKey);
        m_dialog_label_one_text.gameObject.SetActive(true);
        m_dialog_label_button.text = Localization.Get("LABEL_BUTTON_RETRY");
        m_dialog.SetActive(true);
    }

    private void RefreshNetStateLabel()
    {
        NetState state = GetNetState();
        if (state == NetState.Wifi)
        {
            m_dialog_label_netstate.text = Localization.Get("LABEL_2_WIFI");
        }
        else if (state == NetState.Mobile)
        {
            m_dialog_label_netstate.text = Localization.Get("LABEL_2_MOBILE");
        }
        else if (state == NetState.None)
        {
            m_dialog_label_netstate.text = string.Empty;
        }
    }

    /// <summary>
    /// Called by Unity every frame. It consumes each pending flag at most once per frame and always
    /// clears the flag before acting on it, so each event is handled once. Flags are checked in the
    /// order request, errors, download decision, download start, package done, scene load, and the
    /// byte counters are refreshed last.
    /// </summary>
    void Update()
    {
        if (m_to_logo_fade_out)
        {
            if (frame < 2)
            {
                frame++;
            }
            else
            {
                m_update_cover.gameObject.SetActive(false);
                OnUpdateFadeInDone();
                OnShowUpdate();
                m_to_logo_fade_out = false;
                frame = 0;
            }
        }

        if (m_to_request)
        {
            m_to_request = false;
            StartCoroutine(RequestVersion());
        }

        if (m_error)
        {
            m_error = false;
            ShowRetryDialog("LABEL_ERROR_RETRY");
        }

        if (m_error_download)
        {
            m_error_download = false;
            ShowRetryDialog("LABEL_ERROR_DOWNLOAD");
        }

        if (m_to_download)
        {
            m_to_download = false;
            // A package update with a total size of 0 or less is treated as no update, so the
            // player is not asked to download nothing.
            if (m_size_total <= 0 && !m_update_program)
            {
                m_update = false;
            }

            // A program update shows a single message. A package update shows the title, the size
            // and the current network type, which is read again here since it may have changed
            // since Start. In both cases the button waits for OnClickButton.
            if (m_update)
            {
                if (m_update_program)
                {
                    m_dialog_label_title.gameObject.SetActive(false);
                    m_dialog_label_size.gameObject.SetActive(false);
                    m_dialog_label_netstate.gameObject.SetActive(false);
                    m_dialog_label_one_text.text = Localization.Get("LABEL_UPDATE_PROGRAM");
                    m_dialog_label_one_text.gameObject.SetActive(true);
                }
                else
                {
                    m_dialog_label_title.gameObject.SetActive(true);
                    m_dialog_label_size.gameObject.SetActive(true);
                    RefreshNetStateLabel();
                    m_dialog_label_netstate.gameObject.SetActive(true);
                    m_dialog_label_one_text.gameObject.SetActive(false);
                }
                m_dialog_label_button.text = Localization.Get("LABEL_BUTTON_UPDATE");
                m_dialog.SetActive(true);
            }
            else
            {
                // With nothing to download, the dialog is skipped and m_to_download_ok is set
                // directly. The block below then handles it in the same frame.
                m_to_download_ok = true;
            }
        }

        if (m_to_download_ok)
        {
            m_to_download_ok = false;
            if (!m_update)
            {
                UserActionUploader.uploadAction(UserActionUploader.Action.UpdateBegin);
                UserActionUploader.uploadAction(UserActionUploader.Action.UpdateEnd);
                UpdateLabel(Localization.Get("LABEL_STATE_NEWEST_VERSION"));
                m_to_load_level = true;
            }
            else if (m_update_program)
            {
                Application.OpenURL(m_url_program);
            }
            else
            {
                DownloadPackages();
            }
        }

        if (m_one_file_done)
        {
            m_one_file_done = false;
            StartCoroutine(OnOneFileDone());
        }

        if (m_to_load_level)
        {
            m_to_load_level = false;
            OnLoadLevel();
        }

        UpdateFileSize();
    }

    /// <summary>
    /// Resets the frame rate to the platform default before loading the game scene, since this
    /// screen had fixed it at 60.
    /// </summary>
    void OnLoadLevel()
    {
        Application.targetFrameRate = -1;
        Application.LoadLevel("defenders");
    }

    /// <summary>
    /// Stops any download still in progress when this object is destroyed, for example when the
    /// next scene loads.
    /// </summary>
    void OnDestroy()
    {
        GTFileDownloader.Abort();
    }

    /// <summary>
    /// These are the one-shot state flags that Update consumes; each is cleared on the frame it is
    /// handled.
    /// </summary>
    bool m_to_logo_fade_out = false;
    bool m_to_update_fade_in = false;
    bool m_to_request = false;
    bool m_to_download = false;
    bool m_to_download_ok = false;
    bool m_to_load_level = false;


    private GameObject m_panel_logo;
    private UITexture m_logo_cover;

    private GameObject m_panel_update;
    private UITexture m_update_cover;
    private UILabel m_update_label;

    private UILabel m_dialog_label_title;
    private UILabel m_dialog_label_size;
    private UILabel m_dialog_label_netstate;
    private UILabel m_dialog_label_one_text;
    private UILabel m_dialog_label_button;
    private UITexture m_dialog_button;

    private GameObject m_dialog;

    private GameObject m_progress;
    private UITexture m_progress_texture;
    private UITexture m_progress_poly;
    private Texture2D[] m_poly_frames;
    private int m_poly_frame;
    private float m_poly_update_time;
    private UILabel m_progress_label;

    private UILabel m_label_ver_self;       //资源库更新界面，显示版本的标签
    private UILabel m_label_ver_server;

    private float m_update_time;
    
    private bool m_RetryJson = false;

    private bool nomore_memory = false;
    bool m_error = false;
    bool m_error_download = false;

    bool m_retry = false;

    bool m_update = false;

    bool m_update_program = false;

    bool m_update_full = false;

    /// <summary>
    /// Static so that the nested UpdateDialogClickListener, which has no instance reference, can
    /// open the same program URL.
    /// </summary>
    static string m_url_program;

    List<JsonData> m_packages;
    /// <summary>
    /// m_downloading_index is the position in the sorted m_packages of the package currently
    /// downloading. It is 0 once DownloadPackages starts and is advanced by OnOneFileDone.
    /// </summary>
    int m_downloading_index = -1;
    int m_downloading_size = -1;

    object m_lock;
    /// <summary>
    /// These four counters use -1 to mean no data yet. The file sizes are written by OnFileWrite
    /// under m_lock, and the begin size and time mark the start of the current speed-measurement
    /// window.
    /// </summary>
    int m_file_size = -1;
    int m_file_size_wrote = -1;
    int m_file_begin_size = -1;
    float m_file_begin_time = -1;

    bool m_one_file_done = false;

    readonly int m_TestFrame = 300;
    readonly int m_TestTotalSize = 10000000;

    float m_file_speed = 0.0f;

    /// <summary>
    /// The total download size in bytes for the whole update, set in ProcessPackages. It is the
    /// divisor for overall progress, and a value of 0 or less cancels a package update in Update.
    /// </summary>
    int m_size_total = 0;

    /// <summary>
    /// The minimum number of seconds between progress refreshes while unzipping. Each refresh also
    /// yields a frame.
    /// </summary>
    readonly float m_update_delay = 0.3f;

    int m_BlackFrame = -1;

    bool m_ShowIad = false;

    /// <summary>
    /// The progress bar's full width at 100%, recorded in Start after the bar variant is chosen.
    /// </summary>
    private float proWidth;

    private bool isGoogle;

    private int frame;
}
