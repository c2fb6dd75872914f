/*
 * Adds the reward bag texture, chosen by reward type, to the shared promotion panel.
 */
using UnityEngine;

public class UiLeaguePromotion : UiLeaguePromotionBase
{
    public UITexture _Bag;

    #region PUBLIC_METHODS

    public override void UpdateInfo(ServerAwards reward)
    {
        base.UpdateInfo(reward);
        _Bag.mainTexture = SelneRa.SoccerHeroes.UI.Bag.UIBagController.GetBagTextureFor(reward.rewardsType);
    }
    #endregion
}
