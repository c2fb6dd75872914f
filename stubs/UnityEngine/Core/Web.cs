// Stand-in for the Unity engine: WWW, WWWForm and the shared HTTP request (HttpClient to this machine alone, file:// reads).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();
		readonly List<KeyValuePair<string, byte[]>> m_Binary = new List<KeyValuePair<string, byte[]>>();
		readonly List<string[]> m_Files = new List<string[]>();

		public void AddField(string fieldName, string value)
		{
			m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
		}

		internal HttpContent ToContent()
		{
			if (m_Binary.Count == 0)
				return new FormUrlEncodedContent(m_Fields);
			MultipartFormDataContent content = new MultipartFormDataContent();
			foreach (KeyValuePair<string, string> f in m_Fields)
				content.Add(new StringContent(f.Value), f.Key);
			for (int i = 0; i < m_Binary.Count; i++)
			{
				ByteArrayContent b = new ByteArrayContent(m_Binary[i].Value);
				b.Headers.TryAddWithoutValidation("Content-Type", m_Files[i][1]);
				content.Add(b, m_Binary[i].Key, m_Files[i][0]);
			}
			return content;
		}
	}

	internal sealed class WebResult
	{
		internal long Status;
		internal byte[] Body = new byte[0];
		internal string Error;
		internal bool NetworkError;
		internal Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
	}

	internal static class WebRequests
	{
		static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
		static readonly List<Task> s_Pending = new List<Task>();
		static Task s_Last = Task.CompletedTask;

		// A request runs on a worker after the one sent before it, so the server gets them in the order sent; the frame
		// after it was sent waits for it, so it is done by then (as if the network were instant).
		internal static Task<WebResult> Send(string method, string url, HttpContent content, Dictionary<string, string> headers, int timeoutSeconds)
		{
			Task<WebResult> t;
			lock (s_Pending)
			{
				t = s_Last.ContinueWith(_ => SendNow(method, url, content, headers, timeoutSeconds), TaskScheduler.Default);
				s_Last = t;
				s_Pending.Add(t);
			}
			return t;
		}

		internal static void AwaitPending()
		{
			Task[] all;
			lock (s_Pending)
			{
				all = s_Pending.ToArray();
				s_Pending.Clear();
			}
			if (all.Length > 0)
				Task.WaitAll(all, TimeSpan.FromSeconds(90));
		}

		internal static bool IsDone(Task t, int sentFrame)
		{
			return t.IsCompleted && Time.frameCount > sentFrame;
		}

		static WebResult SendNow(string method, string url, HttpContent content, Dictionary<string, string> headers, int timeoutSeconds)
		{
			WebResult r = new WebResult();
			try
			{
				Uri uri = new Uri(url);
				if (uri.IsFile)
				{
					string path = uri.LocalPath;
					if (File.Exists(path))
					{
						r.Status = 200;
						r.Body = File.ReadAllBytes(path);
					}
					else
					{
						r.Error = "Cannot open file " + path;
						r.NetworkError = true;
					}
					return r;
				}
				// The device's network reaches this machine alone (the game's server stand-in); other hosts are never asked.
				if (!uri.IsLoopback)
				{
					r.Error = "Name or service not known: " + uri.Host;
					r.NetworkError = true;
					return r;
				}
				using (HttpRequestMessage msg = new HttpRequestMessage(new HttpMethod(method), uri))
				{
					msg.Content = content;
					if (headers != null)
						foreach (KeyValuePair<string, string> h in headers)
						{
							if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && msg.Content != null)
							{
								msg.Content.Headers.Remove("Content-Type");
								msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
							}
							else if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null)
								msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
					using (System.Threading.CancellationTokenSource cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds > 0 ? timeoutSeconds : 60)))
					using (HttpResponseMessage resp = s_Client.SendAsync(msg, cts.Token).GetAwaiter().GetResult())
					{
						r.Status = (long)resp.StatusCode;
						r.Headers["STATUS"] = "HTTP/1.1 " + r.Status + " " + resp.ReasonPhrase;
						r.Body = resp.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
						foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Headers)
							r.Headers[h.Key] = string.Join(", ", h.Value);
						foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Content.Headers)
							r.Headers[h.Key] = string.Join(", ", h.Value);
						if (!resp.IsSuccessStatusCode)
							r.Error = r.Status + " " + resp.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				r.NetworkError = true;
				r.Error = e is TaskCanceledException ? "Request timeout" : e.GetBaseException().Message;
			}
			return r;
		}
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly Task<WebResult> m_Task;
		readonly string m_Url;
		readonly int m_Frame;

		public WWW(string url) : this(url, "GET", null, null)
		{
		}

		public WWW(string url, WWWForm form) : this(url, "POST", form.ToContent(), null)
		{
		}

		WWW(string url, string method, HttpContent content, Dictionary<string, string> headers)
		{
			m_Url = url;
			m_Frame = Time.frameCount;
			if (content != null && (headers == null || !headers.ContainsKey("Content-Type")))
				content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
			m_Task = WebRequests.Send(method, url, content, headers, 0);
		}

		public override bool keepWaiting
		{
			get { return !isDone; }
		}

		public bool isDone
		{
			get { return WebRequests.IsDone(m_Task, m_Frame); }
		}

		WebResult Result
		{
			get { return m_Task.GetAwaiter().GetResult(); }
		}

		public string error
		{
			get { return isDone ? Result.Error : null; }
		}

		public byte[] bytes
		{
			get { return isDone ? Result.Body : new byte[0]; }
		}

		public string text
		{
			get
			{
				byte[] b = bytes;
				int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(b, skip, b.Length - skip);
			}
		}

		public AssetBundle assetBundle
		{
			// Unlike Unity, which builds the bundle from the downloaded data, this stub loads it
			// from the URL's path on this machine and ignores the response body.
			get { return AssetBundle.LoadFromFile(new Uri(m_Url).AbsolutePath); }
		}

		/// <summary>
		/// Empty here, so nothing is aborted or released, unlike Unity, where disposing a WWW stops
		/// the request and frees its data.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
