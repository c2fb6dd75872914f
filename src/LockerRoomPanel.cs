/*
 * Builds the locker-room customisation screen: tab buttons for article types and outfits,
 * male/female toggles, an item list, a bag-purchase button and per-category count badges. Clicks
 * are turned into C# events, and external logic listens to them and fills the item list through
 * SetOptionMode or SetOutfitMode. Every time the panel is shown, the list is cleared, and after a
 * short delay the tab from the last selection is reopened. The static selected-article field and
 * the bag-texture counter keep their values between shows. Tutorial steps are aimed at tab buttons
 * only after items have loaded, and finished steps move the screen forward.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using SelneRa;
using SelneRa.UI;
using SelneRa.UI.Locker;
using SelneRa.UI.Locker.Customisation;
using SelneRa.SoccerHeroes;
using SelneRa.SoccerHeroes.Gameplay;
using SelneRa.SoccerHeroes.Gameplay.Avatar;
using SelneRa.SoccerHeroes.Gameplay.Bag;
using SelneRa.SoccerHeroes.ItemsHistory;
using SelneRa.SoccerHeroes.UI.Bag;
using SelneRa.SoccerHeroes.XML.Bag;
using static SelneRa.SoccerHeroes.XML.Bag.Rewards;

/// <summary>
/// Singleton GUI panel. Its events carry the user's choices to whatever logic has subscribed to
/// them.
/// </summary>
public class LockerRoomPanel : GuiSingleton<LockerRoomPanel>
{
    public event Action OnSelectOk;
    public event Action<ItemSlot> OnArticleSelect;
    public event Action<ItemSlot> OnOutfitSelect;

    public event Action<OutfitData> OnSelectingOutfitsTab;
    public event Action<ArticleType> OnSelectingArticleTab;
    public event Action<bool> OnGenderChange;

    public CGWidget btnSelectHair;
    public CGWidget btnSelectShirt;
    public CGWidget btnSelectShorts;
    public CGWidget btnSelectShoes;
    public CGWidget btnSelectSocks;
    public CGWidget btnSelectSkin;
    public CGWidget btnSelectFaces;
    public UIButton _PurchaseBagBtn;
    public UITexture _BagTexture;
    public GameObject btnSelectOutfits;
    public GameObject btnHome;
    public UiPurchaseBagConfirmationPopup _PurchaseBagPopup;
    public UIToggle _Male_Tab;
    public UIToggle _Female_Tab;
    public UIGrid _ButtonGrid;

    [HideInInspector]
    public ArticleType _CurrentArticleType;
    public float _HideTransitionDelay = 0.7f;
    public ArticleType _DefaultArticleType = ArticleType.hair;

    public GameObject _BottomPanel;

    private Anim3D mPanelAnim;
    private bool mIsNewVisit;
    /// <summary>
    /// Static, so it keeps counting between shows and panel instances. OnShown uses its parity to
    /// alternate which bag is offered.
    /// </summary>
    static int mBagTexureChangeCounter = 1;
    public UIPanel itemDragPanel;
    public ItemPanel itemPanel;

    public CustomJerseyPanel customJerseyPanel;
    public GameObject _AvatarItemsParent;

    /// <summary>
    /// Last item or outfit slot the user clicked. HideTransition uses it to reopen the same tab on
    /// the next show.
    /// </summary>
    private ItemSlot mCurrentSelectedSlot;
    /// <summary>
    /// Static and nullable. Null means no article tab has been chosen yet in the current
    /// locker-room visit, which changes how RefreshArticlesCount treats the history.
    /// </summary>
    static ArticleType? mCurrentlySelectedArticle;

    [HideInInspector]
    public LockerRoomLogic _LockerLogic;

    //Dummy mask
    public GameObject _ArticleDummyMask;
    public GameObject _ItemPanelDummyMask;

	//Backup Btn Positions
	Vector3 btnHairPos = Vector3.zero;
	/// <summary>
	/// These hold the tab buttons' local positions as taken in Start, so that
	/// ResetArticleSelectButtons can put them back. The faces button has no backup.
	/// </summary>
	Vector3 btnShirtPos = Vector3.zero;
	Vector3 btnShortsPos = Vector3.zero;
	Vector3 btnShoesPos = Vector3.zero;
	Vector3 btnSocksPos = Vector3.zero;
	Vector3 btnSkinPos = Vector3.zero;

	public CategoryCount _ArticlesCount = new CategoryCount();
    // Use this for initialization
    void Start()
    {
		// Positions are read before any handler can run, so the backups are the layout positions.
		btnHairPos = btnSelectHair.transform.localPosition;
		btnShirtPos = btnSelectShirt.transform.localPosition;
		btnShortsPos = btnSelectShorts.transform.localPosition;
		btnShoesPos = btnSelectShoes.transform.localPosition;
		btnSocksPos = btnSelectSocks.transform.localPosition;
		btnSkinPos = btnSelectSkin.transform.localPosition;

        UIEventListener.Get(btnHome).onClick += (obj) => { HandleOnHomeClicked(); };
        UIEventListener.Get(btnSelectHair.gameObject).onClick += (obj) => { HandleOnArticleTabSelected(ArticleType.hair); };
        UIEventListener.Get(btnSelectShirt.gameObject).onClick += (obj) => { HandleOnArticleTabSelected(ArticleType.shirt); };
        UIEventListener.Get(btnSelectShorts.gameObject).onClick += (obj) => { HandleOnArticleTabSelected(ArticleType.shorts); };
        UIEventListener.Get(btnSelectShoes.gameObject).onClick += (obj) => { HandleOnArticleTabSelected(ArticleType.shoes); };
        UIEventListener.Get(btnSelectSocks.gameObject).onClick += (obj) => { HandleOnArticleTabSelected(ArticleType.socks); };
        UIEventListener.Get(btnSelectSkin.gameObject).onClick += (obj) => { HandleOnArticleTabSelected(ArticleType.skin); };
        UIEventListener.Get(btnSelectFaces.gameObject).onClick += (obj) => { HandleOnArticleTabSelected(ArticleType.face); };
        // The outfits tab reacts on click begin, not click, and passes a null outfit to mean no
        // particular outfit.
        UIEventListener.Get(btnSelectOutfits).onClickBegin += obj => HandleOnOutfitTabSelected(null);
        itemPanel.OnItemClicked += HandleOnItemClicked;
        itemPanel.OnOutfitClicked += HandleOnOutfitClicked;
        TutorialManager.Instance.OnTutorialFinsihed += HandleOnTutorialFinsihed;
    }

    protected override void Awake()
    {
        base.Awake();
        // The slide animation sits on the item panel's parent. It stays hidden until the first
        // SetOptionMode call plays it in.
        mPanelAnim = itemPanel.transform.parent.gameObject.GetComponent<Anim3D>();
        mPanelAnim.gameObject.SetActive(false);
        mIsNewVisit = true;
        _BottomPanel.SetActive(false);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Balances the subscription made in Start.
        TutorialManager.Instance.OnTutorialFinsihed -= HandleOnTutorialFinsihed;
    }

    void HandleOnBallButtonClicked()
    {
        UiShop.ShowUi("Balls", string.Empty);
    }

    void HandleOnTutorialFinsihed(Tutorial obj)
    {
        if (obj.name == "TutorialEquipItem")
        {
            // Uses the first FTUE reward avatar item the user owns to pick the tab to open.
            List<Item> items = BagManager.GetRewardItemsOfType("Normal", "FTUE", Item.Type.AvatarItem);
            Item item = items.Find(p => UserData.pInstance.IsItemOwned(p.ID));

            ArticleType tempArticle = CatalogueManager.GetArticleByID(item.ID).type;
            HandleOnArticleTabSelected(CatalogueManager.GetArticleByID(item.ID).type);

            // Turns on the toggle the tutorial pointed at, so the tab looks selected to match the
            // content just opened.
            obj.target.GetComponent<UIToggle>().value = true;
        }
        else if (obj.name == "TutorialLeaveLocker")
        {
            CGAnalyticsManager.SendFunnelEvent(CGAnalyticEventsData.pInstance._GameProgressFunnel, CGAnalyticEventsData.pInstance._Locker_Back);
            PlayerPrefs.SetInt("FreeBagTut", 0);
            HandleOnHomeClicked();
        }
    }

    protected override void OnShown()
    {
        base.OnShown();
        AvatarManager.pCurrentPlayer.gameObject.SetActive(true);
        Singleton<PlayerModelAligner>.Instance.SetPositionMode(PositionMode.LockerRoom);

        // If the locker room has not been visited before, the remembered article is cleared. The
        // next tab choice then counts as a first choice and keeps its history badge.
        mCurrentlySelectedArticle = (!UiBottomBar.pVisitedLockerRoom) ? null : (mCurrentlySelectedArticle);
        ClearItemsUI();
		customJerseyPanel.gameObject.SetActive(true);
        GuiSingleton<UiCommonBackground>.Instance.Show(true);
        SetDummyState(false);
        StartCoroutine(HideTransition());

        if (GuiSingleton<LivesRefillPanel>.Instance != null)
        {
            LivesRefillPanel.HideEnergyPanel();
        }

        string tempBagID = "Legend";

        // The counter starts at 1, so shows go Legend (counter becomes 2), then Champion (reset to
        // 0, then 1), then Legend again, and so on.
        if (mBagTexureChangeCounter % 2 == 0)
        {
            tempBagID = "Champion";
            mBagTexureChangeCounter = 0;
        }

        mBagTexureChangeCounter++;
        UpdateBagTexture(tempBagID);

        SetGenderTabStatus();
    }

    void SetGenderTabStatus()
    {
        bool isMale = AvatarManager.GetCurrentGender() == "Male";
        // Sets the toggles' initial state, for when they first initialise. RefreshGenderTabStatus
        // sets the live value instead.
        _Male_Tab.startsActive = isMale;
        _Female_Tab.startsActive = !isMale;
    }

    public void RefreshGenderTabStatus()
    {
        bool isMale = AvatarManager.GetCurrentGender() == "Male";
        _Male_Tab.value = isMale;
        _Female_Tab.value = !isMale;
    }

    public void OnMaleTabClick()
    {
        // Ignored if the user is already male, so a repeat click raises no event.
        if (UserData.pIsMale)
            return;

        if (OnGenderChange != null)
            OnGenderChange(true);
    }

    public void OnFemaleTabClick()
    {
        if (!UserData.pIsMale)
            return;

        if (OnGenderChange != null)
            OnGenderChange(false);
    }

    IEnumerator HideTransition()
    {
        yield return new WaitForSeconds(_HideTransitionDelay);

        // Runs after _HideTransitionDelay seconds, so the tab reopens after the show transition.
        if (mCurrentSelectedSlot == null)
        {
            HandleOnArticleTabSelected(_DefaultArticleType);
        }
        else if (mCurrentSelectedSlot.isOutfit)
        {
            // The key is read before the tab switch. Afterward the field is set to the panel's
            // newly selected slot, so it refers to an item in the rebuilt list.
            string keyID = mCurrentSelectedSlot.keyID;
            HandleOnOutfitTabSelected(mCurrentSelectedSlot.outfit);
            itemPanel.SelectItemWithID(keyID);
            mCurrentSelectedSlot = itemPanel.pCurrentSelectedItem;
        }
        else
        {
            HandleOnArticleTabSelected(mCurrentSelectedSlot.article.type);
        }
    }

    protected override void OnHidden()
    {
        ClearItemsUI();
    }

    public void SetDummyState(bool inState)
    {
        if (_ArticleDummyMask != null)
        {
            _ArticleDummyMask.SetActive(inState);
        }

        if (_ItemPanelDummyMask != null)
        {
            _ItemPanelDummyMask.SetActive(inState);
        }
    }

    public void SetOptionMode(ArticleType article)
    {
        //Customisation Logic
        if (article != ArticleType.ball)
        {
            // On the first load of a visit, the animation is reset to its start pose, so that "In"
            // can play once the items are ready.
            if (mIsNewVisit) mPanelAnim.SilentReset("In", true);

            // The dummy masks stay active while items load and are switched off in the completion
            // callback.
            SetDummyState(true);
            mPanelAnim.gameObject.SetActive(true);

            // The callback runs after the items for the article's category are added. It plays the
            // entry animation once per visit, resets the scroll view and then checks the
            // tutorials.
            itemPanel.AddToItems(LockerRoomLogic.articleCat[article], string.Empty, () =>
             {
                 if (mIsNewVisit)
                 {
                     mPanelAnim.Play("In");
                     _BottomPanel.SetActive(true);
                     mIsNewVisit = false;
                 }

                 itemPanel._ScrollView.ResetPosition();
                 itemPanel._ItemTable.DelayedReposition();

                 SetDummyState(false);

                 CheckForLockerRoomTutorials();});
        }
        
        //Articles count
        if (mCurrentlySelectedArticle == null)
        {
            // First choice of the visit: counts are refreshed without removing anything from
            // history, so the chosen tab's badge shows too.
            mCurrentlySelectedArticle = article;
            RefreshArticlesCount(false);
        }
        else
        {
            // On later calls the chosen type's history entries are removed, whether or not the tab
            // changed.
            if (mCurrentlySelectedArticle != article)
            {
                mCurrentlySelectedArticle = article;
                RefreshArticlesCount();
            }
            else
            {
                RefreshArticlesCount();
            }
        }
    }

    public void SetOutfitMode(OutfitData[] outfits, bool allowPurchase = false)
    {
        itemPanel.AddToItems(outfits, allowPurchase);
    }

    public void ClearItemsUI()
    {
        itemPanel.RemoveAllItems();
    }

    private void CheckForLockerRoomTutorials()
    {
        // Nothing happens if the leave-locker tutorial is done, if the "PMSAFB" value is missing
        // or negative (the default is -1), or if the vs-bot tutorial is unfinished.
        if ((TutorialManager.HasInstance() && TutorialManager.Instance.IsTutorialComplete("TutorialLeaveLocker"))
            || UserData.GetInt("PMSAFB", -1) < 0 || !TutorialManager.Instance.IsTutorialComplete("TutorialvsBot"))
            return;

        if (TutorialManager.Instance.IsTutorialComplete("TutorialIntroduceLockerRoom") && !TutorialManager.Instance.IsTutorialComplete("TutorialEquipItem"))
        {
            Tutorial tuttoEquipItem = TutorialManager.Instance.GetTutorial("TutorialEquipItem");

            // The equip tutorial is given a target only once, and only if the shirt button has a
            // collider.
            if (tuttoEquipItem != null && tuttoEquipItem.target == null && btnSelectShirt.gameObject.GetComponent<BoxCollider>() != null)
            {
                List<Item> items = BagManager.GetRewardItemsOfType("Normal", "FTUE", Item.Type.AvatarItem);

                if (items == null || items.Count == 0)
                    return;

                Item item = items.Find(p => UserData.pInstance.IsItemOwned(p.ID));

                if (item == null)
                    return;

                AbstractArticle article = CatalogueManager.GetArticleByID(item.ID);

                if (article == null)
                    return;

                // Skin, face and other types leave the target unset.
                switch (article.type)
                {
                    case ArticleType.shirt:
                        tuttoEquipItem.target = btnSelectShirt.gameObject.GetComponent<BoxCollider>();
                        break;
                    case ArticleType.shorts:
                        tuttoEquipItem.target = btnSelectShorts.gameObject.GetComponent<BoxCollider>();
                        break;
                    case ArticleType.socks:
                        tuttoEquipItem.target = btnSelectSocks.gameObject.GetComponent<BoxCollider>();
                        break;
                    case ArticleType.shoes:
                        tuttoEquipItem.target = btnSelectShoes.gameObject.GetComponent<BoxCollider>();
                        break;
                    case ArticleType.hair:
                        tuttoEquipItem.target = btnSelectHair.gameObject.GetComponent<BoxCollider>();
                        break;
                }
            }

            // The early returns above skip this step and the tutorial start.
            Tutorial tutoLeaveLocker = TutorialManager.Instance.GetTutorial("TutorialLeaveLocker");

            if (tutoLeaveLocker != null && tutoLeaveLocker.target == null && btnHome.GetComponent<BoxCollider>() != null)
            {
                tutoLeaveLocker.target = btnHome.GetComponent<BoxCollider>();
            }

            // Starts the tutorial after a 0.5 second delay.
            StartCoroutine(StartTutorial());
        }
    }

    IEnumerator StartTutorial()
    {
        yield return new WaitForSeconds(0.5f);

        TutorialManager.Instance.StartTutorial("TutorialEquipItem", false);
    }

	void ResetArticleSelectButtons()
	{
		if(btnSelectHair != null)
		{
			btnSelectHair.transform.localPosition = btnHairPos;
		}

		if(btnSelectShirt != null)
		{
			btnSelectShirt.transform.localPosition = btnShirtPos;
		}

		if(btnSelectShorts != null)
		{
			btnSelectShorts.transform.localPosition = btnShortsPos;
		}

		if(btnSelectShoes != null)
		{
			btnSelectShoes.transform.localPosition = btnShoesPos;
		}

		if(btnSelectSocks != null)
		{
			btnSelectSocks.transform.localPosition = btnSocksPos;
		}

		if(btnSelectSkin != null)
		{
			btnSelectSkin.transform.localPosition = btnSkinPos;
		}
	}

    void HandleOnCashClick()
    {
        UiShop.LoadStoreWithType(CurrencyType.SoftCurrency, true);
        UiLoadingCursor.Show(false);
    }

    void HandleOnCrownClick()
    {
        UiShop.LoadStoreWithType(CurrencyType.HardCurrency, true);
        UiLoadingCursor.Show(false);
    }

    void HandleOnOutfitTabSelected(OutfitData outfit)
    {
        // Raised without a listener check, unlike the other event calls.
        OnSelectingOutfitsTab(outfit);
    }

    void HandleOnArticleTabSelected(ArticleType type)
    {
        _CurrentArticleType = type;
        if (OnSelectingArticleTab != null)
            OnSelectingArticleTab(type);
    }

    public void HandleOnHomeClicked()
    {
        if (OnSelectOk != null)
            OnSelectOk();
        // Both tutorials are marked complete on every home click. After that, the first check in
        // CheckForLockerRoomTutorials returns early.
        Data.Persistent.MarkTutorialComplete("TutorialEquipShirt");
        Data.Persistent.MarkTutorialComplete("TutorialLeaveLocker");
    }

    public void DisableArticleNotification(ArticleType type)
    {
        // Rebuilds the list, keeping only entries whose _ArticleType string differs from the enum
        // name of the given type.
        List<Articles> list = new List<Articles>();

        foreach (Articles art in Data.Persistent._Articles)
        {
            if (art._ArticleType != type.ToString())
            {
                list.Add(art);
            }
        }
        Data.Persistent._Articles = list;
    }

    void HandleOnItemClicked(ItemSlot slot)
    {
        mCurrentSelectedSlot = slot;
        OnArticleSelect(mCurrentSelectedSlot);
    }

    void HandleOnOutfitClicked(ItemSlot slot)
    {
        mCurrentSelectedSlot = slot;
        OnOutfitSelect(mCurrentSelectedSlot);
    }

    public void HidePanelContents(bool inStatus)
    {
        if (_AvatarItemsParent != null)
        {
            _AvatarItemsParent.SetActive(inStatus);
        }
    }

    public void OnBuyBoostersClick()
    {
        UiShop.ShowUi("Boosters", string.Empty);
    }

    void HandleOnPurchaseBagClick(ProbabilityRule.Rule.Declaration.Bag inBag)
    {
        _PurchaseBagPopup.UpdateBagItem(inBag);
    }

    void UpdateBagTexture(string inBagID)
    {
        // Assigning onClick replaces the earlier handler, so repeated shows don't stack handlers.
        // The bag is looked up at click time from the captured ID.
        UIEventListener.Get(_PurchaseBagBtn.gameObject).onClick = (obj) => { HandleOnPurchaseBagClick(BagManager.GetBag("Normal", inBagID)); };

        if (_BagTexture != null && !string.IsNullOrEmpty(inBagID))
        {
            _BagTexture.mainTexture = UIBagController.GetBagTextureFor(inBagID);
        }
    }

	void RefreshArticlesCount(bool removeFromHistory = true)
    {
		if(_ArticlesCount != null)
		{
            List<SelneRa.SoccerHeroes.ItemsHistory.ItemHistory.ItemHistoryInfo> history_info = CGItemsHistoryManager.GetAllItemsForType("IH_AvatarItems");

            // If the history is empty, badges keep their current state.
            if (history_info.Count > 0)
            {
                // All counts are cleared first, because each refresh totals the whole history
                // again.
                _ArticlesCount._SubCategoryCount.ForEach(p => p.Reset());

                for(int i = 0; i < history_info.Count; i ++)
                {
                    // Finds the badge for the article type of each history item.
                    CategoryCount.SubArticlesCount tempCat = _ArticlesCount._SubCategoryCount.Find(p => p._Type == CatalogueManager.GetArticleByID(history_info[i]._Id).type);

                    if (tempCat != null)
                    {
                        // Example: history holds shirt ×2, shirt ×1 and hair ×3, hair is selected
                        // and removal is on. The shirt badge shows 3, and the hair entry is
                        // removed and its badge hidden.
                        if (mCurrentlySelectedArticle != tempCat._Type)
                        {
                            tempCat._Count += history_info[i]._Quantity;
                            tempCat.SetActiveAndText();
                        }
                        else if(removeFromHistory)
                        {
                            CGItemsHistoryManager.RemoveItem(history_info[i]._Id);
                            tempCat.Reset();
                        }
                        else
                        {
                            tempCat._Count += history_info[i]._Quantity;
                            tempCat.SetActiveAndText();
                        }
                    }
                }
            }
		}
	}

    /// <summary>
    /// Serialized so badges can be set in the inspector. _SubCategoryCount holds one entry per
    /// article type for the tab badges.
    /// </summary>
    [System.Serializable]
	public class CategoryCount
	{
		/// <summary>
		/// Count badge for one article tab. The label's parent is the badge shown or hidden.
		/// </summary>
		[System.Serializable]
		public class SubArticlesCount
		{
			public ArticleType _Type;

			[HideInInspector]
			public int _Count;
			public UILabel _CountLabel;

			public void SetActiveAndText()
			{
				if(_CountLabel != null)
				{
					// The badge is visible only when the count is positive.
					_CountLabel.transform.parent.gameObject.SetActive(_Count > 0);
					_CountLabel.text = _Count.ToString();
				}
			}

			public void Reset()
			{
				if(_CountLabel != null)
				{
					// The count is zeroed only when a label is assigned.
					_CountLabel.transform.parent.gameObject.SetActive(false);
					_Count = 0;
				}
			}
		}

		public List<BagCategoryCount> _BagCategoryCount;

		/// <summary>
		/// Badge for one bag tab, matched by bag ID.
		/// </summary>
		[System.Serializable]
		public class BagCategoryCount
		{
			public string _BagID;
			public UILabel _TabCountLabel;

			[HideInInspector]
			public int _Count;

			public void SetActiveAndText()
			{
				_TabCountLabel.transform.parent.gameObject.SetActive(_Count > 0);
				_TabCountLabel.text = _Count.ToString();
			}

			public void Reset()
			{
				if(_TabCountLabel != null)
				{
					_TabCountLabel.transform.parent.gameObject.SetActive(false);
					_Count = 0;
				}
			}
		}

		public List<SubArticlesCount> _SubCategoryCount;
	}
}
