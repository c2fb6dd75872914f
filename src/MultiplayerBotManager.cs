/*
 * Lazily created singleton that loads the bot configuration asset asynchronously and answers
 * queries against it. Init must be called first, and the data is only usable once the load
 * callback has stored it. Until then pIsReady is false and every getter returns zero, null or a
 * fixed fallback. Profile lookup chains from medal count to medal band, then to mode, then to
 * tournament stage.
 */
using UnityEngine;
using SelneRa;

using static SelneRa.EmojiData;

public class MultiplayerBotManager 
{
	/// <summary>
	/// Created on first access to pInstance and never reset.
	/// </summary>
	private static MultiplayerBotManager mInstance;
	private MultiplayerBotConfiguration mBotConfiguration;

	public static MultiplayerBotManager pInstance
	{
		get
		{
			if(mInstance == null)
			{
				mInstance = new MultiplayerBotManager();
			}
			return mInstance;
		}
	}

	/// <summary>
	/// False both before any instance exists and while the asset is still loading or after it
	/// failed to load.
	/// </summary>
	public static bool pIsReady
	{
		get
		{
			if(mInstance != null)
			{
				return mInstance.mBotConfiguration != null;
			}
			return false;
		}
	}

	/// <summary>
	/// The result arrives through OnConfigurationLoadEvent, so the configuration is not available
	/// when Init returns.
	/// </summary>
	public void Init()
	{
		ResourceManager.Load("multiplayerbots.unity3d/MultiplayerBotConfiguration", OnConfigurationLoadEvent,ResourceManager.ResourceType.Object,null,true);
	}

	public void DeInit()
	{

	}

	private void OnConfigurationLoadEvent(ResourceEvent inEvent,string inPath, object inObject, object inUserdata)
	{
		if(ResourceEvent.COMPLETE == inEvent)
		{
			// The logged flag is true when the loaded object is null.
			SelneRa.CGDebug.Log("OnConfigurationLoadEvent load event complete " + inPath + "\t Object :" + (inObject == null));
			// The as cast stores null if the loaded object is some other type, which leaves
			// pIsReady false.
			mBotConfiguration = inObject as MultiplayerBotConfiguration;
		}
		else if(ResourceEvent.ERROR == inEvent)
		{
			Debug.LogError("Failed to load the setting" + inPath);
		}
	}

	public int GetMinMedalOfBot()
	{
		if(mBotConfiguration == null)
		{
			Debug.LogError("Bot configuration is not found");
			return 0;
		}
		if(mBotConfiguration._BotConfiguration.Count == 0)
		{
			Debug.LogError("Bot configuration count is zero");
			return 0;
		}
		return mBotConfiguration._BotConfiguration[0]._Medals._Min;
	}

	public int GetMaxMedalOfBot()
	{
		if(mBotConfiguration == null)
		{
			Debug.LogError("Bot configuration is not found");
			return 0;
		}
		if(mBotConfiguration._BotConfiguration.Count == 0)
		{
			Debug.LogError("Bot configuration count is zero");
			return 0;
		}
		// Uses the last band's upper bound as the overall maximum.
		return mBotConfiguration._BotConfiguration[mBotConfiguration._BotConfiguration.Count-1]._Medals._Max;
	}

	public MultiplayerXPLevelBotConfiguration GetBotConfigForMedal(int botMedals)
	{
		if(mBotConfiguration == null)
		{
			Debug.LogError("Bot configuration is not found");
			return null;
		}
		MultiplayerXPLevelBotConfiguration returnConfiguration = null;
		// The band is assigned before its range is tested, so a medal count outside every band
		// returns the last band. With bands 0–10 and 11–20, a count of 5 gives the first band and
		// 25 gives the second. The result is null only when the list is empty.
		for(int i=0; i< mBotConfiguration._BotConfiguration.Count; i++)
		{
			returnConfiguration = mBotConfiguration._BotConfiguration[i];
			if((botMedals >= mBotConfiguration._BotConfiguration[i]._Medals._Min)
				&&(botMedals <= mBotConfiguration._BotConfiguration[i]._Medals._Max))
			{
				break;
			}
		}
		return returnConfiguration;		
	}

	public MultiplayerBotProfileConfiguration GetBotConfigForMode(StageManager.Mode mode, TournamentStages tournamentStage, int botMedals)
	{
		MultiplayerXPLevelBotConfiguration xpLevelConfig = GetBotConfigForMedal(botMedals);
		if(xpLevelConfig == null)
		{
			return null;
		}
		// Find returns the first mode entry that matches, or null if none does.
		MultiplayerTierBotConfiguration tierConfig = xpLevelConfig._Modes.Find((MultiplayerTierBotConfiguration tierconfig)=>{ return tierconfig._Mode == mode; });
		if(tierConfig == null)
		{
			return null;
		}
		// Returns null when this mode has no profile for the given stage.
		return tierConfig._BotProfiles.Find((MultiplayerBotProfileConfiguration botProfile)=>{ return tournamentStage == botProfile._Stage; });
	}

	/// <summary>
	/// Skips the medal lookup and uses the band it is given, which is dereferenced directly and so
	/// must not be null.
	/// </summary>
	public MultiplayerBotProfileConfiguration GetBotConfigForMode(StageManager.Mode mode, TournamentStages tournamentStage, MultiplayerXPLevelBotConfiguration botConfig)
	{
		MultiplayerTierBotConfiguration tierConfig = botConfig._Modes.Find((MultiplayerTierBotConfiguration tierconfig)=>{ return tierconfig._Mode == mode; });
		if(tierConfig == null)
		{
			return null;
		}
		return tierConfig._BotProfiles.Find((MultiplayerBotProfileConfiguration botProfile)=>{ return tournamentStage == botProfile._Stage; });
	}

	public float GetBotRematchDuration()
	{
		if(mBotConfiguration == null)
		{
			return 0;
		}
		// The float overload of Random.Range can return either bound.
		return Random.Range(mBotConfiguration._RematchAcceptingDuration._Min,mBotConfiguration._RematchAcceptingDuration._Max);
	}

	public int GetBotMaxRematchAllowed()
	{
		if(mBotConfiguration == null)
		{
			return 0;
		}
		// The int overload of Random.Range excludes _Max, so a range of 1 to 3 yields 1 or 2. When
		// _Min equals _Max it returns _Min.
		return Random.Range(mBotConfiguration._MaxRematchAllowed._Min,mBotConfiguration._MaxRematchAllowed._Max);
	}

	public string GetBotUUIDPrefix()
	{
		if(mBotConfiguration == null)
		{
			// Returns the same value as the field's default when no asset is loaded.
			return "SoccerHeroes-Bot";//This hardcoding as bot plugin is not load the bots configuration.
		}
		return mBotConfiguration._BotUUIDPrefix;
	}

	public int GetMinimumAvgScore(Stage tier)
	{
		if(mBotConfiguration == null)
		{
			return GameDataConfig.GetInt("BotMinAvgScore",500);
		}
		// The first entry matching the tier wins, and no match falls back to the same config value
		// as the unloaded case.
		for(int i=0; i< mBotConfiguration._MinScores.Length; i++)
		{
			if(mBotConfiguration._MinScores[i]._Tier == tier)
			{
				return mBotConfiguration._MinScores[i]._Score;
			}
		}
		return GameDataConfig.GetInt("BotMinAvgScore",500);
	}

	//Bots Reactions
	public MultiplayerBotEmojiData GetEmojiItemsFor(MultiplayerBotEmojiLoc placement)
	{
		if(mBotConfiguration == null)
		{
			return null;
		}
		// Returns null both when no entry has this placement and when the configuration is not
		// loaded.
		for(int i=0; i< mBotConfiguration._Emojis.Length; i++)
		{
			if(mBotConfiguration._Emojis[i]._Placement == placement)
			{
				return mBotConfiguration._Emojis[i];
			}
		}
		return null;
	}

	public FloatRange GetEmojisTimesGap()
	{
		if(mBotConfiguration == null)
		{
			// Before loading, the gap is 3 to 5.
			return new FloatRange(){_Min=3,_Max=5};
		}
		return mBotConfiguration._TimeGapBetweenEmojis;
	}

	public IntRange GetBotMedalRangeAroundPlayersAvgMedals()
	{
		if(mBotConfiguration == null)
		{
			// Before loading, the offset range is -5 to 5.
			return new IntRange(){_Min=-5,_Max=5};
		}
		return mBotConfiguration._BotMedalRangeAroundPlayersAvgMedals;
	}
}
