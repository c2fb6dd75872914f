/*
 * Queues reward bags and shows them one at a time, through a single scene instance that static
 * methods reach. Callers pass a rule key and bag ID, joined into a key such as "Normal_X", or a
 * ready reward list. The open-bag panel loads asynchronously, is filled with rewards and shown.
 * Its close event starts CheckForNextBagToOpen, which advances the queue held in mBags.
 * mIsBagShowing and mOpenBag together turn away new requests while a bag is pending or open. Bag
 * textures and materials come from an asset bundle loaded in Awake, and the public show methods
 * also send analytics events.
 */
using SelneRa.Gameplay.Achievements;
using SelneRa.SoccerHeroes.Gameplay;
using SelneRa.SoccerHeroes.Gameplay.Bag;
using SelneRa.SoccerHeroes.Gameplay.MedalSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelneRa.SoccerHeroes.UI.Bag
{
	/// <summary>
	/// One queued bag, a rule key plus a bag ID; the parameterless form serves as the placeholder
	/// ShowBags puts at the head of the queue.
	/// </summary>
	public class QueueOfBags
	{
		public string _RuleKey;
		public string _BagID;

		public QueueOfBags() { }
		public QueueOfBags(string inRuleKey, string inBagID)
		{
			_RuleKey = inRuleKey;
			_BagID = inBagID;
		}
	}

	public class UIBagController : MonoBehaviour
	{
		/// <summary>
		/// Panel instance created on the first successful load; it is reused while set and cleared
		/// when the panel reports it has closed.
		/// </summary>
		private UiRewardsBagScreen mOpenBag;
		private List<BagTextureInfo.TextureInfo> mBagTextureInfo = new List<BagTextureInfo.TextureInfo>();

		/// <summary>
		/// Set as soon as a panel load is requested, before the load completes, so repeated
		/// requests in the meantime are ignored.
		/// </summary>
		private bool mIsBagShowing;
		private List<QueueOfBags> mBags; // Queue of bags that need to be shown to the user.
		private int mCurrentBagIndex;
		private int mNumberOfBagsShown;

		/// <summary>
		/// Assigned in Start; every static member except pIsBagShowing dereferences it, so they
		/// need this component's Start to have run first.
		/// </summary>
		private static UIBagController mInstance;

		public static bool pIsBagShowing
		{
			get { return (mInstance != null) && mInstance.mIsBagShowing; }
		}

		public static int pQueueOfBagsLength 
		{ 
			get 
			{
				int count = 0;
				if (mInstance.mBags != null)
				{
					count = mInstance.mBags.Count;
				}
				return count; 
			}
		}

		private void Awake()
		{
			ResourceManager.Load("bagtextureinfo.unity3d", OnTextureInfoLoaded, ResourceManager.ResourceType.AssetBundle);
		}

		/// <summary>
		/// On success it replaces mBagTextureInfo with the asset's list; on failure the list stays
		/// empty, so every lookup falls back to a default texture or material.
		/// </summary>
		private void OnTextureInfoLoaded(ResourceEvent inEvent, string inURL, System.Object inObject, System.Object inUserData)
		{
			if (inEvent == ResourceEvent.COMPLETE)
			{
				try
				{
					AssetBundle bundle = inObject as AssetBundle;
					BagTextureInfo tempInfo = bundle.LoadAsset<BagTextureInfo>("BagTextureInfo");
					mBagTextureInfo = tempInfo._BagTextureInfo;
				}
				catch (Exception e)
				{
					CGDebug.LogError("Failed to load BagTextureInfo.asset, reason " + e.Message);
				}
			}
			else if (inEvent == ResourceEvent.FAILED)
			{
				CGDebug.LogError("Failed to load : " + inURL);
			}
		}

		//Saga reward bag, only shown if inLevel is greater than 0
		public static void ShowSagaBagForLeve(int inLevel)
		{
			ProtectedShowSagaBagForLevel(inLevel);
			RecordBagEvent(BagManager.GetBag("Normal", BagManager.GetSagaBagFor(inLevel)).ID, "saga_level");
		}

		public static void ShowTierBagForMode(int tier, GameType gameType)
		{
			ProtectedShowTierBag(tier, gameType);
			RecordBagEvent(UserData.pInstance.GetTierBagForMode(tier, gameType).ID, "tier_reward");
		}

		public static void ShowBagFor(string rule_key, string inBag, string inCollect_Type, int inAmount = 0)
		{
			ProtectedShowBagFor(GetFormattedKey(rule_key, inBag));
			RecordBagEvent(inBag, inCollect_Type, inAmount);
		}

		/// <summary>
		/// An amount above zero adds an amount parameter and also records that much hard currency
		/// as spent, tagged with the collect type.
		/// </summary>
		private static void RecordBagEvent(string inBagType, string inBag_Collect_Type, int inAmount = 0)
		{
			Dictionary<string, object> newParams = new Dictionary<string, object>();
			newParams.Add(CGAnalyticEventsData.pInstance._Bag_Collect_Type, inBag_Collect_Type);
			newParams.Add(CGAnalyticEventsData.pInstance._Bag_Type_Params, inBagType);
			if (inAmount > 0)
				newParams.Add(CGAnalyticEventsData.pInstance._Bag_Amount, inAmount);
			
			CGAnalyticsManager.SendCustomEvent (CGAnalyticEventsData.pInstance._BagEvent, newParams);
			
			if (inAmount > 0)
				CGAnalyticEventsData.pInstance.RecordCurrencySpentEvent(CurrencyType.HardCurrency, inAmount, "BagController-" + inBag_Collect_Type);
			CGGooglePlayAchievementManager.Instance.IncrementAchievement(19, 1);
		}

		public static void ShowBags(List<QueueOfBags> inBags, string inCollect_Type)
		{
			// While a bag is on screen, the new bags are queued behind it. Otherwise the list is
			// used in place and shrinks as each bag closes. It must be non-empty, or indexing the
			// first bag throws.
			if (mInstance.mIsBagShowing || mInstance.mOpenBag != null)
			{
				if (mInstance.mBags == null)
					mInstance.mBags = new List<QueueOfBags> { new QueueOfBags() };
				mInstance.mBags.AddRange(inBags);
			}
			else
			{
				mInstance.mBags = inBags;
				mInstance.mCurrentBagIndex = 0;
				// Only the head is shown here; the rest of the list follows one by one as each bag
				// closes.
				ProtectedShowBagFor(GetFormattedKey(mInstance.mBags[mInstance.mCurrentBagIndex]._RuleKey, mInstance.mBags[mInstance.mCurrentBagIndex]._BagID));
			}

			// Record Analytics Events.
			for (int index = 0; index < inBags.Count; ++index)
				RecordBagEvent(inBags[index]._BagID, inCollect_Type);
		}

		/// <summary>
		/// The rule key is not passed on; the rewards go straight to the panel, and no bag count or
		/// analytics event is recorded.
		/// </summary>
		public static void LoadAndShowBagForRewards(string rule_key, string inBagID, List<BagManager.Reward> inRewards)
		{
			BagRewardsInfo rewardInfo = new BagRewardsInfo(inBagID, inRewards);
			ShowOpenBagPanel(rewardInfo);
		}
		
		public static Texture GetBagTextureFor(string id)
		{
			Texture texture = null;
			BagTextureInfo.TextureInfo _texture_info = mInstance.mBagTextureInfo.Find(b => b.ID == id);
			if (_texture_info != null)
			{
				texture = _texture_info._BagTexture;
			}

			// A missing entry or texture is logged and replaced by an empty Texture, so callers
			// never get null.
			if (texture == null)
			{
				CGDebug.LogError("Texture for bag " + id + " is missing");
				texture = new Texture();
			}
			return texture;
		}

		public static Material Get3DBagMaterialFor(string id)
		{
			Material _bag_material = null;
			BagTextureInfo.TextureInfo _texture_info = mInstance.mBagTextureInfo.Find(b => b.ID == id);
			if (_texture_info != null)
			{
				_bag_material = _texture_info._BagMaterial;
			}
			// Falls back to a new material on the "Diffuse" shader instead of returning null.
			if(_bag_material == null)
			{
				CGDebug.LogError("Material for bag " + id + " is missing");
				_bag_material = new Material(Shader.Find("Diffuse"));
			}
			return _bag_material;
		}

		public static Material GetSaga3DBagMaterialFor(string id)
		{
			Material _saga_bag_material = null;
			BagTextureInfo.TextureInfo _texture_info = mInstance.mBagTextureInfo.Find(b => b.ID == id);
			if(_texture_info != null)
			{
				_saga_bag_material = _texture_info._SagaBagMaterial;
			}
			if(_saga_bag_material == null)
			{
				CGDebug.LogError("Material for bag " + id + " is missing");
				_saga_bag_material = new Material(Shader.Find("Diffuse"));
			}
			return _saga_bag_material;
		}

		private void Start()
		{
			mInstance = this;
		}

		/// <summary>
		/// Clears both gates before starting the coroutine so that the next queued bag passes
		/// ShowOpenBagPanel's check, and unsubscribes so that each shown panel triggers this
		/// handler only once.
		/// </summary>
		private static void HandleOnBagScreenClosed(string inBag)
		{
			mInstance.mOpenBag = null;
			mInstance.mIsBagShowing = false;
			mInstance.StartCoroutine(mInstance.CheckForNextBagToOpen());
			UiRewardsBagScreen.OnOpenBagPanelClosed -= HandleOnBagScreenClosed;
		}

		private static void ShowOpenBagPanel(string inKey)
		{
			// The cursor is shown even when a bag is already pending and the request is dropped.
			UiLoadingCursor.Show(true);
			if ((mInstance.mOpenBag == null) && (!mInstance.mIsBagShowing))
			{
				mInstance.mIsBagShowing = true;
				ResourceManager.Load("uiopenbag.unity3d/" + "Panel - BagTap",
									OnOpenBagPanelLoaded,
									ResourceManager.ResourceType.Object,
									inKey);
				// Counts requests rather than successful loads; the reward-list overload below
				// does not add to this count.
				mInstance.mNumberOfBagsShown++;
			}
		}

		private static void ShowOpenBagPanel(BagRewardsInfo inRewardInfo)
		{
			UiLoadingCursor.Show(true);
			if ((mInstance.mOpenBag == null) && (!mInstance.mIsBagShowing))
			{
				mInstance.mIsBagShowing = true;
				ResourceManager.Load("uiopenbag.unity3d/" + "Panel - BagTap",
									OnOpenBagPanelLoaded,
									ResourceManager.ResourceType.Object,
									inRewardInfo);
			}
		}

		private static void OnOpenBagPanelLoaded(ResourceEvent inEvent, string inUrl, System.Object inObject, System.Object inData)
		{
			if (inEvent.Equals(ResourceEvent.COMPLETE))
			{
				// A panel left from an earlier bag is reused instead of instantiated again.
				if (mInstance.mOpenBag == null)
				{
					mInstance.mOpenBag = Utilities.Instantiate<UiRewardsBagScreen>(inObject, 
																					"Panel - BagTap", 
																					Singleton<GuiManager>.Instance._Root.transform);
				}
				
				List<BagManager.Reward> rewards = new List<BagManager.Reward>();
				// The user data is a joined key from the string overload or a BagRewardsInfo from
				// the reward-list overload. For "Normal_B1", the rule key is "Normal" and the bag
				// is "B1", so neither part may contain an underscore.
				if(inData.GetType() == typeof(string))
				{
					string splitString = inData.ToString();
					string[] splitData = splitString.Split('_');
					string rule_key = splitData[0];
					string bag = splitData[1];
					// ENERGY rewards are excluded until the player's total medals reach the
					// quantity that unlocks the "Career" mode.
					string[] exceptRewardItems = (UserData.pInstance.TotalMedals >=  MedalSystemManager.GetRequiredQuantityToUnlockGameMode("Career") )? new string[] { }:
													new string[] { "ENERGY" };
					
					rewards = BagManager.GetRewardsFor(rule_key, bag, exceptRewardItems);

					mInstance.mOpenBag.UpdateRewardsListForBag(rewards, bag);
				}
				else if(inData.GetType() == typeof(BagRewardsInfo))
				{
					BagRewardsInfo info = (BagRewardsInfo)inData;
					mInstance.mOpenBag.UpdateRewardsListForBag(info._Rewards, info.ID);
				}

				mInstance.mOpenBag.ShowBagScreen();
				// This subscription pairs with the unsubscribe in HandleOnBagScreenClosed.
				UiRewardsBagScreen.OnOpenBagPanelClosed += HandleOnBagScreenClosed;
			}
			else if (inEvent == ResourceEvent.FAILED || inEvent == ResourceEvent.ERROR)
			{
				// Resetting the flag lets a later request try again; mOpenBag is untouched, so a
				// queued bag is not advanced here.
				mInstance.mIsBagShowing = false;
				UiLoadingCursor.Show(false);
			}
		}

		// Display the open bag.
		protected static void ProtectedShowBagFor(string inKey)
		{
			// Dont show it if bag is already shown.
			if (mInstance.mOpenBag == null)
				ShowOpenBagPanel(inKey);
		}

		protected static void ProtectedShowSagaBagForLevel(int inLevel)
		{
			if ((inLevel) > 0)
			{
				ProtectedShowBagFor(GetFormattedKey("Normal", BagManager.GetBag("Normal", BagManager.GetSagaBagFor(inLevel)).ID));
			}
			else
			{
				CGDebug.LogError("[UIBagController] -> ERROR!!!, Cant fetch bag for imaginary level " + inLevel);
			}
		}

		protected static void ProtectedShowTierBag(int inTier, GameType gameType)
		{
			ProtectedShowBagFor(GetFormattedKey("Normal", UserData.pInstance.GetTierBagForMode(inTier, gameType).ID));
		}

		private static string GetFormattedKey(string inRuleKey, string inBagID)
		{
			return inRuleKey + "_" + inBagID;
		}

		/// <summary>
		/// Waits two frames so the closing panel finishes, then drops the closed bag at the head
		/// and shows the next one. When none are left it nulls the queue, so ShowBags starts fresh.
		/// </summary>
		private IEnumerator CheckForNextBagToOpen()
		{
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			if (mInstance.mBags != null && mInstance.mBags.Count > 0)
			{
				mInstance.mBags.RemoveAt(0);
				if (mInstance.mBags.Count > 0)
				{
					ProtectedShowBagFor(GetFormattedKey(mInstance.mBags[0]._RuleKey, mInstance.mBags[0]._BagID));
				}
				else
				{
					mInstance.mBags = null;
				}
			}
		}

		public static int GetNumberOfBagsOpened()
		{
			return mInstance.mNumberOfBagsShown;
		}
		
		[Serializable]
		public class BagRewardsInfo
		{
			public string ID;
			public List<BagManager.Reward> _Rewards;

			public BagRewardsInfo(){}

			public BagRewardsInfo(string Id, List<BagManager.Reward> inRewards)
			{
				ID = Id;
				// Copies the list so later changes to the caller's list do not alter the rewards
				// shown.
				_Rewards = new List<SoccerHeroes.Gameplay.Bag.BagManager.Reward>(inRewards);
			}
		}
	}
}
