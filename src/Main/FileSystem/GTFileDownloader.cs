/*
 * Downloads a file to a path with resume and MD5 checking. DonwloadFileToPath picks a start offset
 * from a partial temp file named after the expected MD5, then Request issues a ranged HTTP
 * request. RespCallback follows redirects and parses Content-Range. ReadCallBack reads 2048-byte
 * chunks and hands each one to OnDonwloadFileRead, which appends it to the temp file. On
 * completion DonwloadFileToPath runs again, moves the full temp file into place, verifies its hash
 * and reports success. The static abort flag and the single open temp stream are shared by all
 * downloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

public class GTFileDownloader {
	/// <summary>
	/// Per-request context passed through every asynchronous callback; size stays -1 until the read
	/// completes and is then set to the bytes received.
	/// </summary>
	public class RequestState
	{
		public int requestDataSize;
		public byte[] bufferRead;
		public GTHttpWebRequest request;	
		public string url;
		public int rangeBegin;
		public int rangeEnd;
		public int size;
		
		public OnResponseRead readCallback;
		public OnDownloadComplete completeCallback;
		public OnError errorCallback;
		
		public object userData;
		
		public RequestState()
		{
			bufferRead = new byte[GTFileDownloader.BUFFER_SIZE];
			requestDataSize = 0;
			request = null;
			size = -1;
		}
	}
	public class DownloadFileInfo
	{
		public int full_size;
		public int downloaded_size;
		public int new_download_size;
	}
	/// <summary>
	/// One file download job, carried as userData; size_wrote counts the bytes in the temp file,
	/// starting from any resumed length.
	/// </summary>
	public class FileInfos
	{
		public string url;
		public string path;
		public int size;
		public string md5;
		public int size_wrote;
		public OnFileWrite write_callback;
		public OnFileDownloadComplete callback;
		public OnFileDownloadError error_callback;
	}
	
	const string LIBNAME = "sqlite_unity_plugin";
	/// <summary>
	/// Set by Abort to stop the read loop; cleared at the start of each DonwloadFileToPath.
	/// </summary>
	static bool abort = false;
	/// <summary>
	/// Temp file stream kept open across chunks; only one is open at a time.
	/// </summary>
	static FileStream m_file_opened;
	static readonly int  BUFFER_SIZE = 2048;
	[DllImport(LIBNAME, CallingConvention = CallingConvention.Cdecl)]
	private static extern string MD5_file(string path);	
	//异步请求远程Web请求  
	public static void Request(string url,int begin,int end ,OnResponseRead readCallback,OnDownloadComplete completeCallback,OnError errorCallback,object userData)
	{
		// Any exception while creating or starting the request is logged and reported through
		// errorCallback at once, before any response arrives.
		RequestState state = new RequestState();
		
		try
		{
			GTHttpWebRequest request = new GTHttpWebRequest(url);
			request.AddRange(begin,end);
			state.request = request;
			state.url = url;
			state.rangeBegin = begin;
			state.rangeEnd = end;
			state.readCallback = readCallback;
			state.completeCallback = completeCallback;
			state.errorCallback = errorCallback;
			state.userData = userData;
			request.BeginGetResponse(state,new GTHttpWebRequest.AsyncCallback(RespCallback),new GTHttpWebRequest.AsyncCallback(ErrorCallback));
		}
		catch(Exception ex)
		{
			GTDebug.LogError(ex.Message);
			if(state.errorCallback != null )
			{
				state.errorCallback(state);
			}		
		}
	}
	
	static void ErrorCallback(GTHttpWebRequest.AsyncResult result)
	{
		// Failure path from the HTTP wrapper, used for the response and for every read; the
		// request state comes back through AsyncState.
		RequestState state = (RequestState)result.AsyncState;
		if(state.errorCallback != null)
		{
			state.errorCallback(state);
		}
	}

	//响应回调方法  
	static void RespCallback(GTHttpWebRequest.AsyncResult result)  
	{ 
		RequestState state = (RequestState)result.AsyncState;
		try
		{
			GTHttpWebRequest request = state.request;
			string location = request.GetResponseHeader("Location");
			if(!string.IsNullOrEmpty(location))
			{
				// The Substring expects the returned text to begin with "Location: " and keeps
				// only the redirect target.
				location = location.Substring("Location: ".Length);
 			}
			string range = request.GetResponseHeader("Content-Range");
 			if(!string.IsNullOrEmpty(range))
			{
				// Keeps the text from "bytes" onward, for example "bytes 100-2047/5000".
				range = range.Substring(range.IndexOf("bytes"));
 			}
			
			if(!string.IsNullOrEmpty(location))
			{
				GTDebug.Log("redirect to:"+location);
				// A redirect repeats the same range and callbacks against the new URL; this
				// request is closed below.
				Request(location,state.rangeBegin,state.rangeEnd,state.readCallback,state.completeCallback,state.errorCallback,state.userData);
			}
			else if(!string.IsNullOrEmpty(range) && range.StartsWith("bytes"))
			{
				int byteIndex = range.IndexOf(' ');
				int dashIndex = range.IndexOf('-');
				int slashIndex = range.IndexOf('/');
				// For "bytes 100-2047/5000" the indexes are 5, 9 and 14, giving begin 100, end
				// 2047 and total 5000.
				if(byteIndex >= 0 && dashIndex >= 0 && slashIndex >= 0)
				{
					string begin = range.Substring(byteIndex+1,dashIndex - byteIndex-1 );
					string end = range.Substring(dashIndex+1,slashIndex - dashIndex-1 );
					string size = range.Substring(slashIndex+1);
					int begin_index = Convert.ToInt32(begin);
					int end_index = Convert.ToInt32(end);
					int size_int = Convert.ToInt32(size);
					if(begin_index == 0 && end_index == 0)
					{
						// A 0-0 range is answered by asking again for bytes 0 through the reported
						// total.
						Request(state.url,0,size_int,state.readCallback,state.completeCallback,state.errorCallback,state.userData);
					}
					else
					{
						// Reading starts here and this request must stay open, so the method
						// returns before the Close at the end.
						request.BeginReadStream(state.bufferRead, 0, BUFFER_SIZE, state,new GTHttpWebRequest.AsyncCallback(ReadCallBack),new GTHttpWebRequest.AsyncCallback(ErrorCallback));
						return;
					}
				}
			}
			else
			{
				// With neither a redirect nor a Content-Range header, the response is treated as
				// an error, and the result of EndGetResponse goes into the message.
				throw new Exception("Content-Range error:\n"+request.EndGetResponse());	
			}
			
		}
		catch(Exception ex)
		{
			GTDebug.LogError("RespCallback error:" +ex.Message);
			if(state.request != null)
			{
				state.request.Close();
			}
			if(state.errorCallback != null)
			{
				state.errorCallback(state);
			}
			return;
		}
		if(state.request != null)
		{
			state.request.Close();
		}
	}
	
	static void ReadCallBack(GTHttpWebRequest.AsyncResult asyncResult)
	{
		RequestState state = (RequestState)asyncResult.AsyncState;
		try
		{
			GTHttpWebRequest request = state.request;
			int length = request.EndReadStream();
			if (length > 0)
			{
				if(state.readCallback != null)
				{
					state.readCallback(state,length);
				}
					// Because bufferRead holds BUFFER_SIZE bytes, both branches add exactly
					// length.
					if(length < BUFFER_SIZE)
						state.requestDataSize +=length;
					else
						state.requestDataSize += state.bufferRead.Length;
			
				// After Abort, the request is closed and neither the complete nor the error
				// callback runs.
				if(!abort)
				{	
					request.BeginReadStream(state.bufferRead, 0, BUFFER_SIZE, state,new GTHttpWebRequest.AsyncCallback(ReadCallBack),new GTHttpWebRequest.AsyncCallback(ErrorCallback));
					return;
				}
				else
				{
					request.Close();
				}
			}
			else
			{
				// A zero-length read marks the end of the body; the total received becomes
				// state.size for the complete callback.
				GTDebug.Log("download complete:"+state.requestDataSize);
				request.Close ();
				
				if(state.completeCallback != null)
				{
					state.size = state.requestDataSize;
					state.completeCallback(state);
				}
			}
		}
		catch(Exception ex)
		{
			GTDebug.LogError("ReadCallBack error:" +ex.Message);
			
			if(state.request != null)
			{
				state.request.Close();
			}
			if(state.errorCallback != null)
			{
				state.errorCallback(state);
			}
			return;
		}
		if(state.request != null)
		{
			state.request.Close();
		}
	}
	
	static public string Md5File(string path)
	{
		return MD5_file(path);
	}

	/// <summary>
	/// Resume logic, for size 5000. A final file whose MD5 matches finishes at once. A 3000-byte
	/// temp file resumes from byte 3000. A 6000-byte one is deleted and the download restarts from
	/// 0. One of exactly 5000 bytes is moved into place and checked.
	/// </summary>
	public static void DonwloadFileToPath(string url, string path, int size, string md5, OnFileWrite write_callback, OnFileDownloadComplete callback, OnFileDownloadError error_callback)
	{
		abort = false;
		if(!new FileInfo(path).Directory.Exists)
		{
			new FileInfo(path).Directory.Create();
		}
		
		FileInfos fi = new FileInfos();
		fi.url = url;
		fi.path = path;
		fi.size = size;
		fi.md5 = md5;
		fi.write_callback = write_callback;
		fi.callback = callback;
		fi.error_callback = error_callback;
		
		fi.size_wrote = 0;
		
		if (File.Exists(path))
		{
			string file_md5 = Md5File(path);
			// The comparison ignores case, so upper- and lower-case hex digests match.
			if(file_md5.ToLower() == md5.ToLower())
			{
				fi.size_wrote = size;
				callback(fi);
				return;
			}
			// A final file with the wrong hash is removed and downloaded again.
			File.Delete(path);
		}
		
		int from = 0;
		int to = size;
		// Named by the expected MD5, so a later call for the same content finds and resumes the
		// same partial file.
		string tempPath = new FileInfo(path).DirectoryName + "/" + md5 + ".temp";
		
		if(File.Exists(tempPath))
		{
			int size_local = (int)new FileInfo(tempPath).Length;
			if(size_local ==  size)
			{
				File.Move(tempPath, path);
				if(Md5File(path).ToLower() != md5.ToLower())
				{
					File.Delete(path);
					error_callback(fi);
					return;
				}
				// The recursive call now finds the moved file, matches its hash and invokes
				// callback.
				DonwloadFileToPath(url, path, size, md5, write_callback, callback, fi.error_callback);
				return;
			}
			else if(size_local >  size)
			{
				GTDebug.LogError("file size error:"+url);
				File.Delete(tempPath);
				size_local = 0;
			}
			
			from = size_local;
			fi.size_wrote = size_local;
		}
		
		// The range end passed is the full size, and fi travels as userData to the file callbacks
		// below.
		Request(url,from,to,new OnResponseRead(OnDonwloadFileRead),new OnDownloadComplete(OnDonwloadFileComplete),new OnError(OnDonwloadFileError),fi);
	}
	
	static void OnDonwloadFileRead(RequestState state,int size)
	{
		FileInfos fi = (FileInfos)state.userData;
		string tempPath = new FileInfo(fi.path).DirectoryName + "/" + fi.md5 + ".temp";
		// A stream still open for a different file is closed before this one is opened.
		if(m_file_opened != null && m_file_opened.Name != tempPath)
		{
			CloseFileTemp();
		}
		if(m_file_opened == null)
		{
			// Append mode places each chunk after whatever an earlier attempt already wrote.
			m_file_opened = File.Open(tempPath,FileMode.Append,FileAccess.Write);
		}
		

		if(m_file_opened != null)
		{
			m_file_opened.Write(state.bufferRead, 0, size);
			// Flushing each chunk puts its data in the file before the next read, so the temp file
			// length can serve as the resume offset.
			m_file_opened.Flush ();
			fi.size_wrote += size;
		}
		
		if (fi.write_callback != null)
		{
			fi.write_callback(fi);
		}
	}
	
	static void OnDonwloadFileComplete(RequestState state)
	{
		CloseFileTemp();
		FileInfos fi = (FileInfos)state.userData;

		// Runs the whole check again, which this time finds the full-size temp file and finalises
		// it.
		DonwloadFileToPath(fi.url, fi.path, fi.size, fi.md5, fi.write_callback, fi.callback, fi.error_callback);
		
	}
	
	static void OnDonwloadFileError(RequestState state)
	{
		// Closes the temp stream but keeps the file, so a retry resumes from its length.
		CloseFileTemp();

		FileInfos fi = (FileInfos)state.userData;
		if(fi.error_callback != null)
		{
			fi.error_callback(fi);
		}
	}
	
	static void CloseFileTemp()
	{
		if(m_file_opened != null)
		{
			m_file_opened.Close();
			m_file_opened = null;
		}
	}
	public delegate void OnResponseRead(RequestState state,int size);
	public delegate void OnDownloadComplete(RequestState state);
	public delegate void OnError(RequestState state);
	
	public delegate void OnFileWrite(FileInfos info);
	public delegate void OnFileDownloadComplete(FileInfos info);
	public delegate void OnFileDownloadError(FileInfos info);

	/// <summary>
	/// Closes the open temp stream and sets abort so the read loop stops issuing reads; the partial
	/// temp file is kept for resuming.
	/// </summary>
	public static void Abort()
	{
		CloseFileTemp();
		abort = true;
	}
}
