/*
 * Unity startup component that reads an encrypted assembly from the external resource path,
 * decrypts it, loads it and attaches its GTSceneManager type to this GameObject. It keeps itself
 * in a static instance for global access. GetType resolves type names against loaded assemblies
 * first and then against the loaded assembly by adding its name as a qualifier.
 * ExtractFilesFromAPK copies asset files out of an Android APK into the persistent path.
 */
using System;
using System.Reflection;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Ionic.Zip;
    
public class GTLauncher : MonoBehaviour
{
    private static GTLauncher m_instance = null;
    private static Assembly m_logic_asm = null;
    private static Type[] m_types = null;
    
    
    public static GTLauncher GetInstance()
    {
        return m_instance;
    }
    
    private static StringBuilder m_sb_cache = null;
    
    private Type       m_scene_manager_type = null;
    
    void Start()
    {
        if (GTLogoAndUpdater.isFirstDownload == true)
        {
            AppFlyerInterface.firstLogin();
        }

        GTDebug.LogError("GTLauncher Start!!!");

        // The static instance is set only here, so GetInstance returns null until Start has run.
        m_instance = this;

        Application.targetFrameRate = 30;        
        
        string path = GTResourceManagerBase.GetExtPath() + "/Ixnevia3D.dll";
        byte[] encrypted = System.IO.File.ReadAllBytes(path);
        
        float st = Time.realtimeSinceStartup;
        // The time logged covers only decryption, not the file read.
        byte[] decrypted = ResEncryptDecrypt.DecryptBinaryFromFileData(encrypted);
        GTDebug.LogError("GTLauncher load cost:" + (Time.realtimeSinceStartup - st)); 
        
        // Loads from raw bytes, so the assembly is available only by name or through m_logic_asm
        // afterwards.
        m_logic_asm = Assembly.Load( decrypted );
        
        m_scene_manager_type = m_logic_asm.GetType("GTSceneManager");
        
        // GetType returns null if the name is absent, in which case AddComponent receives null.
        Component cpt = this.gameObject.AddComponent( m_scene_manager_type );
        GTDebug.LogError(cpt.GetType() + " added.");
    }
    
    //处理ui关闭和打开
    public void ActiveChildren()
    {
        int count = transform.childCount;
        for (int index = 0; index < count; index++)
        {
            // Only direct children are activated; deeper descendants keep their own active flags.
            transform.GetChild(index).gameObject.SetActive(true);
        }
    }
    
    /// <summary>
    /// "Foo" is tried first as given and then as "Foo,Ixnevia3D", which is how types from the
    /// loaded assembly are found; the shared static StringBuilder is cleared and reused on every
    /// call.
    /// </summary>
    public static Type GetType( string type )
    {
        
        if (m_sb_cache == null) {
            m_sb_cache = new StringBuilder();
        }
        m_sb_cache.Remove(0, m_sb_cache.Length);
        m_sb_cache.Append(type);
        Type result = System.Type.GetType( m_sb_cache.ToString() );

        if (result != null) return result;
        m_sb_cache.Append(",Ixnevia3D");
        result = System.Type.GetType( m_sb_cache.ToString() );
        
        return result;
    }

    private void ExtractFilesFromAPK()
    {
        string streamingAssetsPath = Application.streamingAssetsPath;
        string persistentPath = GTResourceManagerBase.GetExtPath();
        
        streamingAssetsPath = streamingAssetsPath.Substring(@"jar:file://".Length, (streamingAssetsPath.Length - @"jar:file://".Length));
        
        // Removes the trailing "!/assets" to get the APK file itself, which is then opened as a
        // zip.
        string pathAPK = streamingAssetsPath.Substring(0, streamingAssetsPath.Length - @"!/assets".Length);
        
        using (ZipFile zip = ZipFile.Read(pathAPK))
        {
            //读取文件列表 
            ICollection<ZipEntry> files = zip.Entries;

            //全部解压 
            foreach (ZipEntry zipFile in files)
            {
                string filename = zipFile.FileName;
                // Takes only files under "assets/" and skips "assets/bin/".
                if (!zipFile.IsDirectory && filename.StartsWith("assets/") && !filename.StartsWith("assets/bin/"))
                {
                    // "assets/x/y.dat" is written to the persistent path plus "/x/y.dat", because
                    // only the "assets" prefix is removed.
                    string path = string.Format(@"{0}{1}", persistentPath, filename.Substring("assets".Length, (filename.Length - "assets".Length)));
                    
                    FileInfo fileInfo = new FileInfo(path);
                    
                    if (!fileInfo.Directory.Exists)
                    {
                        fileInfo.Directory.Create();
                    }
                    
                    // FileInfo.Create overwrites any existing file at that path.
                    using (FileStream fileStream = fileInfo.Create())
                    {
                        zipFile.Extract(fileStream);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Always returns false.
    /// </summary>
    public static bool IsVRMode()
    {
        return false;
    }
    
}
