/*
 * One reward slot inside a reward set. SalePromoPanel finds the slot by _Index and asks it for the
 * object prepared for a given reward type.
 */
using UnityEngine;

namespace SelneRa.Promotion.Sale
{
    /// <summary>
    /// The SaleItemMappings, maps all the prefabs locally to reward type.
    /// </summary>
    public class SaleItemMappings : MonoBehaviour
    {

        /// <summary>
        /// The index.
        /// </summary>
        public int _Index;

        /// <summary>
        /// The Sale Item Mappings.
        /// </summary>
        public SaleItemMapping[] _Mappings;

        /// <summary>
        /// Gets the object by reward type.
        /// </summary>
        /// <returns>The object by reward type.</returns>
        /// <param name="rewardType">Reward type.</param>
        public GameObject GetObjectByRewardType(SalePromoItemData.SaleRewardType rewardType)
        {
            // A linear search that returns the first mapping with the requested type. If none
            // matches, it logs an error and returns null.
            for (int i = 0; i < _Mappings.Length; i++)
            {
                if (_Mappings[i]._RewardType == rewardType)
                {
                    return _Mappings[i]._Object;
                }
            }

            Debug.LogError("Object not found for " + rewardType);
            return null;
        }
    }
}
