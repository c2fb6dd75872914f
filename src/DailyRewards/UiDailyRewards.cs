/*
 * Drives a panel that shows a row of daily reward slots and two timed special offers: a
 * cash-for-gold deal and a discounted bag. It also holds free cash, video ad and offer wall
 * buttons. Awake subscribes to the rewards manager's timer, and OnShown fills each day slot,
 * decides whether the claim button shows, then creates or reloads the offers and refreshes their
 * widgets. Offer state is kept in PlayerPrefs as expiry times and purchase flags, and day progress
 * is read from UserData keys that start with DR. Update turns the stored expiry times into
 * per-second countdowns, and each purchase, claim or free-cash click writes its keys before
 * re-running the setters so the widgets match the new state.
 */
using UnityEngine;
using SelneRa;
using System;
using System.Collections.Generic;
using SelneRa.SoccerHeroes.XML;
using SelneRa.SoccerHeroes.UI.Bag;
using SelneRa.SoccerHeroes.Gameplay.Bag;
using static SelneRa.SoccerHeroes.XML.Bag.ProbabilityRule.Rule.Declaration;

namespace DailyRewards
{
    public class UiDailyRewards : GuiPanel
    {
        /// <summary>
        /// Widget references for one day slot. Entries in _DailyRewardItems line up by index with
        /// the manager's DailyRewards list, so slot i shows reward i.
        /// </summary>
        [Serializable]
        public class DailyRewardItems
        {
            public CGWidget _IconItem;
            public UILabel _ValueItem;
            public UILabel _DayItem;
            public GameObject _CollectedItem;
            public GameObject _CurrentRewardItem;
            public ParticleSystem _CashParticleGameObject;
            public ParticleSystem _GoldParticleGameObject;
            public UIProgressBar _ProgressBar;
            public Anim3D _OrangeDot;
            public Anim3D _GreenDot;
        }

        /// <summary>
        /// One entry per day slot, in day order. OnShown fills only as many entries as the manager
        /// has rewards, so extra entries keep their prefab state.
        /// </summary>
        public List<DailyRewardItems> _DailyRewardItems;
        public CGWidget _NextRewardTimerLabel;

        public CGWidget _BaseValueWidget;
        public CGWidget _OfferValueWidget;
        public CGWidget _MultiplierValueWidget;
        public CGWidget _GoldWidget;
        public CGWidget _CooldownWidget;

        public CGWidget _FreeCashBtn;
        public CGWidget _CashVideoAdBtn;
        public CGWidget _GoldVideoAdBtn;
        public CGWidget _GoldWithOfferBtn;

        public UITable _FreeRewardsTable;
        public CGWidget _SpecialBagOfferHeader;
        public CGWidget _SpecialBagWidget;
        public CGWidget _SpecialBagOfferPrice;
        public CGWidget _SpecialBagOfferCooldown;
        public CGWidget _CashIcon;
        public Anim3D _Claim;

        public UICenterOnChild _DailyRewardsCenterOnChild;
        public UICenterOnChild _SpecialOffersCenterOnChild;
        public CGWidget _SplOfferCash;
        public CGWidget _SplOfferBag;
        public UIButton _SplOfferLeft;
        public UIButton _SplOfferRight;
        public UIToggle _SplRewardsTab;
        public UILabel _SplOffersCount;

        /// <summary>
        /// Set only by SetData. ClaimReward reads it, and while it is null a claim grants nothing
        /// but still updates the day keys and the manager.
        /// </summary>
        private DailyRewardsData mRewardData;
        /// <summary>
        /// Seconds left on the cash offer window, taken from the stored SOServerOffer time minus
        /// server time, then lowered by one each second in Update.
        /// </summary>
        private long mSpecialOfferTimeRemaining;
        /// <summary>
        /// Seconds left on the bag offer window, worked out from SOBServerOffer in the same way as
        /// the cash offer.
        /// </summary>
        private long mSpecialBagOfferTimeRemaining;
        /// <summary>
        /// Seconds until free cash can be taken again, from SOFreeCashOffer. While it is positive,
        /// the free cash button is disabled and shows this countdown.
        /// </summary>
        private long mFreeCashTimer;

        /// <summary>
        /// Adds up frame time so the countdowns in Update step once per full second rather than
        /// once per frame.
        /// </summary>
        private float mElapsedTime;
        /// <summary>
        /// Day slot picked by SetReward as the current one. ShowParticles plays that slot's cash or
        /// gold effect.
        /// </summary>
        private int mCurrentParticleIndex;
        /// <summary>
        /// True when the current slot's reward is still waiting to be claimed. ShowParticles turns
        /// the particle objects on or off to match it.
        /// </summary>
        private bool mShowParticles;
        /// <summary>
        /// Remembers which video reward was asked for, so the ad callbacks later grant the matching
        /// currency.
        /// </summary>
        private VideoRewardTypes mRewardVideoType;
        /// <summary>
        /// Bag subtype saved by ClaimReward for the delayed Showbag call.
        /// </summary>
        private string mBagName = string.Empty;
        /// <summary>
        /// Countdown in seconds before the offer cards switch on their own. Any negative value
        /// means auto-switching is off, and the purchase handlers set it to -1.
        /// </summary>
        private float mSplOfferAnimDuration = -1;

        /// <summary>
        /// Static so other code can ask whether the panel is open through pIsShown without holding
        /// a reference. It is set in Awake and cleared once the close tween ends.
        /// </summary>
        private static bool mIsShown = false;
        public static bool pIsShown { get { return mIsShown; } }

        protected override void Awake()
        {
            // The panel subscribes to the manager's timer here, so HandleOnUpdateTimer starts
            // getting per-tick remaining seconds from the moment the panel exists.
            base.Awake();

            DailyRewardsManager.pInstance.OnTimerUpdated += HandleOnUpdateTimer;

            mIsShown = true;
            SetFreeCashText();
            // Keeps the left and right arrows in step with whichever offer card is centred.
            // ChangeSplOfferCenteredItem depends on that arrow state.
            _SpecialOffersCenterOnChild.onCenter += OnSpecialOfferCentered;
        }

        /// <summary>
        /// Fills the button texts from configured amounts. The gold video button shows the Cash
        /// video reward and the cash video button shows the Coins video reward, which matches how
        /// OnCollectRewards grants them.
        /// </summary>
        private void SetFreeCashText()
        {
            if (_FreeCashBtn)
            {
                _FreeCashBtn.SetText(DailyRewardsManager.pInstance.pDailyRewardsData._FreeCashValue.ToString(), true);
            }

            _CashVideoAdBtn.SetText(CGAdManager.GetRewardValueForType(VideoRewardTypes.Coins).ToString(), true);
            _GoldVideoAdBtn.SetText(CGAdManager.GetRewardValueForType(VideoRewardTypes.Cash).ToString(), true);
            // The offer wall button is shown only when the rewards data enables it. The table is
            // repositioned afterwards so the visible buttons pack together.
            _GoldWithOfferBtn.gameObject.SetActive(DailyRewardsManager.pInstance.pDailyRewardsData._OfferWallEnabled);
            _FreeRewardsTable.Reposition();
        }

        private void SetTitleText()
        {

        }

        /// <summary>
        /// Stores the data used by ClaimReward and shows the panel. The slot contents themselves
        /// are built later in OnShown from the manager's own data.
        /// </summary>
        public void SetData(DailyRewardsData inData, bool inDailyRewards)
        {
            mRewardData = inData;

            SetTitleText();

            Show(true);
        }

        /// <summary>
        /// Reads the stored expiry times to set the three countdowns, and rolls new offers when
        /// needed. A missing SOPurchased or SOBPurchased key counts as expired, so the first visit
        /// always tries to create both offers. An offer whose window has run out gets its purchase
        /// flag reset to 0 and is created again. A stored time that fails to parse is only logged,
        /// leaving the offer as it is.
        /// </summary>
        private void SetOfferData(DailyRewardsData inData)
        {
            bool isOfferExpired = false;
            if (!PlayerPrefs.HasKey("SOPurchased"))
            {
                isOfferExpired = true;
            }
            else
            {
                string timerStr = PlayerPrefs.GetString("SOServerOffer", string.Empty);
                if (!string.IsNullOrEmpty(timerStr))
                {
                    DateTime offerOverTime = DateTime.Now;
                    if (!DateTime.TryParse(timerStr, out offerOverTime))
                    {
                        Debug.LogError("!!Failed parsing reward expire timer");
                    }
                    else
                    {
                        // For example, an expiry 90 seconds past current server time gives 90.
                        // Zero or less means the window has ended.
                        mSpecialOfferTimeRemaining = (long)(offerOverTime - ServerTime.pCurrentTime).TotalSeconds;
                        if (mSpecialOfferTimeRemaining <= 0f)
                        {
                            isOfferExpired = true;
                            PlayerPrefs.SetInt("SOPurchased", 0);
                        }
                    }
                }
            }

            bool bagOfferExpired = false;
            if (!PlayerPrefs.HasKey("SOBPurchased"))
            {
                bagOfferExpired = true;
            }
            else
            {
                string timerStr = PlayerPrefs.GetString("SOBServerOffer", string.Empty);
                if (!string.IsNullOrEmpty(timerStr))
                {
                    DateTime offerOverTime = DateTime.Now;
                    if (!DateTime.TryParse(timerStr, out offerOverTime))
                    {
                        Debug.LogError("!!Failed parsing reward expire timer");
                    }
                    else
                    {
                        mSpecialBagOfferTimeRemaining = (long)(offerOverTime - ServerTime.pCurrentTime).TotalSeconds;
                        if (mSpecialBagOfferTimeRemaining <= 0f)
                        {
                            bagOfferExpired = true;
                            PlayerPrefs.SetInt("SOBPurchased", 0);
                        }
                    }
                }
            }

            // SOFreeCashOffer holds the next time free cash may be taken. A positive remaining
            // time disables the button with the still animation, and a negative one enables it
            // with the pump animation and restores its amount text.
            if (PlayerPrefs.HasKey("SOFreeCashOffer"))
            {
                string timerStr = PlayerPrefs.GetString("SOFreeCashOffer", string.Empty);
                if (!string.IsNullOrEmpty(timerStr))
                {
                    DateTime offerOverTime = DateTime.Now;
                    if (!DateTime.TryParse(timerStr, out offerOverTime))
                    {
                        Debug.LogError("!!Failed parsing reward expire timer");
                    }
                    else
                    {
                        mFreeCashTimer = (long)(offerOverTime - ServerTime.pCurrentTime).TotalSeconds;
                        if (_FreeCashBtn != null)
                        {
                            _FreeCashBtn.SetDisabled(mFreeCashTimer > 0.0f, false);
                            if (mFreeCashTimer < 0.0f)
                            {
                                _FreeCashBtn.PlayAnim("Pump");
                                SetFreeCashText();
                            }
                            else
                            {
                                _FreeCashBtn.PlayAnim("Still");
                            }
                        }
                    }
                }
            }
            else
            {
                // Free cash has never been taken on this device, so the button is invited with the
                // pump animation.
                if (_FreeCashBtn != null)
                {
                    _FreeCashBtn.PlayAnim("Pump");
                }
            }

            // Offers are checked in list order, and the first one whose GoldRange.Min the player's
            // gold reaches is used. If none qualifies, no new cash offer is written and the old
            // keys stay.
            if (isOfferExpired && inData.SpecialOffers != null && inData.SpecialOffers.Count > 0)
            {
                int userGold = UserData.pInstance.pHardCurrency;
                foreach (SpecialOffer specialOffer in inData.SpecialOffers)
                {
                    if (specialOffer.GoldRange != null && userGold >= specialOffer.GoldRange.Min)
                    {
                        SetUpOffer(specialOffer);
                        break;
                    }
                }
            }
            if (bagOfferExpired && inData.SpecialBagOffers != null && inData.SpecialBagOffers.Count > 0)
            {
                // The bag offer is picked at random from the whole list, with no gold check. The
                // int overload of Random.Range excludes its upper bound, so any index in the list
                // can be picked.
                SpecialBagOffer specialOffer = inData.SpecialBagOffers[UnityEngine.Random.Range(0, inData.SpecialBagOffers.Count)];
                SetUpBagOffer(specialOffer);
            }
        }

        /// <summary>
        /// Picks a cash amount on a grid of CashRangeMultiplier steps inside CashRange, then works
        /// back to its base amount and gold price. Example: Min 1000, Max 5000, step 500 gives 8
        /// steps, so Random.Range returns 0 to 7. A 3 gives 2500 cash, and with Multiplier 1.25 the
        /// base is 2000. At the default 200 cash per gold, the price is 10 gold.
        /// </summary>
        private void SetUpOffer(SpecialOffer inOffer)
        {
            int multiple = inOffer.CashRange.Max - inOffer.CashRange.Min;
            multiple /= inOffer.CashRangeMultiplier;
            multiple = UnityEngine.Random.Range(0, multiple);

            int maxCash = (multiple * inOffer.CashRangeMultiplier) + inOffer.CashRange.Min;
            float baseReward = (float)maxCash / (float)inOffer.Multiplier;
            int gold = (int)baseReward / GameDataConfig.GetInt("GetCashValuePerGold", 200);

            PlayerPrefs.SetInt("SOMaxReward", maxCash);
            PlayerPrefs.SetInt("SOBaseReward", (int)baseReward);
            PlayerPrefs.SetInt("SOGold", gold);
            PlayerPrefs.SetFloat("SOMultiplier", inOffer.Multiplier);
            // Opens a new window lasting _SpecialOfferTimer minutes, and clears the purchase flag
            // so the offer counts as open.
            PlayerPrefs.SetString("SOServerOffer", ServerTime.pCurrentTime.AddMinutes(DailyRewardsManager.pInstance.pDailyRewardsData._SpecialOfferTimer).ToString());
            PlayerPrefs.SetInt("SOPurchased", 0);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Stores the bag type, a discount rounded to the nearest multiple of 5, and the gold price
        /// after that discount, then opens a new offer window.
        /// </summary>
        private void SetUpBagOffer(SpecialBagOffer inOffer)
        {
            PlayerPrefs.SetString("SOBagOffered", inOffer.BagType);
            float discount = UnityEngine.Random.Range(inOffer.SpecialBagDiscount._Min, inOffer.SpecialBagDiscount._Max);
            int roundedDiscount = Mathf.RoundToInt(discount);
            // A remainder of 3 or 4 rounds up and 0 to 2 rounds down. For example, 23 becomes 25
            // and 22 becomes 20.
            int extraDigits = roundedDiscount % 5;
            if (extraDigits > 2)
            {
                roundedDiscount += 5 - extraDigits;
            }
            else
            {
                roundedDiscount -= extraDigits;
            }
            PlayerPrefs.SetInt("SOBDiscount", roundedDiscount);

            SelneRa.SoccerHeroes.XML.Bag.ProbabilityRule.Rule.Declaration.Bag bag = BagManager.GetBag("Normal", inOffer.BagType);
            // Example: a bag costing 300 at 25 percent off gives 300 times 0.75, which is 225. The
            // cast to int cuts off any fraction.
            int priceToPay = (int)(bag.Cost * ((100 - roundedDiscount) / 100.0f));
            PlayerPrefs.SetInt("SOBGold", priceToPay);
            PlayerPrefs.SetString("SOBServerOffer", ServerTime.pCurrentTime.AddMinutes(DailyRewardsManager.pInstance.pDailyRewardsData._SpecialOfferTimer).ToString());
            PlayerPrefs.SetInt("SOBPurchased", 0);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Shows the cash offer from the stored keys alone, so it reflects whatever SetOfferData or
        /// a purchase last wrote. Pump animations mark an open offer, and the cooldown widget shows
        /// only once it has been bought.
        /// </summary>
        private void SetOfferValues()
        {
            if (_BaseValueWidget != null)
            {
                _BaseValueWidget.SetText(PlayerPrefs.GetInt("SOBaseReward", 0).ToString(), true);
            }
            if (_OfferValueWidget != null)
            {
                _OfferValueWidget.SetText(PlayerPrefs.GetInt("SOMaxReward", 0).ToString(), true);
            }
            if (_MultiplierValueWidget != null)
            {
                float multiplier = PlayerPrefs.GetFloat("SOMultiplier", 0f);
                // Converts the multiplier into a percentage bonus. For example, 1.5 becomes 0.5,
                // then 50, shown as 50% with the more-cash text. A stored 0 is shown as 0.
                if (multiplier > 0)
                {
                    multiplier -= 1.0f;
                    if (multiplier > 0)
                    {
                        multiplier *= 100.0f;
                    }
                }
                string multiplierText = multiplier.ToString() + "% " + Localization.Get("more_cash");
                _MultiplierValueWidget.SetText(multiplierText, true);
            }
            if (_GoldWidget != null)
            {
                _GoldWidget.SetText(PlayerPrefs.GetInt("SOGold", 0).ToString(), true);
                _GoldWidget.PlayAnim(PlayerPrefs.GetInt("SOPurchased", 0) == 0 ? "Pump" : "Still");
            }
            if (_CashIcon != null)
            {
                _CashIcon.PlayAnim(PlayerPrefs.GetInt("SOPurchased", 0) == 0 ? "Pump" : "Still");
            }
            if (_CooldownWidget != null)
            {
                _CooldownWidget.gameObject.SetActive(PlayerPrefs.GetInt("SOPurchased", 0) == 1);
            }
        }

        /// <summary>
        /// Shows the bag offer from the stored keys. The bag's full cost sits on the bag widget and
        /// the discounted gold price sits on the price widget.
        /// </summary>
        private void SetBagOfferValues()
        {
            string bagType = PlayerPrefs.GetString("SOBagOffered", "Pro");
            SelneRa.SoccerHeroes.XML.Bag.ProbabilityRule.Rule.Declaration.Bag bag = BagManager.GetBag("Normal", bagType);
            if (_SpecialBagWidget != null)
            {
                _SpecialBagWidget._Texture.mainTexture = UIBagController.GetBagTextureFor(bagType);
                _SpecialBagWidget.SetText(bag.Cost.ToString(), true);
            }
            int priceToPay = PlayerPrefs.GetInt("SOBGold", 0);
            if (_SpecialBagOfferPrice != null)
            {
                _SpecialBagOfferPrice.SetText(priceToPay.ToString(), true);
                _SpecialBagOfferPrice.PlayAnim(PlayerPrefs.GetInt("SOBPurchased", 0) == 0 ? "Pump" : "Still");
            }
            int discount = PlayerPrefs.GetInt("SOBDiscount", 10);
            if (_SpecialBagOfferHeader != null)
            {
                // The localized header has a {x} placeholder, which is replaced with the stored
                // discount.
                _SpecialBagOfferHeader.SetText(Localization.Get("discount_off").Replace("{x}", discount.ToString()), true);
            }
            if (_SpecialBagOfferCooldown != null)
            {
                _SpecialBagOfferCooldown.gameObject.SetActive(PlayerPrefs.GetInt("SOBPurchased", 0) == 1);
            }
            
        }

        /// <summary>
        /// Fills one day slot from its reward's first entry, then styles it by where its index
        /// falls against the claimed day. Equal means the current slot, lower means collected, and
        /// more than one past it means locked. The slot just after the claimed day is left as it
        /// is.
        /// </summary>
        private void SetReward(DailyRewardItems inUIItem, DailyReward inRewardItem, int index)
        {
            if (inUIItem != null && inRewardItem != null)
            {
                if (inUIItem._ValueItem != null)
                {
                    inUIItem._ValueItem.text = inRewardItem.Rewards[0].RewardValue.ToString();
                }

                // Currency rewards use a sprite icon and bag rewards use the bag texture.
                // IconSpec.Min and Max are used as the icon's width and height.
                if (inRewardItem.Rewards[0].RewardType == CurrencyType.SoftCurrency || inRewardItem.Rewards[0].RewardType == CurrencyType.HardCurrency)
                {
                    inUIItem._IconItem._Sprite.gameObject.SetActive(true);
                    inUIItem._IconItem._Texture.gameObject.SetActive(false);
                    inUIItem._IconItem._Sprite.spriteName = inRewardItem.Rewards[0].RewardType == CurrencyType.SoftCurrency ? "CashIcon" : "CoinIcon 1";
                    inUIItem._IconItem._Sprite.width = inRewardItem.Rewards[0].IconSpec.Min;
                    inUIItem._IconItem._Sprite.height = inRewardItem.Rewards[0].IconSpec.Max;
                }
                else if (inRewardItem.Rewards[0].RewardType == CurrencyType.Bag)
                {
                    inUIItem._IconItem._Sprite.gameObject.SetActive(false);
                    inUIItem._IconItem._Texture.gameObject.SetActive(true);
                    inUIItem._IconItem._Texture.mainTexture = UIBagController.GetBagTextureFor(inRewardItem.Rewards[0].RewardSubType);
                    inUIItem._IconItem._Texture.width = inRewardItem.Rewards[0].IconSpec.Min;
                    inUIItem._IconItem._Texture.height = inRewardItem.Rewards[0].IconSpec.Max;
                }
                if (inUIItem._DayItem != null)
                {
                    // Days are shown counting from one, so index 0 is labelled DAY 1.
                    inUIItem._DayItem.text = Localization.Get("day").ToUpper() + " " + (index + 1);
                }
                int claimedDay = UserData.GetInt("DRClaimedDay", 0);
                if (claimedDay == index)
                {
                    mCurrentParticleIndex = index;
                    int rewardDay = UserData.GetInt("DRRewardDay", 1);
                    int currentDay = UserData.GetInt("DRClaimedDay", 0);
                    // Claiming is pending when the reward day is one past the claimed day. Only
                    // then are the particles armed and the strip centred without the checked
                    // animation.
                    mShowParticles = (rewardDay - 1 == currentDay);
                    if (mShowParticles)
                    {
                        inUIItem._OrangeDot.Play("Show");
                        _DailyRewardsCenterOnChild.Recenter();
                        _DailyRewardsCenterOnChild.CenterOn(inUIItem._IconItem.transform.parent.parent);
                        // The bar after the current slot is reset to empty. Slots are filled in
                        // order, and the next slot's own SetReward call leaves its bar alone.
                        index++;
                        if (_DailyRewardItems.Count > index)
                        {
                            SetProgressBar(index, 0.0f);
                        }
                    }
                    else
                    {
                        inUIItem._IconItem.PlayAnim("Checked");
                        inUIItem._OrangeDot.Play("Show");
                        index++;
                        if (_DailyRewardItems.Count > index)
                        {
                            _DailyRewardsCenterOnChild.Recenter();
                            _DailyRewardsCenterOnChild.CenterOn(inUIItem._IconItem.transform.parent.parent);
                            SetProgressBar(index, 0.0f);
                        }
                    }
                    if (inUIItem._ProgressBar != null)
                    {
                        // Fills the current slot's bar by how much of the daily timer has passed.
                        // For example, a 1440 minute timer is 86400 seconds, and with 21600
                        // seconds remaining the bar is at 0.75.
                        float totalTimerInSeconds = DailyRewardsManager.pInstance.pDailyRewardsData._DailyRewardTimer * 60;
                        float tmpTimer = DailyRewardsManager.pInstance.pTimeRemaining;
                        float progress = (totalTimerInSeconds - tmpTimer) / totalTimerInSeconds;
                        inUIItem._ProgressBar.value = progress;
                    }
                }
                else if (claimedDay > index)
                {
                    inUIItem._GreenDot.gameObject.SetActive(true);
                    inUIItem._GreenDot.Play("Collected");
                    if (inUIItem._ProgressBar != null)
                    {
                        inUIItem._ProgressBar.value = 1.0f;
                    }
                }
                else if (index > claimedDay + 1)
                {
                    inUIItem._IconItem.SetDisabled(true, true);
                    if (inUIItem._ProgressBar != null)
                    {
                        inUIItem._ProgressBar.value = 0.0f;
                    }
                }
            }
        }

        private void SetProgressBar(int index, float value)
        {
            if (_DailyRewardItems[index]._ProgressBar != null)
            {
                _DailyRewardItems[index]._ProgressBar.value = value;
            }
        }

        /// <summary>
        /// Uses the slot chosen by the last SetReward pass, so it belongs after OnShown. Bag
        /// rewards get no particles or sound.
        /// </summary>
        public void ShowParticles()
        {
            if (DailyRewardsManager.pInstance.pDailyRewardsData.DailyRewards[mCurrentParticleIndex].Rewards[0].RewardType == CurrencyType.SoftCurrency)
            {
                _DailyRewardItems[mCurrentParticleIndex]._CashParticleGameObject.gameObject.SetActive(mShowParticles);
                if (mShowParticles)
                {
                    AudioController.PlaySFX("Use_Ball");
                }
            }
            else if (DailyRewardsManager.pInstance.pDailyRewardsData.DailyRewards[mCurrentParticleIndex].Rewards[0].RewardType == CurrencyType.HardCurrency)
            {
                _DailyRewardItems[mCurrentParticleIndex]._GoldParticleGameObject.gameObject.SetActive(mShowParticles);
                if (mShowParticles)
                {
                    AudioController.PlaySFX("Use_Ball");
                }
            }
        }

        /// <summary>
        /// Gets the manager's remaining seconds and shows them as a timer string. Once the count
        /// reaches zero the claim button is shown.
        /// </summary>
        private void HandleOnUpdateTimer(long inTimer)
        {
            if (_NextRewardTimerLabel != null)
            {
                _NextRewardTimerLabel._Label.text = TimeUtilities.GetTimerString(inTimer);
                if (inTimer <= 0)
                {
                    _Claim.Play("Show");
                }
            }
        }

        protected override void OnShown()
        {
            base.OnShown();

            // Builds one slot for each pair of UI entry and reward, stopping at the shorter of the
            // two lists.
            if (DailyRewardsManager.pInstance != null)
            {
                if (_DailyRewardItems != null && _DailyRewardItems.Count > 0)
                {
                    for (int i = 0; i < _DailyRewardItems.Count; i++)
                    {
                        if (i < DailyRewardsManager.pInstance.pDailyRewardsData.DailyRewards.Count)
                        {
                            SetReward(_DailyRewardItems[i], DailyRewardsManager.pInstance.pDailyRewardsData.DailyRewards[i], i);
                        }
                    }
                }

                int day = UserData.GetInt("DRRewardDay", 1);
                int claimedDay = UserData.GetInt("DRClaimedDay", 0);
                // DRNextRewardTimer holds a time string. If it is missing or fails to parse, the
                // remaining time stays 0, which counts as ready.
                string timerStr = UserData.GetString("DRNextRewardTimer", string.Empty);
                long timerInSeconds = 0;
                if (!string.IsNullOrEmpty(timerStr))
                {
                    DateTime offerOverTime = ServerTime.pCurrentTime;
                    if (!DateTime.TryParse(timerStr, out offerOverTime))
                    {
                        Debug.LogError("!!Failed parsing reward timer");
                    }
                    else
                    {
                        timerInSeconds = (long)(offerOverTime - ServerTime.pCurrentTime).TotalSeconds;
                    }
                }
                // The claim button shows on the first reward ever, or when the next day is due and
                // its timer has run out. Otherwise it is hidden.
                _Claim.Play(DailyRewardsManager.pInstance.pRewardFirstTime || ((day - 1 == claimedDay) && timerInSeconds <= 0) ? "Show" : "Hide");
            }

            SetOfferData(DailyRewardsManager.pInstance.pDailyRewardsData);
            SetOfferValues();
            SetBagOfferValues();
            // When the manager is not in daily rewards mode, the panel opens on the special offers
            // tab.
            if (!DailyRewardsManager.pInstance.pShowingDailyRewards)
            {
                _SplRewardsTab.Set(true);
            }
            UpdateSplOffersCount();
        }

        /// <summary>
        /// Records the current reward day as claimed and stamps the claim time, then grants that
        /// day's reward. DRRewardDay counts from one, so it is lowered by one to index the reward
        /// list and the slot list.
        /// </summary>
        public void ClaimReward()
        {
            int day = UserData.GetInt("DRRewardDay", 1);
            UserData.AddData("DRClaimedDay", day);
            UserData.AddData("DRNextRewardTimer", ServerTime.pCurrentTime.ToString());

            day--;
            if (mRewardData != null && mRewardData.DailyRewards.Count > day)
            {
                DailyReward reward = mRewardData.DailyRewards[day];
                if (reward.Rewards[0].RewardType == CurrencyType.HardCurrency || reward.Rewards[0].RewardType == CurrencyType.SoftCurrency)
                {
                    UserData.pInstance.AddCurrency(reward.Rewards[0].RewardType, reward.Rewards[0].RewardValue);
                }
                else if (reward.Rewards[0].RewardType == CurrencyType.Bag)
                {
                    // Invoke finds the method by name, so this string must match Showbag. The bag
                    // opens 1.5 seconds later using mBagName, which is set just below before the
                    // delay ends.
                    Invoke("Showbag", 1.5f);
                    mBagName = reward.Rewards[0].RewardSubType;
                }
                RecordDailyRewardEvents(reward);
            }
            DailyRewardsManager.pInstance.pRewardFirstTime = false;
            _DailyRewardItems[day]._GreenDot.Play("Show");
            // Clearing the first-time flag before this call means the manager works out the next
            // reward state as a returning claim.
            DailyRewardsManager.pInstance.CheckRewardStatus();
        }

        private void Showbag()
        {
            AudioController.PlaySFX("Use_Ball");
            UIBagController.ShowBagFor("Normal", mBagName, "DailyReward", 0);
        }

        /// <summary>
        /// Sends the reward day, the reward type and the value to analytics. Bag rewards report
        /// their subtype in place of the generic Bag type.
        /// </summary>
        private void RecordDailyRewardEvents(DailyReward inReward)
        {
            Dictionary<string, object> eventValues = new Dictionary<string, object>();
            int day = UserData.GetInt("DRRewardDay", 1);
            eventValues.Add(CGAnalyticEventsData.pInstance._DailyRewardDayParam, day);
            if (inReward.Rewards[0].RewardType == CurrencyType.Bag)
            {
                eventValues.Add(CGAnalyticEventsData.pInstance._DailyRewardTypeParam, inReward.Rewards[0].RewardSubType.ToString());
            }
            else
            {
                eventValues.Add(CGAnalyticEventsData.pInstance._DailyRewardTypeParam, inReward.Rewards[0].RewardType.ToString());
            }
            eventValues.Add(CGAnalyticEventsData.pInstance._DailyRewardValue, inReward.Rewards[0].RewardValue);
            CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._DailyRewardEvent, eventValues);
        }

        /// <summary>
        /// Buys the cash offer at its stored gold price. A price of 0 means no offer was set up,
        /// and nothing happens. If there is not enough gold, the mini store opens instead.
        /// </summary>
        public void OnPurchaseClicked()
        {
            int gold = PlayerPrefs.GetInt("SOGold", 0);
            mSplOfferAnimDuration = -1;
            if (gold > 0)
            {
                if (UserData.pInstance.SubtractHardCurrency(gold))
                {
                    int cash = PlayerPrefs.GetInt("SOMaxReward", 0);
                    UserData.pInstance.AddSoftCurrency(cash);
                    // Marks the offer bought and starts a fresh window as its cooldown.
                    // SetOfferData then reads that window back, so Update counts the cooldown down
                    // on the panel.
                    PlayerPrefs.SetInt("SOPurchased", 1);
                    PlayerPrefs.SetString("SOServerOffer", ServerTime.pCurrentTime.AddMinutes(DailyRewardsManager.pInstance.pDailyRewardsData._SpecialOfferTimer).ToString());
                    PlayerPrefs.Save();
                    SetOfferData(DailyRewardsManager.pInstance.pDailyRewardsData);
                    SetOfferValues();
                    RecordSpecialOfferEvent(cash, gold);
                    if (GuiSingleton<UiMainMenu>.HasInstance())
                    {
                        GuiSingleton<UiMainMenu>.Instance.SetDailyRewardText();
                    }
                    SetTitleText();
                    UpdateSplOffersCount();
                    GuiSingleton<UiMainMenu>.Instance.UpdateSplOffersCount();
                    // Auto-switching was stopped above. The view moves to the bag card after one
                    // second only if the bag offer is still open.
                    if (PlayerPrefs.GetInt("SOBPurchased", 0) == 0)
                    {
                        Invoke("ChangeSplOfferCenteredItem", 1.0f);
                    }
                }
                else
                {
                    UiMiniStore.ShowUi();
                }
            }
        }

        /// <summary>
        /// Buys the discounted bag at its stored gold price and opens the bag straight away. It
        /// follows the same flag, cooldown and refresh steps as the cash offer purchase.
        /// </summary>
        public void OnSOBagPurchaseClicked()
        {
            int gold = PlayerPrefs.GetInt("SOBGold", 0);
            mSplOfferAnimDuration = -1;
            if (gold > 0)
            {
                if (UserData.pInstance.SubtractHardCurrency(gold))
                {
                    string bagType = PlayerPrefs.GetString("SOBagOffered", "Premium");
                    UIBagController.ShowBagFor("Normal", bagType, "SpecialBagOffer", 0);

                    PlayerPrefs.SetInt("SOBPurchased", 1);
                    PlayerPrefs.SetString("SOBServerOffer", ServerTime.pCurrentTime.AddMinutes(DailyRewardsManager.pInstance.pDailyRewardsData._SpecialOfferTimer).ToString());
                    PlayerPrefs.Save();
                    SetOfferData(DailyRewardsManager.pInstance.pDailyRewardsData);
                    SetBagOfferValues();
                    RecordSpecialBagOfferEvent(bagType, gold);
                    UpdateSplOffersCount();
                    GuiSingleton<UiMainMenu>.Instance.UpdateSplOffersCount();
                    if (PlayerPrefs.GetInt("SOPurchased", 0) == 0)
                    {
                        Invoke("ChangeSplOfferCenteredItem", 1.0f);
                    }
                }
                else
                {
                    UiMiniStore.ShowUi();
                }
            }
        }

        /// <summary>
        /// Reports the cash bought, the gold spent, and which panel mode the purchase came from.
        /// </summary>
        public void RecordSpecialOfferEvent(int cashPurchased, int goldSpent)
        {
            var dicValues = new Dictionary<string, object>();
            dicValues.Add(CGAnalyticEventsData.pInstance._SOCashPurchased, cashPurchased);
            dicValues.Add(CGAnalyticEventsData.pInstance._SOGoldSpent, goldSpent);
            dicValues.Add("location", DailyRewardsManager.pInstance.pShowingDailyRewards ? "dailyRewardsPanel" : "specialOffersPanel");

            CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._SpecialOfferEvent, dicValues);
        }

        /// <summary>
        /// Reports the bag type bought and the gold spent under the same special offer event as
        /// cash purchases.
        /// </summary>
        public void RecordSpecialBagOfferEvent(string bagType, int goldSpent)
        {
            var dicValues = new Dictionary<string, object>();
            dicValues.Add(CGAnalyticEventsData.pInstance._SOBagPurchased, bagType);
            dicValues.Add(CGAnalyticEventsData.pInstance._SOGoldSpent, goldSpent);
            dicValues.Add("location", DailyRewardsManager.pInstance.pShowingDailyRewards ? "dailyRewardsPanel" : "specialOffersPanel");

            CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._SpecialOfferEvent, dicValues);
        }

        public override void Update()
        {
            base.Update();
            mElapsedTime += Time.deltaTime;
            // Each countdown drops by one whenever a full second has built up. The leftover
            // fraction is dropped when the counter is reset.
            if (mElapsedTime >= 1)
            {
                if (mSpecialOfferTimeRemaining > 0f)
                {
                    mSpecialOfferTimeRemaining--;
                    if (_CooldownWidget != null)
                    {
                        _CooldownWidget.SetText(TimeUtilities.GetTimerString(mSpecialOfferTimeRemaining), true);
                    }
                }
                if (mSpecialBagOfferTimeRemaining > 0L)
                {
                    mSpecialBagOfferTimeRemaining--;
                    if (_SpecialBagOfferCooldown != null)
                    {
                        _SpecialBagOfferCooldown.SetText(TimeUtilities.GetTimerString(mSpecialBagOfferTimeRemaining), true);
                    }
                }
                if (mFreeCashTimer > 0)
                {
                    mFreeCashTimer--;
                    if (_FreeCashBtn != null)
                    {
                        _FreeCashBtn.SetText(TimeUtilities.GetTimerString(mFreeCashTimer), true);
                        // When free cash becomes available again, the button is re-enabled and its
                        // amount text replaces the timer.
                        if (mFreeCashTimer <= 0)
                        {
                            _FreeCashBtn.SetDisabled(false, true);
                            _FreeCashBtn.PlayAnim("Pump");
                            SetFreeCashText();
                        }
                    }
                }
                mElapsedTime = 0;
            }
            // Counts down in frame time. Once it drops below zero the cards switch, and
            // ChangeSplOfferCenteredItem decides whether to start it again.
            if (mSplOfferAnimDuration > 0f)
            {
                mSplOfferAnimDuration -= Time.deltaTime;
                if (mSplOfferAnimDuration < 0)
                {
                    ChangeSplOfferCenteredItem();
                }
            }
        }

        /// <summary>
        /// Saves the next time free cash is allowed, grants the configured amount, and reports it.
        /// SetOfferData then reads the new time back, which disables the button and starts its
        /// countdown.
        /// </summary>
        public void HandleOnFreeCashClicked()
        {
            PlayerPrefs.SetString("SOFreeCashOffer", ServerTime.pCurrentTime.AddMinutes(DailyRewardsManager.pInstance.pDailyRewardsData._FreeCashTimer).ToString());
            UserData.pInstance.AddSoftCurrency(DailyRewardsManager.pInstance.pDailyRewardsData._FreeCashValue);
            PlayerPrefs.Save();
            RecordEvent(DailyRewardsManager.pInstance.pDailyRewardsData._FreeCashValue, DailyRewardsManager.pInstance.pShowingDailyRewards ? "dailyRewardsPanel" : "specialRewardsPanel");
            SetOfferData(DailyRewardsManager.pInstance.pDailyRewardsData);
            if (GuiSingleton<UiMainMenu>.HasInstance())
            {
                GuiSingleton<UiMainMenu>.Instance.SetDailyRewardText();
            }
            SetTitleText();
        }

        /// <summary>
        /// Requests a Coins video, which pays soft currency. If no rewarded video is ready, a popup
        /// says no ads are available.
        /// </summary>
        public void HandleOnCashVideoAdClicked()
        {
            mRewardVideoType = VideoRewardTypes.Coins;
            if (CGAdManager.IsAdsAvailable(AdsProvider.Fyber, AdType.RewardVideo))
            {
                RenbevikAdManager.ShowRewardAds(mRewardVideoType, VideoAdStateHandler, DailyRewardsManager.pInstance.pShowingDailyRewards ? "DailyRewardPanel" : "SpecialRewardsPanel");
            }
            else
            {
                Singleton<GuiManager>.Instance.popupPanel.ShowPanel(Localization.Get("no_ads_available"), string.Empty, null, string.Empty, null, false, false, true, null, false, "tournament_title_info");
            }
        }

        /// <summary>
        /// Opens the offer wall and records its analytics event only while the internet is
        /// reachable. The wall's own reward is not granted here.
        /// </summary>
        public void HandleOnGoldWithOfferClicked()
        {
            CGAdManager.ShowOfferwall(string.Empty, AdsProvider.Fyber, OnOfferwallClosed, null);
            if (ConnectivityMonitor.pIsInternetAvailable)
            {
                var dicValues = new Dictionary<string, object>();
                CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._DailyRewardOfferWallEvent, dicValues);
            }
        }

        /// <summary>
        /// Requests a Cash video, which pays hard currency. Otherwise it follows the same path as
        /// the cash video button.
        /// </summary>
        public void HandleOnGoldVidoAdClicked()
        {
            mRewardVideoType = VideoRewardTypes.Cash;
            if (CGAdManager.IsAdsAvailable(AdsProvider.Fyber, AdType.RewardVideo))
            {
                RenbevikAdManager.ShowRewardAds(mRewardVideoType, VideoAdStateHandler, DailyRewardsManager.pInstance.pShowingDailyRewards ? "DailyRewardPanel" : "SpecialRewardsPanel");
            }
            else
            {
                Singleton<GuiManager>.Instance.popupPanel.ShowPanel(Localization.Get("no_ads_available"), string.Empty, null, string.Empty, null, false, false, true, null, false, "tournament_title_info");
            }
        }

        /// <summary>
        /// Shows a thank-you popup when the offer wall closes normally. Any other state is ignored.
        /// </summary>
        private void OnOfferwallClosed(object inSender, AdState inState)
        {
            if (inState == AdState.AdCloseFinish)
            {
                PopupData popupData = new PopupData();
                popupData.message = Localization.Get("offer_wall_page_close");
                popupData.okayText = Localization.Get("ok");
                popupData.title = Localization.Get("thank_you");
                popupData.showOk = true;
                Singleton<GuiManager>.Instance.popupPanel.ShowPanel(popupData, true);
            }
        }

        /// <summary>
        /// A finished video leads on to the reward popup. If the daily limit is hit, the message
        /// names the currency for the requested reward type.
        /// </summary>
        private void VideoAdStateHandler(object inSender, AdState inState)
        {
            if (inState == AdState.AdCloseFinish)
            {
                ShowRewards();
            }
            else if (inState == AdState.ReachedMaxLimit)
            {
                string currency = StorePurchaseCurrencyType.HardCurrency.ToString();
                if (mRewardVideoType == VideoRewardTypes.Coins)
                {
                    currency = StorePurchaseCurrencyType.SoftCurrency.ToString();
                }
                Singleton<GuiManager>.Instance.popupPanel.ShowPanel(string.Format(Localization.Get("video_limit_reached"), Localization.Get(currency.ToLower()).ToLower()), string.Empty, null, string.Empty, null, false, false, true, null, false, "tournament_title_info");
            }
            else
            {
                CGDebug.Log("Failed to load the video ad", CGDebug.Mask.None, CGDebug.Priority.Low);
            }
        }

        /// <summary>
        /// The popup shows the configured amount, and the currency is granted only when the player
        /// collects it in OnCollectRewards.
        /// </summary>
        private void ShowRewards()
        {
            int rewardValue = CGAdManager.GetRewardValueForType(mRewardVideoType);
            Singleton<GuiManager>.Instance._VideoRewardPopupPanel.ShowRewardPopup(mRewardVideoType, rewardValue, Localization.Get(CGAdManager.pVideoRewardsText), OnCollectRewards);
        }

        /// <summary>
        /// Adds soft currency for Coins videos and hard currency for Cash videos. Only the soft
        /// currency grant is reported as free cash earned.
        /// </summary>
        private void OnCollectRewards()
        {
            int rewardValue = CGAdManager.GetRewardValueForType(mRewardVideoType);
            if (mRewardVideoType == VideoRewardTypes.Coins)
            {
                UserData.pInstance.AddSoftCurrency(rewardValue);
                RecordEvent(rewardValue, DailyRewardsManager.pInstance.pShowingDailyRewards ? "dailyRewardsPanel" : "specialRewardsPanel");
            }
            else if (mRewardVideoType == VideoRewardTypes.Cash)
            {
                UserData.pInstance.AddHardCurrency(rewardValue);
            }
        }

        /// <summary>
        /// Reports an amount of free cash earned together with where in the panel it came from.
        /// </summary>
        public void RecordEvent(int inCash, string location)
        {
            Dictionary<string, object> eventValues = new Dictionary<string, object>();
            eventValues = new Dictionary<string, object>();
            eventValues.Add("location", location);
            eventValues.Add("amount", inCash);

            CGAnalyticsManager.SendCustomEvent(CGAnalyticEventsData.pInstance._FreeCashEarnedEvent, eventValues);
        }

        /// <summary>
        /// Destruction is handled after the hide tween ends, so the panel stays alive until its
        /// exit animation finishes.
        /// </summary>
        public void OnCloseClicked()
        {
            OnTweenOutComplete += HandleOnTweenOutComplete;
            Hide(true);
        }

        /// <summary>
        /// Clears the shown flag before the object is destroyed, so pIsShown goes false as the
        /// panel goes away.
        /// </summary>
        private void HandleOnTweenOutComplete()
        {
            mIsShown = false;
            Destroy(this.gameObject);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Unloads the panel's bundled resource once its object is destroyed.
            ResourceManager.Unload("dailyrewards.unity3d/Panel-DailyRewards", false, true);
        }

        /// <summary>
        /// Only the left arrow is enabled while the cash card is centred, and only the right arrow
        /// on any other card.
        /// </summary>
        private void OnSpecialOfferCentered(GameObject centeredObject)
        {
            bool enableLeft = centeredObject == _SplOfferCash.gameObject;
            _SplOfferLeft.isEnabled = enableLeft;
            _SplOfferRight.isEnabled = !enableLeft;
        }

        /// <summary>
        /// Counts the offers whose purchase flag is 0, giving 0 to 2. The badge is hidden when the
        /// count is zero.
        /// </summary>
        private void UpdateSplOffersCount()
        {
            int count = 0;
            if (PlayerPrefs.GetInt("SOPurchased", 0) == 0)
            {
                count++;
            }
            if (PlayerPrefs.GetInt("SOBPurchased", 0) == 0)
            {
                count++;
            }
            if (_SplOffersCount != null)
            {
                _SplOffersCount.gameObject.SetActive(count > 0);
                _SplOffersCount.text = count.ToString();
            }
        }

        /// <summary>
        /// Opening the special offers tab shows the bag card when only the cash offer has been
        /// bought. Otherwise it shows the cash card and starts auto-switching, which defaults to 5
        /// seconds. Leaving the tab turns auto-switching off.
        /// </summary>
        public void OnTabChanged()
        {
            if (_SplRewardsTab.value)
            {
                if (PlayerPrefs.GetInt("SOPurchased", 0) == 1 && PlayerPrefs.GetInt("SOBPurchased", 0) == 0)
                {
                    _SpecialOffersCenterOnChild.CenterOn(_SplOfferBag.transform);
                }
                else
                {
                    _SpecialOffersCenterOnChild.CenterOn(_SplOfferCash.transform);
                    mSplOfferAnimDuration = GameDataConfig.GetFloat("SplOfferAnimDuration", 5);
                }
            }
            else
            {
                mSplOfferAnimDuration = -1;
            }
        }

        /// <summary>
        /// Uses the arrow state from OnSpecialOfferCentered to find the centred card and moves to
        /// the other one. It restarts the timer only while both offers are still open, so switching
        /// stops after either is bought.
        /// </summary>
        public void ChangeSplOfferCenteredItem()
        {
            if (_SplOfferLeft.isEnabled)
            {
                _SpecialOffersCenterOnChild.CenterOn(_SplOfferBag.transform);
            }
            else if (_SplOfferRight.isEnabled)
            {
                _SpecialOffersCenterOnChild.CenterOn(_SplOfferCash.transform);
            }

            if (PlayerPrefs.GetInt("SOPurchased", 0) == 0 && PlayerPrefs.GetInt("SOBPurchased", 0) == 0)
            {
                mSplOfferAnimDuration = GameDataConfig.GetFloat("SplOfferAnimDuration", 5);
            }
        }
    }
}
