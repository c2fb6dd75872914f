/*
 * Serializable record of popup counters and when the last popup appeared.
 */
using UnityEngine;
using System;

namespace SelneRa
{
	[Serializable]
	public class PopupHistoryData
	{
		public DateTime mLastPopupShown = DateTime.MinValue;
		public int mTotalPopupsShown = 0;
		public int mTotalPopupsShownPerSession = 0;
	}
}
