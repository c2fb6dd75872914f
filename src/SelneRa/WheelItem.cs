/*
 * Holds one sector's reward rule, its changeable weight and the reward built from the chosen item
 * ID, quantity, type and display data.
 */
using UnityEngine;
using SelneRa.Spinner.XML;

namespace SelneRa
{
	namespace UI
	{
		namespace Spinner
		{
			public class WheelItem
			{
				public XMLSpinRuleSet.Spin.RewardInfo RewardInfo;
				public float relativeProbability;

				private bool mIsOwnable;
				private SpinManager.Reward mReward;
				public SpinManager.Reward pSelectedReward
				{ get{ return mReward; } }

				#region Props

				public bool IsOwnable { get { return mIsOwnable; } }
				/// <summary>
				/// Items that cannot be owned are always awardable; ownable ones only when an item
				/// ID was found, so a null ID disables the sector.
				/// </summary>
				public bool pCanAward { get { return !IsOwnable || (!string.IsNullOrEmpty(mReward.ID)); } }

				#endregion

				/// <summary>
				/// Initializes a new instance of the <see cref="SelneRa.UI.Spinner.WheelItem"/> class.
				/// </summary>
				/// <param name="rewardId">Reward identifier.</param>
				/// <param name="realtiveProbability">Realtive probability.</param>
				/// <param name="rewardInfo">Rewards.</param>
				public WheelItem(string rewardId, float realtiveProbability, XMLSpinRuleSet.Spin.RewardInfo rewardInfo)
				{
					RewardInfo = rewardInfo;
					// Kept as a public field because the wheel rewrites it when weight is moved
					// between sectors.
					relativeProbability = realtiveProbability;
					mIsOwnable = RewardInfo.Ownable;
					mReward = new SpinManager.Reward(rewardId, RewardInfo.Quantity,
					                                 RewardInfo.Type, RewardInfo.DisplayInfo,
					                                 RewardInfo.DisplayIconBundle, RewardInfo._IconSize);
					
				}
			}
		}
	}
}
