// The start-up chain as the player runs it: logo, extraction, version check, update, errors, OBB, launcher.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test drives the player through Run. Start loads a scene with a fresh data folder and
/// captured console output. Until pumps frames until a condition holds, or fails after 15 seconds
/// instead of hanging. Says and Label read what the player printed or shows. Tests run one at a
/// time because they share the engine host, the console and port 80 on 127.0.0.1.
/// </summary>
public class UpdaterTests
{
	[Fact]
	public void StartUpReportsLoadsTheTextsTakesTheFontsAndShowsTheUpdatePanel()
	{
		// An empty package folder holds nothing newer than the current version, so the check
		// reports the client as up to date.
		using (Run.Serve(Run.NewDir()))
		{
			// The data folder holds 1.7.0, equal to the program version 1007000 pinned in
			// UpdaterHelpers, so no APK extraction happens before the check.
			Run.Start("logo_and_updater", Run.Data("1.7.0"));
			Font font = new Font();
			// The font is set before the first frame so the updater can share it; both slots of
			// m_ShareFonts must then hold this same instance.
			Run.Find("Camera/update/label_state").GetComponent<UILabel>().trueTypeFont = font;
			Assert.True(Run.Until(() => Run.Find("Camera/update").gameObject.activeSelf));
			Assert.False(Run.Find("Camera/logo").gameObject.activeSelf);
			Assert.True(Run.Says("[label_state] 正在检查版本..."));
			Assert.Same(font, GTLogoAndUpdater.m_ShareFonts[0]);
			Assert.Same(font, GTLogoAndUpdater.m_ShareFonts[1]);
			// Says matches substrings, so the device id after "device=" is not checked; the param
			// carries the resource version 1.7.0.
			Assert.True(Run.Until(() => Run.Says("/def/user_action.php?action=GameBegin&param=1.7.0&device=")));
		}
	}

	[Fact]
	public void NewerProgramRemovesOldResourcesAndExtractsTheApkAssets()
	{
		// 1.6.9 is older than the program's 1.7.0, so old resources are wiped and the APK assets
		// are extracted again.
		string data = Run.Data("1.6.9");
		Directory.CreateDirectory(data + "/text");
		File.WriteAllText(data + "/text/old.txt", "old");
		// The launcher test shows that this file holds the encrypted game logic; an older copy
		// must not survive extraction.
		File.WriteAllText(data + "/Ixnevia3D.dll", "old logic");
		// Only entries under assets/ land in data, with that prefix stripped; bin,
		// InterAssetBundles and lib must not appear in data.
		string apk = Run.Zip(Run.NewDir() + "/game.apk", "assets/text/a.txt", "assets/db/b.txt", "assets/bin/Data/c.txt",
			"assets/InterAssetBundles/Android/d", "lib/e.so");
		Run.Start("logo_and_updater", data, apk);
		Assert.True(Run.Until(() => Run.Says("[label_ver_progress] 100%")));
		Assert.True(Run.Says("[label_state] " + Localization.Get("LABEL_STATE_UNCOMPRESS")));
		Assert.Equal("assets/text/a.txt of game.apk", File.ReadAllText(data + "/text/a.txt"));
		Assert.True(File.Exists(data + "/db/b.txt"));
		Assert.False(File.Exists(data + "/text/old.txt"));
		Assert.False(File.Exists(data + "/Ixnevia3D.dll"));
		Assert.False(Directory.Exists(data + "/bin") || Directory.Exists(data + "/InterAssetBundles") || Directory.Exists(data + "/lib"));
		// After extraction, the recorded resource version becomes the program version.
		Assert.Equal("1.7.0", File.ReadAllText(data + "/res_version.txt"));
	}

	[Fact]
	public void NewestVersionGoesToTheGame()
	{
		using (Run.Serve(Run.NewDir()))
		{
			Run.Start("logo_and_updater", Run.Data("1.7.0"));
			// A switch of sceneName to "defenders" is the hand-off from the updater to the game.
			Assert.True(Run.Until(() => EngineHost.sceneName == "defenders"));
			Assert.True(Run.Says("[label_state] 已是最新版本"));
		}
	}

	[Fact]
	public void UpdateDownloadsExtractsAndRecordsThePackage()
	{
		string packages = Run.NewDir();
		string data = Run.Data("1.7.0");
		// Seen from inside data, this entry name climbs to a sibling file beside the data folder;
		// the test expects that file not to be written.
		string outside = "../" + Path.GetFileName(data) + ".txt";
		// Size is the compressed zip length. A 2048-byte zip shows as 2048 / 1024 / 1024 =
		// 0.001953125 MB in the dialog.
		int size = (int)new FileInfo(Run.Zip(packages + "/1.7.1.zip", "text/a.txt", outside)).Length;
		using (Run.Serve(packages))
		{
			Run.Start("logo_and_updater", data);
			Assert.True(Run.Until(() => Run.Find("Camera/update/dialog").gameObject.activeInHierarchy));
			// Float division keeps packages under 1 MB from showing as 0.
			Assert.Equal(string.Format(Localization.Get("LABEL_1"), "1.7.1", size / 1024f / 1024f), Run.Label("Camera/update/dialog/label_1"));
			Assert.Equal(Localization.Get("LABEL_2_WIFI"), Run.Label("Camera/update/dialog/label_2"));
			Assert.Equal(Localization.Get("LABEL_BUTTON_UPDATE"), Run.Label("Camera/update/dialog/label_button_beauty"));
			// Clicking presses the dialog's single button, here the update button.
			Assert.True(Player.ClickDialog());
			Assert.True(Run.Until(() => EngineHost.sceneName == "defenders"));
			Assert.True(Run.Says("[label_ver_progress] 100%"));
			Assert.True(Run.Says("[label_state] 更新完成"));
			Assert.Equal("text/a.txt of 1.7.1.zip", File.ReadAllText(data + "/text/a.txt"));
			Assert.Equal("1.7.1", File.ReadAllText(data + "/res_version.txt"));
			// The downloaded zip is deleted once it has been extracted.
			Assert.False(File.Exists(data + "/1.7.1.zip"));
			Assert.False(File.Exists(data + "/" + outside));
		}
	}

	[Fact]
	public void PackagesAreTakenInVersionOrderFromTheCurrentOne()
	{
		string packages = Run.NewDir();
		int size = 0;
		// The names are given out of order: as strings, 1.7.10 sorts before 1.7.2, but numerically
		// it comes last.
		foreach (string v in new[] { "1.7.10", "1.7.2", "1.7.1" })
		{
			size += (int)new FileInfo(Run.Zip(packages + "/" + v + ".zip", "text/a.txt", "text/" + v + ".txt")).Length;
		}
		// 1.6.0 is older than the current 1.7.0, so it is skipped. The expected size sums only the
		// three newer zips.
		Run.Zip(packages + "/1.6.0.zip", "text/a.txt");
		using (Run.Serve(packages))
		{
			string data = Run.Data("1.7.0");
			Run.Start("logo_and_updater", data);
			// Frames are pumped until the dialog exists and can be clicked, and it is clicked
			// once.
			Assert.True(Run.Until(() => Player.ClickDialog()));
			Assert.Equal(string.Format(Localization.Get("LABEL_1"), "1.7.10", size / 1024f / 1024f), Run.Label("Camera/update/dialog/label_1"));
			Assert.True(Run.Until(() => EngineHost.sceneName == "defenders"));
			// a.txt comes from 1.7.10, so the packages were applied as 1.7.1, 1.7.2, 1.7.10, and
			// the last one wins.
			Assert.Equal("text/a.txt of 1.7.10.zip", File.ReadAllText(data + "/text/a.txt"));
			Assert.True(File.Exists(data + "/text/1.7.1.txt") && File.Exists(data + "/text/1.7.2.txt"));
			Assert.Equal("1.7.10", File.ReadAllText(data + "/res_version.txt"));
		}
	}

	[Fact]
	public void FullUpdateDownloadsTheFullPackages()
	{
		// a full update is the newest version's full package alone
		string packages = Run.NewDir();
		Run.Zip(packages + "/1.7.1.zip", "db/a.txt");
		int size = (int)new FileInfo(Run.Zip(packages + "/1.7.2.zip", "db/b.txt")).Length;
		// "--full" makes the server offer full packages instead of incremental ones.
		using (Run.Serve(packages, "--full"))
		{
			string data = Run.Data("1.7.0");
			// The static flag is cleared first, so the later assert shows that the full update set
			// it.
			GTLogoAndUpdater.isFirstDownload = false;
			Run.Start("logo_and_updater", data);
			Assert.True(Run.Until(() => Player.ClickDialog()));
			Assert.Equal(string.Format(Localization.Get("LABEL_1"), "1.7.2", size / 1024f / 1024f), Run.Label("Camera/update/dialog/label_1"));
			Assert.True(Run.Until(() => EngineHost.sceneName == "defenders"));
			Assert.True(GTLogoAndUpdater.isFirstDownload);
			Assert.Equal("db/b.txt of 1.7.2.zip", File.ReadAllText(data + "/db/b.txt"));
			// The package for 1.7.1 was never applied, so only the newest one was downloaded.
			Assert.False(File.Exists(data + "/db/a.txt"));
			Assert.Equal("1.7.2", File.ReadAllText(data + "/res_version.txt"));
		}
	}

	[Fact]
	public void ProgramUpdateOpensTheProgramsAddress()
	{
		// With a program address, the server answers with a program update rather than resource
		// packages.
		using (Run.Serve(Run.NewDir(), "--program-url", "http://downloads.example/defenders.apk"))
		{
			Run.Start("logo_and_updater", Run.Data("1.7.0"));
			Assert.True(Run.Until(() => Run.DialogSays(Localization.Get("LABEL_UPDATE_PROGRAM"))));
			Player.ClickDialog();
			Assert.True(Run.Until(() => Run.Says("OpenURL: http://downloads.example/defenders.apk")));
		}
	}

	[Fact]
	public void ServerErrorsShowTheRetryDialogAndAskAgain()
	{
		// unreachable, then a version the server cannot read (result 1)
		Run.Start("logo_and_updater", Run.Data("1.7.0.5"));
		// The first retry dialog comes from the refused connection, since no server is running
		// yet.
		Assert.True(Run.Until(() => Run.DialogSays(Localization.Get("LABEL_ERROR_RETRY"))));
		Assert.Equal(Localization.Get("LABEL_BUTTON_RETRY"), Run.Label("Camera/update/dialog/label_button_beauty"));
		// The server starts only now, so the retry click reaches it.
		using (Run.Serve(Run.NewDir()))
		{
			Player.ClickDialog();
			// The click hides the dialog at once, before any frame is pumped.
			Assert.False(Run.Find("Camera/update/dialog").gameObject.activeSelf);
			// The query carries the four-part version string as it stands.
			Assert.True(Run.Until(() => Run.Says("res_update.php?version=1.7.0.5")));
			Assert.True(Run.Until(() => Run.DialogSays(Localization.Get("LABEL_ERROR_RETRY"))));
		}
	}

	[Fact]
	public void BadJsonShowsTheRetryDialogAndAsksAgain()
	{
		// The counter is written on the listener thread and read on the test thread, hence
		// Interlocked.
		int asked = 0;
		using (HttpListener server = new HttpListener())
		{
			// This binds the same host and port the player's hosts point at, in place of Serve.
			server.Prefixes.Add("http://127.0.0.1:80/");
			server.Start();
			// It is a background thread so that a blocked GetContext cannot keep the process
			// alive; the catch swallows the exception GetContext throws once the listener is
			// closed.
			new Thread(() =>
			{
				while (server.IsListening)
				{
					try
					{
						HttpListenerContext context = server.GetContext();
						if (context.Request.Url.AbsolutePath.EndsWith("res_update.php")) Interlocked.Increment(ref asked);
						// Every path gets the same HTML answer, which is not JSON.
						context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("<html>busy</html>"));
						context.Response.Close();
					}
					catch (Exception) { }
				}
			}) { IsBackground = true }.Start();
			Run.Start("logo_and_updater", Run.Data("1.7.0"));
			Assert.True(Run.Until(() => Run.DialogSays(Localization.Get("LABEL_ERROR_RETRY"))));
			Player.ClickDialog();
			// Two asks are expected, one before the dialog and one after the retry, and the dialog
			// must be shown again.
			Assert.True(Run.Until(() => asked == 2 && Run.Find("Camera/update/dialog").gameObject.activeSelf));
		}
	}

	[Fact]
	public void DownloadFailureShowsTheRetryDialog()
	{
		string packages = Run.NewDir();
		Run.Zip(packages + "/1.7.1.zip", "text/a.txt");
		using (Run.Serve(packages))
		{
			Run.Start("logo_and_updater", Run.Data("1.7.0"));
			Assert.True(Run.Until(() => Run.Find("Camera/update/dialog").gameObject.activeInHierarchy));
			// The package is deleted after the dialog appears, so the check saw it but the
			// download then fails.
			File.Delete(packages + "/1.7.1.zip");
			Player.ClickDialog();
			Assert.True(Run.Until(() => Run.DialogSays(Localization.Get("LABEL_ERROR_DOWNLOAD"))));
		}
	}

	[Fact]
	public void FullDiskWhileExtractingShowsTheDialogThenQuits()
	{
		// A null version means a first run, so the APK is extracted.
		string data = Run.Data(null);
		Directory.CreateDirectory(data + "/other");
		// On Linux, writes to /dev/full fail with no space left. The link sits where a.txt would
		// be extracted, so this test needs Linux.
		File.CreateSymbolicLink(data + "/other/a.txt", "/dev/full");
		Run.Start("logo_and_updater", data, Run.Zip(Run.NewDir() + "/game.apk", "assets/other/a.txt"));
		Assert.True(Run.Until(() => Run.DialogSays(Localization.Get("LABEL_NOMORE_USABLE_SPACE"))));
		Assert.Equal(Localization.Get("LABEL_BUTTON_SURE"), Run.Label("Camera/update/dialog/label_button_beauty"));
		Player.ClickDialog();
		// The click sets quit at once, with no frame pumped.
		Assert.True(EngineHost.quit);
	}

	[Fact]
	public void NoStoragePathShowsTheDevicesDialogAndExits()
	{
		Run.Start("logo_and_updater", Run.Data(null));
		// This is set after Start but before the first frame, so the updater sees an empty storage
		// path when it runs.
		Application.persistentDataPath = "";
		Assert.True(Run.Until(() => EngineHost.quit));
		Assert.True(Run.Says("[dialog]  检测不到SD卡"));
		Assert.True(Run.Says("[exit]"));
	}

	[Fact]
	public void BackKeyAsksTheDeviceAndExits()
	{
		// A null scene only sets up paths and output; no scene runs.
		Run.Start(null, Run.Data(null));
		// It is called directly, so the dialog and quit happen without any frame.
		GTLogoAndUpdater.OnBackKeyDown();
		Assert.True(Run.Says("[dialog]  " + Localization.Get("LABEL_BUTTON_Quitgame")));
		Assert.True(EngineHost.quit);
	}

	[Fact]
	public void LauncherDecryptsAndRunsTheGameLogic()
	{
		string data = Run.Data("1.7.1");
		// The assembly holding GTSceneManager is encrypted as the logic file the launcher must
		// decrypt and run.
		byte[] logic = File.ReadAllBytes(typeof(GTSceneManager).Assembly.Location);
		using (Aes aes = Aes.Create())
		{
			// The key and IV are read from ResEncryptDecrypt, so the file matches what the
			// launcher decrypts. EncryptCbc pads with PKCS7 by default.
			aes.Key = Secret("s_Key");
			File.WriteAllBytes(data + "/Ixnevia3D.dll", aes.EncryptCbc(logic, Secret("s_IV")));
		}
		// With this flag set, the launcher reports a first login.
		GTLogoAndUpdater.isFirstDownload = true;
		Run.Start("defenders", data);
		Assert.True(Run.Until(() => EngineHost.quit));
		Assert.True(Run.Says("AppsFlyer first login"));
		Assert.True(Run.Says("the game logic runs, resources " + GTLogoAndUpdater.GetResVersionString()));
		Assert.True(Run.Find("UI Root").gameObject.activeSelf);
	}

	/// <summary>
	/// Reads a private static byte-array field by name; a wrong name gives a null FieldInfo and
	/// throws on GetValue.
	/// </summary>
	static byte[] Secret(string name)
	{
		return (byte[])typeof(ResEncryptDecrypt).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
	}

	[Fact]
	public void ObbIsMovedExtractedAndDeletedBeforeTheUpdater()
	{
		string data = Run.Data(null);
		// The OBB is named as main.<version>.<package>.obb; afterwards neither it nor a
		// data/1.7.0.zip may remain.
		string obb = Run.Zip(Run.NewDir() + "/main.170.com.zero.defenders.obb", "text/o.txt");
		Run.Start("obb", data, null, obb);
		Assert.True(Run.Until(() => EngineHost.sceneName == "logo_and_updater"));
		Assert.Equal("text/o.txt of main.170.com.zero.defenders.obb", File.ReadAllText(data + "/text/o.txt"));
		Assert.False(File.Exists(obb) || File.Exists(data + "/1.7.0.zip"));

		Run.Start("obb", Run.Data(null));
		Assert.True(Run.Until(() => EngineHost.sceneName == "logo_and_updater"));
		// The second run has no OBB, and the updater is expected only after the engine clock
		// passes one second.
		Assert.True(Time.realtimeSinceStartup > 1);

		// an OBB that cannot be opened does not hold back the updater
		File.WriteAllText(obb, "not a zip");
		// The same path now holds plain text, which cannot be opened as a zip.
		Run.Start("obb", Run.Data(null), null, obb);
		Assert.True(Run.Until(() => EngineHost.sceneName == "logo_and_updater"));
	}

	[Fact]
	public void UserActionsAndTheAppStoreIdfaReachTheirServers()
	{
		using (Run.Serve(Run.NewDir()))
		{
			Run.Start(null, Run.Data(null));
			// The space in the param must reach the server encoded as %20.
			UserActionUploader.uploadAction(UserActionUploader.Action.UpdateCheckEnd, "1.5M x");
			Assert.True(Run.Until(() => Run.Says("/def/user_action.php?action=UpdateCheckEnd&param=1.5M%20x&device=" + GTLogoAndUpdater.GetDeviceID())));
			// isAppstore is static, so the finally resets it and no later test sends the IDFA
			// request.
			ZSInterface.isAppstore = true;
			try
			{
				Run.Start("logo_and_updater", Run.Data("1.7.0"));
				string idfa = "/master/duoluotaitanGM/tmp_process/record_idfa.php?device_id=" + GTLogoAndUpdater.GetDeviceID() + "&idfa=" + ZSInterface.getIosIDFA();
				Assert.True(Run.Until(() => Run.Says(idfa)));
			}
			finally
			{
				ZSInterface.isAppstore = false;
			}
		}
	}

	[Fact]
	public void UpdaterHelpers()
	{
		using (Run.Serve(Run.NewDir()))
		{
			string error;
			// On success, HttpGet returns the body and leaves error null.
			Assert.Contains("\"result\":0", GTLogoAndUpdater.HttpGet("http://127.0.0.1/def/res_update.php?version=1.7.0", out error));
			Assert.Null(error);
		}
		// Once the server is disposed, the connection is refused: HttpGet returns an empty string
		// and a non-null error.
		Assert.Equal(string.Empty, GTLogoAndUpdater.HttpGet("http://127.0.0.1/def/res_update.php?version=1.7.0", out string refused));
		Assert.NotNull(refused);
		// Each part takes three digits, so 1.7.10 becomes 1007010 and ranks above 1.7.2, which
		// becomes 1007002.
		Assert.Equal(1007010, GTLogoAndUpdater.ConvertVersion("1.7.10"));
		Assert.Equal(1007000, GTLogoAndUpdater.GetProgramVersion());
		// This is the well-known MD5 of "abc", as lowercase hex.
		Assert.Equal("900150983cd24fb0d6963f7d28e17f72", GTLogoAndUpdater.GetMD5(Encoding.UTF8.GetBytes("abc")));
		// The state is restored to 1 afterwards because it is static and shared with the other
		// tests.
		com.zero.defenders.UnityPlayerNativeActivity.netState = 2;
		Assert.Equal(GTLogoAndUpdater.NetState.Mobile, GTLogoAndUpdater.GetNetState());
		com.zero.defenders.UnityPlayerNativeActivity.netState = 1;
	}

	[Fact]
	public void DownloaderResumesReplacesABadFileAndFollowsAnEmptyRange()
	{
		string packages = Run.NewDir();
		byte[] bytes = File.ReadAllBytes(Run.Zip(packages + "/1.7.1.zip", "text/a.txt", "db/b.txt"));
		string md5 = GTLogoAndUpdater.GetMD5(bytes);
		string url = "http://127.0.0.1/packages/1.7.1.zip";
		using (Run.Serve(packages))
		{
			Run.Start(null, Run.Data(null));
			GTFileDownloader.Abort(); // as a left scene does; a later download still runs
			string dir = Run.NewDir();
			// A partial temp file named after the MD5 holds the first 100 bytes; the download must
			// resume from it and then remove it.
			File.WriteAllBytes(dir + "/" + md5 + ".temp", bytes.Take(100).ToArray());
			Assert.True(Download(url, dir + "/p.zip", bytes.Length, md5));
			Assert.Equal(bytes, File.ReadAllBytes(dir + "/p.zip"));
			Assert.False(File.Exists(dir + "/" + md5 + ".temp"));
			// A file already at the target with the wrong content must be replaced and checked
			// against the MD5.
			File.WriteAllText(dir + "/q.zip", "stale");
			Assert.True(Download(url, dir + "/q.zip", bytes.Length, md5));
			Assert.Equal(md5, GTFileDownloader.Md5File(dir + "/q.zip"));
			// An MD5 the bytes cannot match ends in the error callback, so Download returns false.
			Assert.False(Download(url, dir + "/r.zip", bytes.Length, new string('0', 32)));

			// bytes 0-0 asks for the whole file
			int read = 0;
			ManualResetEventSlim done = new ManualResetEventSlim();
			// read sums the byte counts passed to the progress callback. Completion and error both
			// set done, so only the total tells them apart.
			GTFileDownloader.Request(url, 0, 0, (s, n) => read += n, s => done.Set(), s => done.Set(), null);
			Assert.True(done.Wait(10000));
			Assert.Equal(bytes.Length, read);
		}
	}

	// true when the download completes, false on its error callback
	static bool Download(string url, string path, int size, string md5)
	{
		// complete is set on the callback thread and read only after done is set.
		bool complete = false;
		ManualResetEventSlim done = new ManualResetEventSlim();
		GTFileDownloader.DonwloadFileToPath(url, path, size, md5, null, fi => { complete = true; done.Set(); }, fi => done.Set());
		// This bounds the wait at ten seconds, so a hung download fails the test.
		Assert.True(done.Wait(10000));
		return complete;
	}

	[Fact]
	public void RequestWaitsForTheWholeHeaderAndFailsOnABadOrCutOne()
	{
		// Raw TCP on port 80 gives control over how the response header arrives.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 80);
		listener.Start();
		try
		{
			// The status line is split into two segments, so the request must keep reading until
			// the blank line.
			Assert.Equal("response", Answer(listener, "HTTP", "/1.1 206 Partial Content\r\nContent-Length: 2\r\n\r\nab"));
			// A header without an HTTP status line ends in the error callback.
			Assert.Equal("error", Answer(listener, "<html>\r\n\r\n"));
			// The connection closes before the blank line, so the cut header ends in the error
			// callback.
			Assert.Equal("error", Answer(listener, "HTTP/1.1 206 Partial Content\r\n"));
		}
		finally
		{
			listener.Stop();
		}
	}

	// Sends each part as its own segment, then closes the connection.
	static string Answer(TcpListener listener, params string[] parts)
	{
		string got = null;
		ManualResetEventSlim done = new ManualResetEventSlim();
		GTHttpWebRequest request = new GTHttpWebRequest("http://127.0.0.1/p");
		request.BeginGetResponse(null, r => { got = "response"; done.Set(); }, r => { got = "error"; done.Set(); });
		using (TcpClient client = listener.AcceptTcpClient())
		{
			client.NoDelay = true;
			// One read of up to 4096 bytes is taken as the whole request before answering.
			client.GetStream().Read(new byte[4096], 0, 4096);
			foreach (string part in parts)
			{
				client.GetStream().Write(Encoding.ASCII.GetBytes(part));
				// NoDelay and the pause send each part as its own TCP segment.
				Thread.Sleep(200);
			}
			// This waits up to a second while the connection is still open; leaving the using
			// block then closes it, which a cut header needs to fail.
			done.Wait(1000);
		}
		Assert.True(done.Wait(5000));
		// Close releases the request before the next Answer reuses the listener.
		request.Close();
		return got;
	}
}
