// Stand-in for the Unity engine: UnityEngine.Networking.UnityWebRequest over the shared HTTP request.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class DownloadHandler : IDisposable
	{
		internal byte[] m_Data;

		public byte[] data
		{
			get { return m_Data; }
		}

		public string text
		{
			get { return m_Data == null ? null : Encoding.UTF8.GetString(m_Data); }
		}

		public bool isDone
		{
			get { return m_Data != null; }
		}

		public void Dispose()
		{
		}
	}

	public class DownloadHandlerBuffer : DownloadHandler
	{
	}

	public class UploadHandler : IDisposable
	{
		internal byte[] m_Data;

		public byte[] data
		{
			get { return m_Data; }
		}

		public string contentType { get; set; }

		public void Dispose()
		{
		}
	}

	public class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data)
		{
			m_Data = data;
		}
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
	}

	public class UnityWebRequest : IDisposable
	{
		public enum Result
		{
			InProgress = 0,
			Success = 1,
			ConnectionError = 2,
			ProtocolError = 3,
			DataProcessingError = 4
		}

		public const string kHttpVerbGET = "GET";
		public const string kHttpVerbPOST = "POST";
		public const string kHttpVerbPUT = "PUT";
		public const string kHttpVerbDELETE = "DELETE";
		public const string kHttpVerbHEAD = "HEAD";

		readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		HttpContent m_Content;
		Task<WebResult> m_Task;
		int m_Frame;
		WebResult m_Result;

		public UnityWebRequest() : this(null, kHttpVerbGET)
		{
		}

		public UnityWebRequest(string url) : this(url, kHttpVerbGET)
		{
		}

		public UnityWebRequest(string url, string method)
		{
			this.url = url;
			this.method = method;
		}

		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
		{
			this.downloadHandler = downloadHandler;
			this.uploadHandler = uploadHandler;
		}

		public string url { get; set; }

		public string method { get; set; }

		public int timeout { get; set; }

		public bool chunkedTransfer { get; set; }

		public DownloadHandler downloadHandler { get; set; }

		public UploadHandler uploadHandler { get; set; }

		public static UnityWebRequest Get(string uri)
		{
			return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
		}

		public static UnityWebRequest Delete(string uri)
		{
			return new UnityWebRequest(uri, kHttpVerbDELETE);
		}

		public static UnityWebRequest Head(string uri)
		{
			return new UnityWebRequest(uri, kHttpVerbHEAD);
		}

		public static UnityWebRequest Put(string uri, byte[] bodyData)
		{
			return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
		}

		public static UnityWebRequest Put(string uri, string bodyData)
		{
			return Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
		}

		public static UnityWebRequest Post(string uri, string postData)
		{
			UnityWebRequest r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")));
			r.uploadHandler.contentType = "application/x-www-form-urlencoded";
			return r;
		}

		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			UnityWebRequest r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
			r.m_Content = formData.ToContent();
			return r;
		}

		public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
		{
			UnityWebRequest r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
			r.m_Content = new FormUrlEncodedContent(formFields);
			return r;
		}

		public static string EscapeURL(string s)
		{
			return WWW.EscapeURL(s);
		}

		public static string UnEscapeURL(string s)
		{
			return WWW.UnEscapeURL(s);
		}

		public void SetRequestHeader(string name, string value)
		{
			m_Headers[name] = value;
		}

		public string GetRequestHeader(string name)
		{
			string v;
			return m_Headers.TryGetValue(name, out v) ? v : null;
		}

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			HttpContent content = m_Content;
			if (content == null && uploadHandler != null && uploadHandler.data != null)
			{
				content = new ByteArrayContent(uploadHandler.data);
				if (uploadHandler.contentType != null)
					content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
			}
			UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation();
			op.webRequest = this;
			m_Frame = Time.frameCount;
			m_Task = WebRequests.Send(method ?? kHttpVerbGET, url, content, m_Headers, timeout);
			Pending.Add(this, op);
			return op;
		}

		[Obsolete]
		public AsyncOperation Send()
		{
			return SendWebRequest();
		}

		WebResult Done
		{
			get
			{
				if (m_Result == null && m_Task != null && WebRequests.IsDone(m_Task, m_Frame))
				{
					m_Result = m_Task.GetAwaiter().GetResult();
					if (downloadHandler != null)
						downloadHandler.m_Data = m_Result.Body;
				}
				return m_Result;
			}
		}

		public bool isDone
		{
			get { return Done != null; }
		}

		public float downloadProgress
		{
			get { return isDone ? 1f : 0f; }
		}

		public float uploadProgress
		{
			get { return isDone ? 1f : 0f; }
		}

		public long responseCode
		{
			get { return Done != null ? Done.Status : 0; }
		}

		public bool isNetworkError
		{
			get { return Done != null && Done.NetworkError; }
		}

		public bool isHttpError
		{
			get { return Done != null && !Done.NetworkError && Done.Status >= 400; }
		}

		public Result result
		{
			get
			{
				if (Done == null)
					return Result.InProgress;
				if (Done.NetworkError)
					return Result.ConnectionError;
				return Done.Status >= 400 ? Result.ProtocolError : Result.Success;
			}
		}

		public string error
		{
			get { return Done != null ? Done.Error : null; }
		}

		public ulong downloadedBytes
		{
			get { return Done != null ? (ulong)Done.Body.Length : 0; }
		}

		public string GetResponseHeader(string name)
		{
			string v;
			return Done != null && Done.Headers.TryGetValue(name, out v) ? v : null;
		}

		public Dictionary<string, string> GetResponseHeaders()
		{
			return Done != null ? new Dictionary<string, string>(Done.Headers) : null;
		}

		public void Abort()
		{
		}

		public void Dispose()
		{
		}

		internal static class Pending
		{
			static readonly List<KeyValuePair<UnityWebRequest, UnityWebRequestAsyncOperation>> s_List = new List<KeyValuePair<UnityWebRequest, UnityWebRequestAsyncOperation>>();

			internal static void Add(UnityWebRequest r, UnityWebRequestAsyncOperation op)
			{
				lock (s_List)
					s_List.Add(new KeyValuePair<UnityWebRequest, UnityWebRequestAsyncOperation>(r, op));
			}

			internal static void Poll()
			{
				KeyValuePair<UnityWebRequest, UnityWebRequestAsyncOperation>[] all;
				lock (s_List)
					all = s_List.ToArray();
				foreach (KeyValuePair<UnityWebRequest, UnityWebRequestAsyncOperation> p in all)
					if (p.Key.isDone)
					{
						lock (s_List)
							s_List.Remove(p);
						p.Value.Complete();
					}
			}
		}
	}
}
