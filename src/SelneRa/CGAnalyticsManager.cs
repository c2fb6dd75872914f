using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace SelneRa
{
	/// <summary>
	/// The game's analytics front: funnel steps, custom events and purchases. No analytics service
	/// is connected here, so events are logged.
	/// </summary>
	public static class CGAnalyticsManager
	{
		private static bool mIsReady = false;

		public static bool pIsReady
		{
			get { return mIsReady; }
		}

		public static void Init()
		{
			mIsReady = true;
		}

		/// <summary>
		/// Records a step of a funnel (e.g. the game progress funnel) as an event named after the funnel.
		/// </summary>
		public static void SendFunnelEvent(string inFunnel, string inStep)
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters.Add("step", inStep);
			Record(inFunnel, parameters);
		}

		public static void SendCustomEvent(string inEventName, Dictionary<string, object> inParameters)
		{
			Record(inEventName, inParameters != null ? new Dictionary<string, object>(inParameters) : new Dictionary<string, object>());
		}

		/// <summary>
		/// Records a real-money purchase: the product, what it gave and how many.
		/// </summary>
		public static void RecordIAP(Product inProduct, string inRewardType, int inQuantity)
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			if (inProduct != null && inProduct.definition != null)
			{
				parameters.Add("productId", inProduct.definition.id);
			}
			if (inProduct != null && inProduct.metadata != null)
			{
				parameters.Add("price", inProduct.metadata.localizedPrice);
				parameters.Add("currency", inProduct.metadata.isoCurrencyCode);
			}
			parameters.Add("rewardType", inRewardType);
			parameters.Add("quantity", inQuantity);
			Record("iap", parameters);
		}

		private static void Record(string inName, Dictionary<string, object> inParameters)
		{
			Debug.Log("[Analytics] " + inName + (inParameters.Count > 0 ? " " + inParameters.ToJson() : string.Empty));
		}
	}
}
