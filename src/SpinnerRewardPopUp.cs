/*
 * Popup that shows a spin reward and grants it. ShowRewards hides both reward widgets, fills the
 * ball widget for BALL rewards or the general one otherwise, then activates the popup. The award
 * happens only in OnOkayClicked, using the spin panel's selected win item and the current spin's
 * cost, and the spin flow is closed after it.
 */
using UnityEngine;
using SelneRa;
using SelneRa.SoccerHeroes.Gameplay.Ball;
using SelneRa.UI;
using System;

public class SpinnerRewardPopUp : GuiPanel 
{
    public UILabel _Name;    
    public CGWidget _GeneralReward;
    public CGWidget _BallReward;
    public UIProgressBar _Curl;
    public UIProgressBar _Speed;
    public UIProgressBar _Accuracy;
    public UISpinPanel _SpinPanel;

    public UILabel _CurlValue;
    public UILabel _SpeedValue;
    public UILabel _AccuracyValue;
    private string mBundlePath;

    public void ShowRewards(SelneRa.SpinManager.Reward reward)
    {
        _GeneralReward.gameObject.SetActive(false);
        _BallReward.gameObject.SetActive(false);

        switch (reward.Type)
        {
            case SpinManager.REWARDTYPE_BALL:
                BallData data = BallSystemManager.GetDataFor(reward.ID);
                string[] values = new string[3];
                float[] normalizedValues = new float[3];
                if (data != null)
                {
                    // Same scaling as UIPreviewController: curl and accuracy over 100, speed over
                    // 300. Missing ball data leaves null labels, empty bars and an empty name.
                    normalizedValues[0] =  data._CurlAmount / 100f;
                    values[0] = data._CurlAmount.ToString();
                    normalizedValues[1] = data._SpeedFactor / 300f;
                    values[1] = data._SpeedFactor.ToString();
                    normalizedValues[2] = data._Accuracy / 100f;
                    values[2] = data._Accuracy.ToString();
                }
                _BallReward.gameObject.SetActive(true);
                BallReward(reward, values, normalizedValues, data != null ? data.name : string.Empty);
                break;
            default:
                _GeneralReward.gameObject.SetActive(true);
                GenaralReward(reward);
                break;
        }

        gameObject.SetActive(true);
    }

    private void GenaralReward(SelneRa.SpinManager.Reward rewards, params object[] optionalParams)
    {
        // The format follows the win item's selected reward type, not the reward passed in. CASH
        // or GOLD gives the quantity then the type, e.g. 500 followed by the localised "cash"
        // text; any other type gives the localised info then the type.
        if (_SpinPanel.pWinItem.pSelectedReward.Type == SpinManager.REWARDTYPE_CASH ||
            _SpinPanel.pWinItem.pSelectedReward.Type == SpinManager.REWARDTYPE_GOLD) 
        {          
            _GeneralReward.SetText(rewards.Quantity.ToString() + " " + Localization.Get(rewards.Type.ToLower()),true);
        }
        else 
        {
            _GeneralReward.SetText(Localization.Get(rewards.Info.ToLower()) + " " + Localization.Get(rewards.Type.ToLower()),true);
        }

        // The icon path is used as given, without the ID appended as in BallReward.
        _GeneralReward.SetTextureFromBundle(rewards.IconBundlePath);

        _GeneralReward._Texture.height = rewards.IconSize.Height;
        _GeneralReward._Texture.width = rewards.IconSize.Width;
    }

    private void BallReward(SelneRa.SpinManager.Reward reward, string[] formattedValues, float[] normalizedValues, string articleName)
    {
        mBundlePath = reward.IconBundlePath;
        // A path with no '/' gets the reward ID appended, so bundle "balls" with ID "b1" gives
        // "balls/b1".
        if (mBundlePath.Split('/').Length == 1)
        {
            mBundlePath = mBundlePath + "/" + reward.ID;
        }
        _Curl.value = normalizedValues[0];
        _Speed.value = normalizedValues[1];
        _Accuracy.value = normalizedValues[2];

        _Name.text = articleName;
        _CurlValue.text = formattedValues[0];
        _SpeedValue.text = formattedValues[1];
        _AccuracyValue.text = formattedValues[2];

        _BallReward.SetText(Localization.Get(reward.Info.ToLower()) + " " + Localization.Get(reward.Type.ToLower()), true);
        _BallReward.SetTextureFromBundle(mBundlePath);
        
        _BallReward._Texture.height = reward.IconSize.Height;
        _BallReward._Texture.width = reward.IconSize.Width;
    }

    public void OnOkayClicked()
    {
        // The reward is granted here, before OnRewardPopClosed marks the spin done.
        SpinManager.Award(_SpinPanel.pWinItem.pSelectedReward, _SpinPanel.Spin._Cost);
        _SpinPanel.OnRewardPopClosed();
    }


}
