using System;
using UnityEngine;

namespace SelneRa.Promotion.Sale
{
    /// <summary>
    /// The Sale Item mapping, maps the reward to the reward type, this is how
    /// it works - We have currently 3 types of SalePacks - 1 Item Pack, 2 Item Pack and 3 Item Pack, for Example
    /// 1 Item pack will have has gold as the element and will have Reward count as 1000, and mapping that to prefab will load whatever prefab has to be loaded.
    /// This allows us to design and icon for each type of reward.
    /// </summary>
    [Serializable]
	public class SaleItemMapping {

        /// <summary>
        /// The game object representing the reward.
        /// </summary>
        public GameObject _Object;


        /// <summary>
        /// The mapping of reward to the reward type.
        /// </summary>
        public SalePromoItemData.SaleRewardType _RewardType = SalePromoItemData.SaleRewardType.AvatarItems;
	}
}
