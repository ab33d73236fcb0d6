// Stand-in for the Unity engine: assets and WWW. Asset bundles are not rebuilt: WWW.assetBundle is null.
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; }
		public string text { get; private set; }
	}

	public class AssetBundle : Object
	{
		public Object mainAsset;
		/// <summary>
		/// Empty here; Unity frees the bundle's data and, if asked, its loaded objects.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { }
	}

	public class Font : Object { }

	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object
	{
		public int width;
		public int height;
	}

	public class Texture2D : Texture
	{
		Color[] m_pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }

		/// <summary>
		/// Format and mipmap are ignored here; Unity uses them for the texture's storage.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			m_pixels = new Color[width * height];
		}

		public void SetPixel(int x, int y, Color color) { m_pixels[y * width + x] = color; }
		/// <summary>
		/// Does nothing here; Unity uploads the set pixels to the graphics card.
		/// </summary>
		public void Apply() { }
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	// Fetches over http, from an entry of a zip (jar:file://<apk>!/<entry>) or from a plain path, in the background.
	public class WWW
	{
		static readonly HttpClient s_http = new HttpClient();
		readonly Task<byte[]> m_task;

		public WWW(string url)
		{
			m_task = Task.Run(() => Fetch(url));
		}

		public bool isDone { get { return m_task.IsCompleted; } }
		public byte[] bytes { get { return m_task.IsCompletedSuccessfully ? m_task.Result : new byte[0]; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
		public string error { get { return m_task.IsFaulted ? m_task.Exception.InnerException.Message : null; } }
		public AssetBundle assetBundle { get { return null; } }

		static async Task<byte[]> Fetch(string url)
		{
			if (url.StartsWith("http://") || url.StartsWith("https://"))
			{
				HttpResponseMessage response = await s_http.GetAsync(url);
				if (!response.IsSuccessStatusCode) throw new IOException((int)response.StatusCode + " " + response.ReasonPhrase);
				return await response.Content.ReadAsByteArrayAsync();
			}
			if (url.StartsWith("jar:file://"))
			{
				string path = url.Substring("jar:file://".Length);
				int bang = path.IndexOf("!/");
				using (ZipArchive zip = ZipFile.OpenRead(path.Substring(0, bang)))
				{
					ZipArchiveEntry entry = zip.GetEntry(path.Substring(bang + 2));
					if (entry == null) throw new FileNotFoundException("Couldn't open file " + url);
					using (Stream s = entry.Open())
					using (MemoryStream m = new MemoryStream())
					{
						s.CopyTo(m);
						return m.ToArray();
					}
				}
			}
			return File.ReadAllBytes(url.StartsWith("file://") ? url.Substring("file://".Length) : url);
		}
	}
}
