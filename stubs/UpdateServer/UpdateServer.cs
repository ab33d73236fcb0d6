// Stand-in for the game's update server. res_update.php answers from the <version>.zip packages of the folder
// it is given (sizes and MD5s computed from the files); /packages/<file> serves them with Range support.
// Usage: UpdateServer FOLDER [--full] [--program-url URL]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

public static class UpdateServer
{
	public static WebApplication Create(string[] args)
	{
		string folder = Path.GetFullPath(args[0]);
		bool full = args.Contains("--full");
		int p = Array.IndexOf(args, "--program-url");
		string programUrl = p >= 0 ? args[p + 1] : null;

		WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
		builder.Logging.ClearProviders();
		builder.WebHost.UseUrls("http://127.0.0.1:80");
		WebApplication app = builder.Build();

		app.MapGet("/def/res_update.php", (HttpRequest request) =>
		{
			Console.WriteLine("[server] " + request.Path + request.QueryString);
			int[] version = ParseVersion(request.Query["version"]);
			if (version == null)
			{
				return Results.Json(new Dictionary<string, object> { ["result"] = 1, ["error"] = "bad version: " + request.Query["version"] });
			}
			Func<string, int[]> versionOf = zip => ParseVersion(Path.GetFileNameWithoutExtension(zip));
			List<string> zips = Directory.GetFiles(folder, "*.zip").Where(zip => versionOf(zip) is int[] v && Compare(v, version) > 0).ToList();
			// a full update is the newest version's full package alone
			if (full) zips = zips.OrderBy(versionOf, Comparer<int[]>.Create(Compare)).TakeLast(1).ToList();
			Dictionary<string, object> packages = new Dictionary<string, object>();
			foreach (string zip in zips)
			{
				string name = Path.GetFileNameWithoutExtension(zip);
				string url = "http://" + request.Host + "/packages/" + Path.GetFileName(zip);
				int size = (int)new FileInfo(zip).Length;
				string md5 = Convert.ToHexStringLower(MD5.HashData(File.ReadAllBytes(zip)));
				packages[name] = new Dictionary<string, object>
				{
					["version"] = name, ["size_update"] = size, ["url_update"] = url, ["md5_update"] = md5,
					["size_full"] = size, ["url_full"] = url, ["md5_full"] = md5,
				};
			}
			bool update = packages.Count > 0 || programUrl != null;
			Dictionary<string, object> answer = new Dictionary<string, object>
			{
				["result"] = 0, ["update"] = update, ["update_full"] = full, ["update_program"] = programUrl != null, ["update_packages"] = packages,
			};
			if (programUrl != null) answer["url_program"] = programUrl;
			return Results.Json(answer);
		});

		app.MapGet("/packages/{file}", (string file) =>
		{
			string path = Path.Combine(folder, Path.GetFileName(file));
			return File.Exists(path) ? Results.File(path, "application/zip", enableRangeProcessing: true) : Results.NotFound();
		});

		app.MapFallback("{*path}", (HttpRequest request) =>
		{
			Console.WriteLine("[server] " + request.Path + request.QueryString);
			return Results.Ok();
		});
		return app;
	}

	static int[] ParseVersion(string version)
	{
		string[] parts = (version ?? "").Split('.');
		int[] v = new int[3];
		if (parts.Length != 3) return null;
		for (int i = 0; i < 3; i++)
		{
			if (!int.TryParse(parts[i], out v[i])) return null;
		}
		return v;
	}

	static int Compare(int[] a, int[] b)
	{
		for (int i = 0; i < 3; i++)
		{
			if (a[i] != b[i]) return a[i] - b[i];
		}
		return 0;
	}

	public static void Main(string[] args)
	{
		Create(args).Run();
	}
}
