/*
 * Fills one bag reward card for a ball card, setting title, name, rarity and icon. It also shows
 * an owned/required counter and animates a progress bar from the count before this reward to the
 * count after. When the tween ends, it re-allows taps on UiRewardsBagScreen, shows the unlocked
 * state and offers a Use Now button that equips and saves the ball. After an unlock it may chain
 * TutorialPickBall and then TutorialCollectMorePrizes through TutorialManager events, holding taps
 * off until the first ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SelneRa;
using SelneRa.SoccerHeroes;
using SelneRa.SoccerHeroes.Gameplay.Bag;
using SelneRa.SoccerHeroes.Gameplay.Cards;
using SelneRa.SoccerHeroes.UI.Bag;
using static SelneRa.SoccerHeroes.XML.Bag.Rewards;
using UnityEngine;

public class UiBagBallsRewardItem : UIBagRewardItem
{
    public UILabel _Title;
    public UILabel _ItemName;
    public UITexture _ItemTexture;
    public CGProgressTweener _ProgressBar;
    public UILabel _ItemStatus;
    public UILabel _ItemRarity;
    public UIButton _UseNowButton;
    public Anim3D _ItemUnlocked;

    public Anim3D _BannerAnim;
    public Anim3D _TemplateAnim;
    public Anim3D _ContainerAnim;
    public GameObject _UnlockParticles;

    /// <summary>
    /// Set by UpdateBallRewardVisuals and read by the post-unlock methods, which therefore need
    /// that call first.
    /// </summary>
    [HideInInspector]
    public BagManager.Reward _CurrentReward;

    public void UpdateBallRewardVisuals(
        BagManager.Reward inReward,
        List<RewardItemsSizeInfo.SizeInfo> inSizeInfo, 
        int inDuplicateItemQuantity = 0 
    )
    {
        // Any other reward type leaves the card unchanged.
        if (inReward.Type == Item.Type.BallCard)
        {
            // Set use now button inactive by default, so tutorial will pass
            _UseNowButton.gameObject.SetActive(false);

            _CurrentReward = inReward;

            _Title.text = GetFormattedTitle(inReward.Type).ToUpper();

            var ball_item = CatalogueManager.GetArticleByID(inReward.ID);
            _ItemName.text = ball_item.name.ToUpper();

            // Get owned and required quantities
            int ownedQuantity = CardManager.GetOwnedForItem(inReward.ID);
            // Determine new unlcoked cards
            int unlockedQuantity = ownedQuantity - inReward.Quantity - inDuplicateItemQuantity;
            // Cards owned before this reward, clamped at 0. For example, 10 owned, a reward of 3
            // and 2 duplicates gives 5.
            unlockedQuantity = (unlockedQuantity > 0) ? unlockedQuantity : 0;

            // Set the unlock required number
            var requiredQuantity = CardManager.GetRequiredQuantityForItem(inReward.ID);

            // Current status at item reveal
            int currentStatus = ( inDuplicateItemQuantity > 0 ) ? unlockedQuantity + inReward.Quantity : ownedQuantity;

            _ItemStatus.text = string.Format("{0}/{1}", currentStatus, requiredQuantity );
            // GetRange copies the list first, so removing handlers does not change the list that
            // ForEach is walking; this drops callbacks left from a previous reward.
            _ProgressBar.onFinished.GetRange(0, _ProgressBar.onFinished.Count).ForEach(p => _ProgressBar.RemoveOnFinished(p));
            
            _ProgressBar.AddOnFinished(() =>
                {
                    // Reset taps here 
                    UiRewardsBagScreen.pAcceptTaps = true;

                    // Unlocked once the counter reaches the requirement, e.g. 8/8.
                    bool unlockStatus = currentStatus >= requiredQuantity;
                    
                    SetUnlockedItemStatus(unlockStatus);
                    if ( unlockStatus )
                    {
                        _UseNowButton.gameObject.SetActive(true);
                        // Each unlock replaces any earlier click handler, so a reused item only
                        // equips its current ball; OnUseClick clears it by setting onClick to null.
                        UIEventListener.Get(_UseNowButton.gameObject).onClick = (go) => OnUseClick( ball_item );
                    }
                }
            );

            // Make sure that each item does not get tapped before stoping
            // If tapped it will call the on complete callback, so reset taps in there.
            UiRewardsBagScreen.pAcceptTaps = false; 

            // Update progress bar
            _ProgressBar.Value = (float)unlockedQuantity / (float)requiredQuantity;
            // Continuing the example with 8 required, the bar runs from 5/8 = 0.625 to 8/8 = 1.
            _ProgressBar.PlayTween(
                (float)unlockedQuantity / (float)requiredQuantity,
                (float) currentStatus / (float)requiredQuantity
            );
            
            // set the rarity type
            _ItemRarity.text = ball_item._RarityType.ToUpper();

            // Load the ball texture
            LoadItemIconTexture(_ItemTexture, ball_item);
            
            // Uses the size entry whose category is none.
            ApplySizeSettingsFor(inSizeInfo.Find(s => s._Type == RewardItemsSizeInfo.SizeInfo.CategoryType.none));
        }
    }
    
    public void ShowPostUnlockEffects()
    {
        bool bClaimed = CardManager.GetOwnedForItem(_CurrentReward.ID) >= CardManager.GetRequiredQuantityForItem(_CurrentReward.ID);
        _UnlockParticles.SetActive(false);

        if (bClaimed)
        {
            // When the container's TableIn animation ends, Full is played again after
            // PlayDelayedAnimation's 0.3 s wait.
            _ContainerAnim._OnAnimationDone.AddListener((anim, name) =>
                {
                    if (name == "TableIn")
                        StartCoroutine(PlayDelayedAnimation(_ContainerAnim, "Full"));
                }
            );
        }
    }

    public void PostUpdateUseNowButtonStatus()
    {
        bool claimed = CardManager.GetOwnedForItem(_CurrentReward.ID) >= CardManager.GetRequiredQuantityForItem(_CurrentReward.ID);
        
        // Offered only for a claimed ball that the mannequin is not already wearing.
        if ( claimed && Singleton<Mannequin>.Instance[ArticleType.ball].ID != _CurrentReward.ID)
        {
            _UseNowButton.gameObject.SetActive(true);
        }
    }

    public void SetUnlockedItemStatus(bool inStatus)
    {
        _ItemUnlocked.gameObject.SetActive(inStatus);
        _UnlockParticles.SetActive(inStatus);

        // Play in and idle animation --> Flash will be played after few seconds
        if (inStatus)
        {
            _ItemUnlocked.PlayDefaultAnim();
            _ContainerAnim.Play("Full");
        }

        // When all hightlight bag slot tutorials were complete, play the pick ball tutorial
        if (inStatus && Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialHighlightBagSlotOpenNow"))
        {
            // The pick-ball tutorial is considered only after TutorialHighlightBagSlotOpenNow is
            // complete, and starts 0.7 s later.
            StartCoroutine(StartPickBallTutorial(0.7f));
        }
    }

    private IEnumerator StartPickBallTutorial(float inDelay)
    {
        // Runs only before TutorialPickBall is done, when the stored PMSAFB value is above 0 and
        // exactly one 1-vs-X win is recorded.
        if (!Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialPickBall")
            && UserData.GetInt("PMSAFB", -1) > 0
            && UserData.pInstance.TotalOnevsXWon == 1)
        {
            // Taps stay blocked through the delay and the tutorial, until OnTutorialFinsihed
            // re-allows them.
            UiRewardsBagScreen.pAcceptTaps = false;
            yield return new WaitForSeconds(inDelay);

            var tut = Singleton<TutorialManager>.Instance.GetTutorial("TutorialPickBall");
            // The target is set before starting so StartTutorial hooks the Use Now button's click.
            tut.target = _UseNowButton.GetComponent<BoxCollider>();

            Singleton<TutorialManager>.Instance.StartTutorial("TutorialPickBall");
            Singleton<TutorialManager>.Instance.OnTutorialFinsihed += OnTutorialFinsihed;
        }
    }

    private void OnTutorialFinsihed( Tutorial inTutorial )
    {
        if( inTutorial.name == "TutorialPickBall")
        {
            UiRewardsBagScreen.pAcceptTaps = true;

            Singleton<TutorialManager>.Instance.OnTutorialFinsihed -= OnTutorialFinsihed;
            // Switches from finish events to skip events, so the TutorialCollectMorePrizes branch
            // below runs only when that tutorial is skipped.
            Singleton<TutorialManager>.Instance.OnTutorialSkipped += OnTutorialFinsihed;

            // Equips the ball as if Use Now had been pressed.
            OnUseClick(CatalogueManager.GetArticleByID(_CurrentReward.ID));
            StartCoroutine(StartMorePrizesTutorial());
        }
        else if (inTutorial.name == "TutorialCollectMorePrizes")
        {
            Singleton<TutorialManager>.Instance.OnTutorialSkipped -= OnTutorialFinsihed;
            Singleton<GuiManager>.Instance.tutorialPanel.Hide();
        }
    }

    private IEnumerator StartMorePrizesTutorial()
    {
        // Waiting two frames lets FinishTutorial return and clear the active TutorialPickBall
        // before the next tutorial starts, instead of starting it from inside that event.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
       
        Singleton<TutorialManager>.Instance.StartTutorial("TutorialCollectMorePrizes");
    }

    protected override void ApplySizeSettingsFor( RewardItemsSizeInfo.SizeInfo inSizeInfo )
    {
        base.ApplySizeSettingsFor(inSizeInfo);

        UIWidget.AspectRatioSource old_ar = _ItemTexture.keepAspectRatio;
        // Aspect locking is turned off so width and height can be set independently, then restored
        // afterwards.
        _ItemTexture.keepAspectRatio = UIWidget.AspectRatioSource.Free;
        
        _ItemTexture.width = (int)inSizeInfo._Size.x;
        _ItemTexture.height = (int)inSizeInfo._Size.y; 
        _ItemTexture.aspectRatio = inSizeInfo._AspectRatio; 
        
        _ItemTexture.keepAspectRatio = old_ar;
    }

    protected override void LoadItemIconTexture( UITexture inTexture, AbstractArticle inArticle )
    {
        base.LoadItemIconTexture( inTexture , inArticle );

        if ( inArticle != null)
        {
            // Loads asynchronously; inTexture is passed as user data and comes back in
            // OnIconLoaded.
            ResourceManager.Load( 
                CatalogueManager.GetBundleNameByType(inArticle.type, inArticle.ID), 
                OnIconLoaded,
                ResourceManager.ResourceType.Object, 
                inTexture,
                true,
                false 
            );
        }
    }
    
    private IEnumerator PlayDelayedAnimation(Anim3D inAnim , string inName)
    {
        yield return new WaitForSeconds( 0.3f );

        inAnim.Play(inName);
    }

    private void OnIconLoaded(ResourceEvent inEvent, string inUrl, object inObject, object inUserData)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            UITexture target = inUserData as UITexture;
            // The loaded texture goes to both the requested UITexture and this card's icon; a
            // non-Texture2D result yields null.
            _ItemTexture.mainTexture = target.mainTexture = inObject as Texture2D;
        }
        else if (inEvent == ResourceEvent.ERROR)
        {
            CGDebug.LogError("[UIBagRewardItem] -> Failed to apply avatar texture for " + inUrl);
        }
    }

    void OnUseClick( AbstractArticle inArticle)
    {
        // Clearing the handler and hiding the button prevents a second equip from the same card.
        UIEventListener.Get(_UseNowButton.gameObject).onClick = null;
        _UseNowButton.gameObject.SetActive(false);
        
        Singleton<Mannequin>.Instance[ArticleType.ball] = inArticle;
        // Equips on the mannequin first, then persists the ball choice.
        UserData.pInstance.SavePlayerCustomizationByType(ArticleType.ball, inArticle.ID, true);
    }
}
