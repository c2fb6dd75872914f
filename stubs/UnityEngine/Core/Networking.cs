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

		public void Dispose()
		{
		}
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
	}

	public class UnityWebRequest : IDisposable
	{
		Task<WebResult> m_Task;
		int m_Frame;
		WebResult m_Result;

		public DownloadHandler downloadHandler { get; set; }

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

		public void Dispose()
		{
		}

		internal static class Pending
		{
			static readonly List<KeyValuePair<UnityWebRequest, UnityWebRequestAsyncOperation>> s_List = new List<KeyValuePair<UnityWebRequest, UnityWebRequestAsyncOperation>>();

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
