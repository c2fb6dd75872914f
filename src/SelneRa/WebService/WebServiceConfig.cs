using System;

namespace SelneRa
{
	/// <summary>
	/// Settings of the web service calls. Init makes the request runner ready before any class sends.
	/// </summary>
	public static class WebServiceConfig
	{
		private static float mTimeout = 30.0f;

		/// <summary>
		/// Seconds of real time a call may take before it ends with ERROR.
		/// </summary>
		public static float pTimeout
		{
			get
			{
				return mTimeout;
			}
			set
			{
				mTimeout = value;
			}
		}

		public static void Init(Action inCallback)
		{
			// Touching the runner creates it, so the first call does not build it mid-frame.
			_ = WebServiceRunner.pInstance;
			if (inCallback != null)
			{
				inCallback();
			}
		}
	}
}
