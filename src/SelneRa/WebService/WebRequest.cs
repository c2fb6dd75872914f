using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using UnityEngine;

namespace SelneRa
{
	/// <summary>
	/// One call to the game server. The fields go out as a form: "uuid" (AddUUID), "data", "data1",
	/// "data2"... (AddData, in order) and any named field (AddField). The handler gets COMPLETE with
	/// the response text, or ERROR with the error text, on the main thread from a coroutine.
	/// </summary>
	public class WebRequest
	{
		private static readonly List<WebRequest> mPending = new List<WebRequest>();

		private string mURL;
		private WebServiceEventHandler mHandler;
		private object mUserData;
		private readonly List<KeyValuePair<string, string>> mFields = new List<KeyValuePair<string, string>>();
		private int mDataCount = 0;
		private bool mCanBeKilled = true;

		public WebRequest(string inURL, WebServiceEventHandler inHandler, object inUserData)
		{
			mURL = inURL;
			mHandler = inHandler;
			mUserData = inUserData;
		}

		/// <summary>
		/// Whether the request may be dropped before it answers; kept as the callers set it.
		/// </summary>
		public bool pCanBeKilled
		{
			get
			{
				return mCanBeKilled;
			}
			set
			{
				mCanBeKilled = value;
			}
		}

		public void AddUUID(string inUUID)
		{
			AddField("uuid", inUUID);
		}

		public void AddData(string inData)
		{
			AddField(mDataCount == 0 ? "data" : "data" + mDataCount, inData);
			mDataCount++;
		}

		public void AddField(string inKey, string inValue)
		{
			mFields.Add(new KeyValuePair<string, string>(inKey, inValue ?? string.Empty));
		}

		public void Execute(WebRequestType inType = WebRequestType.POST)
		{
			mPending.Add(this);
			WebServiceRunner.pInstance.StartCoroutine(Run(inType));
		}

		/// <summary>
		/// Called when the runner goes away: its coroutines are gone, so nothing is pending any more.
		/// </summary>
		internal static void ForgetPending()
		{
			mPending.Clear();
		}

		private IEnumerator Run(WebRequestType inType)
		{
			if (string.IsNullOrEmpty(mURL))
			{
				yield return null;
				Finish(WebServiceEvent.ERROR, "No URL for this web service call.");
				yield break;
			}

			WWW www;
			if (inType == WebRequestType.GET)
			{
				www = new WWW(mURL + BuildQuery());
			}
			else
			{
				WWWForm form = new WWWForm();
				for (int i = 0; i < mFields.Count; i++)
				{
					form.AddField(mFields[i].Key, mFields[i].Value);
				}
				www = new WWW(mURL, form);
			}

			Stopwatch watch = Stopwatch.StartNew();
			while (!www.isDone && watch.Elapsed.TotalSeconds < WebServiceConfig.pTimeout)
			{
				yield return null;
			}

			if (!www.isDone)
			{
				Finish(WebServiceEvent.ERROR, "Timed out after " + WebServiceConfig.pTimeout + " s : " + mURL);
			}
			else if (!string.IsNullOrEmpty(www.error))
			{
				Finish(WebServiceEvent.ERROR, www.error);
			}
			else
			{
				Finish(WebServiceEvent.COMPLETE, www.text);
			}
		}

		private string BuildQuery()
		{
			StringBuilder query = new StringBuilder();
			for (int i = 0; i < mFields.Count; i++)
			{
				query.Append(i == 0 ? (mURL.Contains("?") ? "&" : "?") : "&");
				query.Append(Uri.EscapeDataString(mFields[i].Key));
				query.Append('=');
				query.Append(Uri.EscapeDataString(mFields[i].Value));
			}
			return query.ToString();
		}

		private void Finish(WebServiceEvent inEvent, string inData)
		{
			mPending.Remove(this);
			if (mHandler == null)
			{
				return;
			}
			try
			{
				mHandler(inEvent, inData, mUserData);
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogException(e);
			}
		}
	}

	/// <summary>
	/// Hidden object that runs the web requests' coroutines and survives scene loads.
	/// </summary>
	internal sealed class WebServiceRunner : MonoBehaviour
	{
		private static WebServiceRunner mInstance = null;

		public static WebServiceRunner pInstance
		{
			get
			{
				if (mInstance == null)
				{
					GameObject runner = new GameObject("WebServiceRunner");
					DontDestroyOnLoad(runner);
					mInstance = runner.AddComponent<WebServiceRunner>();
				}
				return mInstance;
			}
		}

		private void OnDestroy()
		{
			if (mInstance == this)
			{
				mInstance = null;
				WebRequest.ForgetPending();
			}
		}
	}
}
