// Test helpers: hosts, a scene of the player run frame by frame, zips, the update server stand-in.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Run
{
	public static StringWriter Output = new StringWriter();

	// Before any game class reads the hosts, as the player does with --host.
	[ModuleInitializer]
	internal static void Init()
	{
		Hosts.setTmpHosts("127.0.0.1", "127.0.0.1", "127.0.0.1", "127.0.0.1");
	}

	public static string NewDir()
	{
		string dir = Path.Combine(Path.GetTempPath(), "defenders-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	public static string Zip(string path, params string[] entries)
	{
		using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
		{
			foreach (string name in entries)
			{
				using (StreamWriter w = new StreamWriter(zip.CreateEntry(name).Open())) w.Write(name + " of " + Path.GetFileName(path));
			}
		}
		return path;
	}

	// The data folder, with the resource version it holds (null: a first run).
	public static string Data(string resVersion)
	{
		string data = NewDir();
		if (resVersion != null) File.WriteAllText(data + "/res_version.txt", resVersion);
		return data;
	}

	// Leaves the last scene, sets up the player's paths and scenes, loads the scene; the output is captured.
	public static void Start(string scene, string data, string apk = null, string obb = null)
	{
		EngineHost.LoadScene(null);
		EngineHost.quit = false;
		Player.Setup(apk ?? Zip(NewDir() + "/game.apk", "assets/text/a.txt"), data, obb);
		Output = new StringWriter();
		Console.SetOut(TextWriter.Synchronized(Output));
		EngineHost.LoadScene(scene);
	}

	public static bool Until(Func<bool> done, double seconds = 15)
	{
		DateTime end = DateTime.Now.AddSeconds(seconds);
		while (!done())
		{
			if (DateTime.Now > end) return false;
			EngineHost.Frame();
			Player.PrintLabels(Console.Out);
			Thread.Sleep(2);
		}
		return true;
	}

	public static bool Says(string text) { return Output.ToString().Contains(text); }

	public static Transform Find(string path) { return EngineHost.rootObjects[0].transform.Find(path); }

	public static string Label(string path) { return Find(path).GetComponent<UILabel>().text; }

	public static bool DialogSays(string text)
	{
		return Find("Camera/update/dialog").gameObject.activeInHierarchy && Label("Camera/update/dialog/label_3") == text;
	}

	public static Server Serve(string folder, params string[] args) { return new Server(new[] { folder }.Concat(args).ToArray()); }

	public sealed class Server : IDisposable
	{
		readonly WebApplication m_app;
		public Server(string[] args) { m_app = UpdateServer.Create(args); m_app.StartAsync().Wait(); }
		public void Dispose() { m_app.StopAsync().Wait(); m_app.DisposeAsync().AsTask().Wait(); }
	}
}
