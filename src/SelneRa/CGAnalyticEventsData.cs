/*
 * Holds the names of analytics events and parameters as public instance fields on one lazily
 * created object. Callers read the names from pInstance. RecordCurrencySpentEvent is the only
 * place here that sends one, using _CurrencySpentEvent and its own fixed parameter keys. Because
 * the fields are not constants, a value changed on pInstance changes every later report that reads
 * it.
 */
using System.Collections.Generic;

namespace SelneRa
{
	/// <summary>
	/// Names of the analytics events, funnels and parameters the game reports. Names with {0}
	/// are formats filled with a level or match number.
	/// </summary>
	public class CGAnalyticEventsData
	{
		private static CGAnalyticEventsData mInstance;

		/// <summary>
		/// The object is created on first access and then reused. It is a plain class, so it needs
		/// no scene object.
		/// </summary>
		public static CGAnalyticEventsData pInstance
		{
			get
			{
				if (mInstance == null)
				{
					mInstance = new CGAnalyticEventsData();
				}
				return mInstance;
			}
		}

		/// <summary>
		/// RecordCurrencySpentEvent reads this field, so changing its value renames the event sent.
		/// </summary>
		public string _CurrencySpentEvent = "currency_spent";

		/// <summary>
		/// Each field pairs a member name with the string that is sent. Renaming a field breaks its
		/// callers but leaves the reported name unchanged. Editing the value changes the reported
		/// name.
		/// </summary>
		public string _AdRewardTypeParam = "ad_reward_type_param";
		public string _AdTypeParam = "ad_type_param";
		public string _AdsEvent = "ads_event";
		public string _AdsWatchedForSaga = "ads_watched_for_saga";
		public string _AttemptNumber = "attempt_number";
		public string _AvatarSelection = "avatar_selection";
		public string _AverageScore_Params = "average_score_params";
		public string _BagAllItemsCollected = "bag_all_items_collected";
		public string _BagBallCollect = "bag_ball_collect";
		public string _BagCollected_Event = "bag_collected_event";
		public string _BagEvent = "bag_event";
		public string _BagHostPopupDisplay = "bag_host_popup_display";
		public string _BagItemCollected = "bag_item_collected";
		public string _BagOpenNowTap = "bag_open_now_tap";
		public string _BagProgressComplete = "bag_progress_complete";
		public string _BagProgression = "bag_progression";
		public string _BagSlotHighlight = "bag_slot_highlight";
		public string _Bag_Amount = "bag_amount";
		public string _Bag_Collect_Type = "bag_collect_type";
		public string _Bag_Type_Params = "bag_type_params";
		public string _BallCountsKey = "ball_counts_key";
		public string _BallEvent = "ball_event";
		public string _BallName = "ball_name";
		public string _BallTypeKey = "ball_type_key";
		public string _Ball_Currency_Spent = "ball_currency_spent";
		public string _Ball_Currency_Type = "ball_currency_type";
		public string _Ball_Purchase_Location = "ball_purchase_location";
		public string _BallunlockEvent = "ballunlock_event";
		public string _BoosterCost = "booster_cost";
		public string _BoosterCostType = "booster_cost_type";
		public string _BoosterID = "booster_id";
		public string _BoosterUseEvent = "booster_use_event";
		public string _Bot_Won_Params = "bot_won_params";
		public string _BotsCount_Params = "bots_count_params";
		public string _CashRewardKey = "cash_reward_key";
		public string _Cash_Reward_Params = "cash_reward_params";
		/// <summary>
		/// A single placeholder is expected. For example, formatting with 3 gives
		/// "climax_complete_3".
		/// </summary>
		public string _ClimaxComplete = "climax_complete_{0}";
		public string _CoinsRewardKey = "coins_reward_key";
		public string _DailyRewardDayParam = "daily_reward_day_param";
		public string _DailyRewardEvent = "daily_reward_event";
		public string _DailyRewardOfferWallEvent = "daily_reward_offer_wall_event";
		public string _DailyRewardTypeParam = "daily_reward_type_param";
		public string _DailyRewardValue = "daily_reward_value";
		/// <summary>
		/// Formats with one placeholder here and below turn into a separate event name for each
		/// level or match number.
		/// </summary>
		public string _EndLevelOpen = "end_level_open_{0}";
		public string _ExtraKicksKey = "extra_kicks_key";
		public string _ExtraKicskAdKey = "extra_kicsk_ad_key";
		public string _ExtraTimeAdKey = "extra_time_ad_key";
		public string _ExtraTimeKey = "extra_time_key";
		public string _First2MatchesEvent = "first2_matches_event";
		public string _FirstMatchMaking = "first_match_making";
		public string _FreeCashEarnedEvent = "free_cash_earned_event";
		public string _FriendRequestInvite_Params = "friend_request_invite_params";
		public string _FriendRequestViaBuddyCode_Event = "friend_request_via_buddy_code_event";
		public string _GameMode_Params = "game_mode_params";
		public string _GameProgressFunnel = "game_progress_funnel";
		public string _GameType_Params = "game_type_params";
		public string _InitialLoading = "initial_loading";
		public string _InitialLoadingComplete = "initial_loading_complete";
		public string _KicksAddedKey = "kicks_added_key";
		public string _KicksLeftKey = "kicks_left_key";
		public string _LevelClickPlay = "level_click_play_{0}";
		public string _LevelComplete = "level_complete_{0}";
		public string _LevelIDKey = "level_idkey";
		public string _LevelSuccess = "level_success";
		public string _LevelTaskComplete = "level_task_complete_{0}";
		/// <summary>
		/// Two arguments are needed. For example, 4 and 2 give "level_tutorial_4_2". string.Format
		/// with only one argument throws a FormatException.
		/// </summary>
		public string _LevelTutorial = "level_tutorial_{0}_{1}";
		public string _LoadingMainScene = "loading_main_scene";
		public string _Locker_Back = "locker_back";
		public string _MatchCountDownDone = "match_count_down_done_{0}";
		public string _MatchMakingComplete = "match_making_complete_{0}";
		public string _MatchMakingStarts = "match_making_starts_{0}";
		/// <summary>
		/// This is a parameter name rather than an event name, yet it also carries a number.
		/// </summary>
		public string _MatchNumberParam = "match_number_param_{0}";
		public string _MatchPlayerParam = "match_player_param";
		public string _MatchResultCutscene = "match_result_cutscene_{0}";
		public string _MatchResultKitty = "match_result_kitty_{0}";
		/// <summary>
		/// Two arguments are needed, like _LevelTutorial.
		/// </summary>
		public string _MatchTimerOver = "match_timer_over_{0}_{1}";
		public string _Matches_Played_Event = "matches_played_event";
		public string _MaxScore_Params = "max_score_params";
		public string _MedalCount_Params = "medal_count_params";
		public string _MedalsEarned_Event = "medals_earned_event";
		public string _Player_Won_Params = "player_won_params";
		public string _PlayersType_Params = "players_type_params";
		public string _ProductConfigReady = "product_config_ready";
		public string _RealMatchEvent = "real_match_event";
		public string _RealMatchModeParam = "real_match_mode_param";
		public string _RealMatchStatusParam = "real_match_status_param";
		public string _ResourceManagerReady = "resource_manager_ready";
		public string _SOBagPurchased = "sobag_purchased";
		public string _SOCashPurchased = "socash_purchased";
		public string _SOGoldSpent = "sogold_spent";
		public string _ScoreKey = "score_key";
		public string _SlotBagEventType = "slot_bag_event_type";
		public string _SlotBagsEvent = "slot_bags_event";
		public string _SoftPurchaseEvent = "soft_purchase_event";
		public string _SpecialOfferEvent = "special_offer_event";
		public string _StageType_Params = "stage_type_params";
		public string _TierOneSelect = "tier_one_select";
		public string _Tier_Selected_Params = "tier_selected_params";
		public string _TimerAddedKey = "timer_added_key";
		public string _TimerLeftKey = "timer_left_key";
		public string _TotalCashBet_Params = "total_cash_bet_params";
		/// <summary>
		/// The started and completed names share the same step number, so a step's start and end
		/// can be paired.
		/// </summary>
		public string _TutorialStepCompleted = "tutorial_step_completed_{0}";
		public string _TutorialStepStarted = "tutorial_step_started_{0}";

		/// <summary>
		/// Reports currency the player spent, with its kind, amount and where it was spent.
		/// </summary>
		public void RecordCurrencySpentEvent(CurrencyType inType, double inAmount, string inLocation)
		{
			// A new dictionary is built on each call, and its three distinct keys never collide on
			// Add.
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			// The keys are literals, not fields of this class. The enum's ToString sends the
			// member name, for example "HardCurrency".
			parameters.Add("currencyType", inType.ToString());
			// The amount is stored as a boxed double.
			parameters.Add("amount", inAmount);
			parameters.Add("location", inLocation);
			// The name sent is read from the field at call time.
			CGAnalyticsManager.SendCustomEvent(_CurrencySpentEvent, parameters);
		}
	}
}
