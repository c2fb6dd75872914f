/*
 * Displays one booster in the purchase grid: its icon, localized upper-case name, the count owned
 * according to BoosterManager and, for the combo booster, its stat bonus. UpdateTemplate stores
 * the rule set so RefreshCharges can re-read the count later without being passed it.
 */
using UnityEngine;
using SelneRa;
using SelneRa.SoccerHeroes.Gameplay.Booster;

public class PurchaseBoosterTemplate : MonoBehaviour
{
    /// <summary>
    /// Inspector Variables
    /// </summary>
    public UISprite _BoosterIcon;
    public UILabel _BoosterName;
    public UILabel _NumberOfBoosters;
    public UILabel _SupportingText;

    private BoosterRuleSet mDetail;

    public void UpdateTemplate(BoosterRuleSet inDetail)
    {
        mDetail = inDetail;
        _BoosterIcon.spriteName = inDetail._Key;
        _BoosterName.text = Localization.Get(inDetail._Type.ToString()).ToUpper();
        UpdateCharges(inDetail);
    }

    public void UpdateCharges(BoosterRuleSet inDetail)
    {
        int current_count = BoosterManager.GetQuantityForItem(inDetail._Type);
        if (current_count > 0)
        {
            _NumberOfBoosters.text = "x " + current_count;
        }
        // At zero the count's parent is hidden and the label keeps its old text. A count of 2
        // shows "x 2".
        _NumberOfBoosters.transform.parent.gameObject.SetActive(current_count > 0);

        // if combo booster, show the % info
        if (inDetail._Type == PowerupType.ComboBooster)
        {
            // For example, 15 shows "+15%". The text is only ever activated here, never hidden.
            _SupportingText.text = "+" + inDetail._PercentageIncreaseInStat + "%";
            _SupportingText.gameObject.SetActive(true);
        }
    }

    public void RefreshCharges()
    {
        // Calling this before UpdateTemplate logs an error and changes nothing.
        if (mDetail == null)
        {
            CGDebug.LogError("Couldn't refresh charges because booster detail is null", CGDebug.Mask.None, CGDebug.Priority.High);
            return;
        }
        
        int current_count = BoosterManager.GetQuantityForItem(mDetail._Type);
        if (current_count > 0)
        {
            _NumberOfBoosters.text = "x " + current_count;
        }
        _NumberOfBoosters.transform.parent.gameObject.SetActive(current_count > 0);
    }
}
