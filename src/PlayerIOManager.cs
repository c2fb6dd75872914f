using System;
using System.Collections.Generic;
using SelneRa;
using UnityEngine;

/// <summary>
/// The game's client of its backend. The backend runs in this process: the player's records live in
/// UserData (saved with it), career results are worked out by OfflineServerCalculations, blitz runs
/// by OfflineBlitzServer, and energy is kept by EnergyManager. Made on first use if the scene holds
/// none.
/// </summary>
public class PlayerIOManager : Singleton<PlayerIOManager>
{
	private static readonly OfflineBlitzServer mBlitzServer = new OfflineBlitzServer();
	private static string mDatabaseOwner;

	public static new PlayerIOManager Instance
	{
		get
		{
			PlayerIOManager instance = Singleton<PlayerIOManager>.Instance;
			if (instance == null)
			{
				GameObject go = new GameObject("PlayerIOManager");
				instance = go.AddComponent<PlayerIOManager>();
			}
			return instance;
		}
	}

	/// <summary>
	/// The signed-in player's data.
	/// </summary>
	public static UserData UserData
	{
		get { return global::UserData.pInstance; }
	}

	/// <summary>
	/// The state machine of the running level.
	/// </summary>
	public DalvarenFSM fsm
	{
		get { return DalvarenFSM.pInstance; }
	}

	private void Awake()
	{
		RegisterSingleton(this);
	}

	/// <summary>
	/// Points the database at the data of the player now signed in (after a login or a sync).
	/// </summary>
	public void SetDatabase()
	{
		mDatabaseOwner = global::UserData.GetPlayerID();
		CGDebug.Log("PlayerIOManager: database set for player " + mDatabaseOwner);
	}

	public static class Database
	{
		/// <summary>
		/// The player's career results, one entry per played match.
		/// </summary>
		public static MatchInfo[] GetStageData()
		{
			UserData user = global::UserData.pInstance;
			if (user == null || user.pCareerProgress == null)
			{
				return new MatchInfo[0];
			}
			return user.pCareerProgress.ToArray();
		}

		public static void GetBlitzData(Action<BlitzData> inCallback)
		{
			if (inCallback != null)
			{
				mBlitzServer.GetBlitzdData(inCallback);
			}
		}
	}

	public static class BlitzServer
	{
		public static void MatchFinish(Action<bool, List<PostBlitzUserData>> inCallback, MatchScoreRecord inRecord)
		{
			mBlitzServer.MatchFinish(inCallback, inRecord);
		}
	}

	public static class Energy
	{
		public static int _BaseMaxEnergy
		{
			set
			{
				EnergyManager manager = GetManager();
				if (manager != null)
				{
					manager._BaseMaxEnergy = value;
				}
			}
		}

		public static int _RecoveryEnergyDuration
		{
			set
			{
				EnergyManager manager = GetManager();
				if (manager != null)
				{
					manager._RecoveryEnergyDuration = value;
				}
			}
		}

		public static bool IsHaveEnergy(int inCount)
		{
			EnergyManager manager = GetManager();
			return manager != null && manager.IsHaveEnergy(inCount);
		}

		public static void LostEnergy(int inCount)
		{
			EnergyManager manager = GetManager();
			if (manager != null)
			{
				manager.LostEnergy(inCount);
			}
		}

		public static void AddEnergy(int inCount)
		{
			AddEnergy(inCount, true, true);
		}

		public static void AddEnergy(int inCount, bool inClamp, bool inSave)
		{
			EnergyManager manager = GetManager();
			if (manager != null)
			{
				manager.AddEnergy(inCount, inClamp, inSave);
			}
		}

		private static EnergyManager GetManager()
		{
			EnergyManager manager = EnergyManager.GetInstance();
			if (manager == null)
			{
				CGDebug.LogWarning("PlayerIOManager: no EnergyManager in the scene.");
			}
			return manager;
		}
	}
}
