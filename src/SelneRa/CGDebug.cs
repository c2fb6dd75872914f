using UnityEngine;
using UnityEngine.Assertions;
using System;
using System.Diagnostics;

namespace SelneRa
{
	/// <summary>
	/// Defines the <see cref="CGDebug"/> class.
	/// </summary>
	public static class CGDebug
	{
        public static Priority mLogPriority = Priority.High;

		/// <summary>
		/// Defines the mask.
		/// </summary>
		[Flags]
		public enum Mask
		{
			/// <summary>
			/// Mask.None never matches an enabled bit, so untagged messages pass on priority alone;
			/// every other category owns one bit.
			/// </summary>
			None = 0,
			Resources = 1 << 0,
			Prefetching = 1 << 1,
			UpdateManager = 1 << 2,
			Facebook = 1 << 3,
			Ads = 1 << 4,
			WebService = 1 << 5,
			UI = 1 << 6,
			Analytics = 1 << 7,
			Authetication = 1 << 8,
			Sale = 1 << 9,
			Tournament = 1 << 10,
			Notifications = 1 << 11,
			Purchases = 1 << 12,
			KOTournament = 1 << 13,
			Sound = 1 << 14,
			UserData = 1 << 15,
			Gameplay = 1 << 16,
			Friends = 1 << 17,
			Networking = 1 << 18,
			Optimization = 1 << 19,
			Social = 1 << 20,
			UserNotify = 1 << 21,
            Achievements = 1 << 22,
            VFX = 1 << 23,

        }
        [Serializable]
		/// <summary>
		/// Defines the priority.
		/// </summary>
		public enum Priority
		{
			/// <summary>
			/// Always is the lowest value, so it clears the threshold only when mLogPriority is
			/// Always.
			/// </summary>
			Always = 0,
			Low = 10,
			Mid = 50,
			High = 100,
            /// <summary>
            /// None is the highest value; as mLogPriority it leaves only mask matches and
            /// None-priority messages.
            /// </summary>
            None = 1000,
        }

        /// <summary>
        /// Process-wide and starts as None until a mask is added.
        /// </summary>
        private static Mask mDebugMask;
		/// <summary>
		/// Gets the mask.
		/// </summary>
		public static Mask pMask { get { return mDebugMask; } }

		static CGDebug()
		{

            // Makes Unity assertion failures throw; set in the static constructor so it applies
            // before the first CGDebug call.
            UnityEngine.Assertions.Assert.raiseExceptions = true;
		}
        /// <summary>
        /// The Log.
        /// </summary>
        /// <param name="log">The log<see cref="string"/>.</param>
        /// <param name="inMask">The inMask<see cref="Mask"/>.</param>
        /// <param name="inPriority">The inPriority<see cref="Priority"/>.</param>
        public static void Log(object log, Mask inMask = Mask.None, Priority inPriority = Priority.Low)
		{
			if (CanLog(inMask, inPriority))
				UnityEngine.Debug.Log(log);
		}

		/// <summary>
		/// The LogWarning.
		/// </summary>
		/// <param name="log">The log<see cref="string"/>.</param>
		/// <param name="inMask">The inMask<see cref="Mask"/>.</param>
		/// <param name="inPriority">The inPriority<see cref="Priority"/>.</param>
		public static void LogWarning(object log, Mask inMask = Mask.None, Priority inPriority = Priority.Mid)
		{
			if (CanLog(inMask, inPriority))
				UnityEngine.Debug.LogWarning(log);
		}

		/// <summary>
		/// The LogError.
		/// </summary>
		/// <param name="log">The log<see cref="string"/>.</param>
		/// <param name="inMask">The inMask<see cref="Mask"/>.</param>
		/// <param name="inPriority">The inPriority<see cref="Priority"/>.</param>
		public static void LogError(object log, Mask inMask = Mask.None, Priority inPriority = Priority.High)
		{
			if (CanLog(inMask, inPriority))
				UnityEngine.Debug.LogError(log);
		}

		/// <summary>
		/// The LogException.
		/// </summary>
		/// <param name="ex">The ex<see cref="System.Exception"/>.</param>
		/// <param name="inPriority">The inPriority<see cref="Priority"/>.</param>
		public static void LogException(System.Exception ex, Priority inPriority = Priority.High)
		{
			// Exceptions skip CanLog, so mask and threshold do not filter them.
			UnityEngine.Debug.LogException(ex);
		}

		/// <summary>
		/// The LogException.
		/// </summary>
		/// <param name="exceptionMessage">The exceptionMessage<see cref="string"/>.</param>
		/// <param name="inPriority">The inPriority<see cref="Priority"/>.</param>
		public static void LogException(string exceptionMessage, Priority inPriority = Priority.High)
		{
			LogException(new System.Exception(exceptionMessage), inPriority);
		}

		/// <summary>
		/// The Assert.
		/// </summary>
		/// <param name="condition">The condition<see cref="bool"/>.</param>
		/// <param name="message">The message<see cref="string"/>.</param>
		public static void Assert(bool condition, string message)
		{
		}

		/// <summary>
		/// The Assert.
		/// </summary>
		/// <param name="condition">The condition<see cref="bool"/>.</param>
		public static void Assert(bool condition)
		{
		}

		/// <summary>
		/// The AddMask.
		/// </summary>
		/// <param name="inMask">The inMask<see cref="Mask"/>.</param>
		public static void AddMask(Mask inMask)
		{
			mDebugMask |= inMask;
		}

		/// <summary>
		/// The AddMaskFromArray.
		/// </summary>
		/// <param name="inMask">The inMask<see cref="string"/>.</param>
		public static void AddMaskFromArray(string inMask)
		{
            try
            {
                if (!string.IsNullOrEmpty(inMask))
                {
                    string[] strArr = inMask.Split(',');

                    foreach (string item in strArr)
                    {
                        // A numeric list such as "1,16" enables Resources and Ads; a bad token
                        // stops the rest, but masks added before it stay.
                        AddMask((Mask)int.Parse(item));
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogError("AddMaskFromArray:: Failed to Add mask : " + ex.Message);
            }
		}

		/// <summary>
		/// The AddMask.
		/// </summary>
		/// <param name="inMask">The inMask<see cref="string"/>.</param>
		public static void AddMask(string inMask)
		{
            try
            {
                string[] strArr = inMask.Split(',');

                foreach (string item in strArr)
                {
                    // Names are case-insensitive; a null string throws inside the try and is only
                    // logged.
                    AddMask((Mask)Enum.Parse(typeof(Mask), item, true));
                }
            }
            catch (System.Exception ex)
            {
                LogError("AddMask:: Failed to Add mask : " + ex.Message);
            }
		}

		/// <summary>
		/// The ClearMask.
		/// </summary>
		public static void ClearMask()
		{
			mDebugMask = Mask.None;
		}

		/// <summary>
		/// The RemoveMask.
		/// </summary>
		/// <param name="inMask">The inMask<see cref="Mask"/>.</param>
		public static void RemoveMask(Mask inMask)
		{
			// Clears only the given bits.
			mDebugMask = mDebugMask & ~inMask;
		}

		/// <summary>
		/// The CanLog.
		/// </summary>
		/// <param name="inMask">The inMask<see cref="Mask"/>.</param>
		/// <param name="inPriority">The inPriority<see cref="Priority"/>.</param>
		/// <returns>The <see cref="bool"/>.</returns>
		public static bool CanLog(Mask inMask, Priority inPriority)
		{
			// Passes when the priority reaches the threshold or any of the message's category bits
			// is enabled; with the default High threshold and an empty mask only errors appear,
			// and Log(x, Mask.UI) shows once UI is added.
			if (inPriority >= mLogPriority | (mDebugMask & inMask) > 0)
				return true;

			return false;
		}

		/// <summary>
		/// The CanLog.
		/// </summary>
		/// <param name="inMask">The inMask<see cref="Mask"/>.</param>
		/// <returns>The <see cref="bool"/>.</returns>
		public static bool CanLog(Mask inMask)
		{
			// Checks categories alone and ignores priority.
			if ((mDebugMask & inMask) > 0)
				return true;

			return false;
		}
    }
}
