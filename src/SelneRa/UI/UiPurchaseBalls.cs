/*
 * Lists ball articles grouped by bag type in a scrolling shop panel, with one header, one grid and
 * one tab toggle per bag. ShowBallsUi builds the groups on the first call through PopulateItems,
 * which selects the default tab once the parent table has laid out; later calls only switch a
 * toggle. The lists mBallMenuItems, mBalls and mBagTypes are appended together, so index i
 * describes one card, and RefreshCards relies on this. Scrolling selects a tab from the header
 * positions, and a tab change springs the scroll view to that header. RefreshCardsCount recomputes
 * the owned count for each group and clears item-history entries for the current tab.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using SelneRa.SoccerHeroes;
using SelneRa.SoccerHeroes.Gameplay;
using SelneRa.SoccerHeroes.ItemsHistory;
using SelneRa.SoccerHeroes.Gameplay.Ball;
using SelneRa.SoccerHeroes.Gameplay.Bag;

namespace SelneRa.UI
{
	public class UiPurchaseBalls : GuiPanel
	{
		/// <summary>
		/// Binds one bag type to its category header and tab toggle. The constructor writes the
		/// localized type name onto both, finds the count label on the parent of the toggle sprite,
		/// and finds the tooltip child by name.
		/// </summary>
		public class BallGroup
		{
			public string _Type;
			public CGWidget _CategoryHeader;
			public UIToggle _ToggleButton;
			public UIWidget _Widget;
			public CGWidget _CGWidget;
			public UILabel _CountLabel;
			public CGWidget _ToolTip;
			public int _Count;

			public BallGroup( string type, CGWidget categoryHeader, UIToggle toggle)
			{
				_Type = type;
				_ToggleButton = toggle;
				_CategoryHeader = categoryHeader;
				_Widget = _CategoryHeader.GetComponent<UIWidget>();
				categoryHeader.SetText (Localization.Get(((object)_Type).ToString().ToLower()), true);
				_CGWidget = toggle.GetComponent<CGWidget>();
				_CGWidget._Label.text = Localization.Get(((object)_Type).ToString().ToLower());
				_CountLabel = _CGWidget._Sprite.transform.parent.GetComponent<UILabel>();
				_ToolTip = _CGWidget.transform.Find("NewBall-notification - Disabled").GetComponent<CGWidget>();
			}

			public void SetActiveAndNotificationText()
			{
				if(_CountLabel != null)
				{
					// The count label is visible only for groups with at least one owned ball.
					_CountLabel.gameObject.SetActive(_Count > 0);
					_CountLabel.text = _Count.ToString();
				}
			}

			public void SetToolTip(bool active)
			{
				if(_ToolTip != null)
				{
					_ToolTip.gameObject.SetActive(active);
				}
			}

			public void Reset()
			{
				// When the group has no count label, neither the hiding nor the zeroing of _Count
				// happens.
				if(_CountLabel != null)
				{
					_CountLabel.gameObject.SetActive(false);
					_Count = 0;
				}
			}
		}

		public GameObject 				_BallMenuTemplate;
		public BallCategory 			_DefaultCategory;
		public float					_BagBannerDelay = 1f;
		public GameObject 				_TemplateTable;
		public UIGrid 					_SubToggleGrid;
		public UIScrollView				_ScrollView;
		public GameObject 				_SubToggle;
		public GameObject 				_BannerTemplate;
		public GameObject 				_BagBanner;
		public GameObject 				_Blocker;
		
		private List<BallGroup> 		mBallGroups = new List<BallGroup>();
		private List<string> 			mBagTypes = new List<string>();
		private List<AbstractArticle> 	mBalls = new List<AbstractArticle>();
		private List<UiBallsMenuItem> 	mBallMenuItems = new List<UiBallsMenuItem>();

		/// <summary>
		/// The first tab jump springs with strength 80 and every later jump with strength 8.
		/// </summary>
		bool mFirstSpring = true;

		public UITable					_ParentTable;
		/// <summary>
		/// PopulateItems leaves these bag ids out, and it also skips "Free" on its own.
		/// </summary>
		public string[] 				ExcludeBags = new string[] {"Free", "FTUE", "National"};
		/// <summary>
		/// Index into mBallGroups of the last tab turned on. RefreshCardsCount uses it to decide
		/// which history entries to remove.
		/// </summary>
		int mTabIndex = 0;
		ShopSalePromoItem mShopSalePromoItem;
		public const string mBallCardsPath = "purchaseballs.unity3d/Panel-PurchaseBalls";
		/// <summary>
		/// Set once the first table reposition has selected a tab. Until then OnTabChange does not
		/// refresh counts, and the reposition callback still runs its setup.
		/// </summary>
		bool mIsItemsPopulated = false;

		void Start()
		{
			if( _BackButton != null )
			{
				UIEventListener.Get(_BackButton.gameObject).onClick += delegate(GameObject go)
				{
					// Marks the ball slot dirty and restores the mannequin's earlier parts before
					// hiding.
					SetDirty(true, ArticleType.ball);
					if(Mannequin.Instance!=null)
					{
						Mannequin.Instance.RestoreOldParts();
					}
					Hide();
				};
			}

			_ScrollView.onMomentumMove += OnMomentumMove;
			_ScrollView.onStoppedMoving += OnStoppedMoving;
		}

		public void ShowBallsUi(string defaultTab = "")
		{
			Show();
			// Groups are built only on the first call. Later calls reuse them: an empty defaultTab
			// selects the first group, and a name with no group leaves the selection as it is.
			if (mBallGroups.Count == 0)
			{
				PopulateItems(ExcludeBags, defaultTab);
			}
			else
			{
				BallGroup group = string.IsNullOrEmpty(defaultTab) ? mBallGroups[0] : mBallGroups.Find(p => p._Type == defaultTab);
				if (group != null)
				{
					group._ToggleButton.value = true;
				}
			}
			// Subscribed on every show and removed in OnHidden, so any FSM state change while the
			// panel is shown hides it.
			DalvarenFSM.pInstance.OnStateChange += OnStateChange;
		}

		public override void Update()
		{
			base.Update ();
			// While the user drags, the tab is re-evaluated every frame. Momentum scrolling is
			// handled by OnMomentumMove instead.
			if (_ScrollView.isDragging)
			{
				CheckToggleStatus();
			}
		}

		private void OnMomentumMove()
		{
			CheckToggleStatus();
			// The blocker stays on until OnStoppedMoving fires.
			_Blocker.SetActive(true);
		}

		private void OnStoppedMoving()
		{
			_Blocker.SetActive(false);
		}

		private void CheckToggleStatus()
		{
			BallGroup category = null;
			for (int i = 0; i < mBallGroups.Count; i++)
			{
				// The loop keeps the last group in list order whose header lies above world y 0.
				// With headers at y 1.2, 0.4 and -0.3, the second group wins.
				if (mBallGroups[i]._CategoryHeader.transform.position.y > 0.0f)
				{
					category = mBallGroups[i];
				}
			}
			if (category != null && !category._ToggleButton.value)
			{
				// This runs while mTabIndex still names the previously active tab, so any history
				// entries for that tab are removed.
				RefreshCardsCount(true);
				category._ToggleButton.value = true;
			}
		}

		protected override void OnShown()
		{
			base.OnShown ();
			StartCoroutine (ShowBagBanner ());
		}

		protected override void OnHidden()
		{
			base.OnHidden ();
			// On hide, history entries for the current tab are cleared, and the shop and
			// bottom-bar counters are refreshed.
			RefreshCardsCount(true);
			UiShop.RefreshBallsCount();
			UiBottomBar.RefreshItemsHistoryCount();
			DalvarenFSM.pInstance.OnStateChange -= OnStateChange;
		}

		void PopulateItems(string[] excludedBags, string defaultTab = "")
		{
			UiLoadingCursor.Show(true);
            List<BallData> balls = LockerRoomLogic.articleCat.balls;
            List<string> bagtypes = BagManager.GetAllBagIDs("Normal").FindAll (delegate(string p) {
				return !excludedBags.Contains(p);
			});
			foreach (var type in bagtypes) {
				// A bag with no matching balls still gets a header, a grid and a toggle.
				if (balls != null && balls.Count > 0 && type != "Free") {
					List<BallData> ballByCategory = balls.FindAll (delegate(BallData p) {
                        return p._RarityType == type;
                    }); 

					ballByCategory = SortItems (ballByCategory);
					CGWidget widget = Utilities.Instantiate<CGWidget> (_BannerTemplate, type.ToUpper(), _ParentTable.gameObject.transform);
					widget.gameObject.SetActive(true);

					UIGrid ballGrid = Utilities.Instantiate<UIGrid> (_TemplateTable, "Grid", _ParentTable.gameObject.transform);
                    ballGrid.gameObject.SetActive(true);

					UIToggle subToggle = Utilities.Instantiate<UIToggle> (_SubToggle, "Toggle-" + type, _SubToggleGrid.transform);
					// Toggles start off, so the reposition callback below decides which tab is on.
					subToggle.startsActive = false;
					subToggle.gameObject.SetActive(true);
					BallGroup ballGroup = new BallGroup(type, widget, subToggle);
					mBallGroups.Add(ballGroup);

					for (int i = 0; i < ballByCategory.Count; i++) {
						if (ballByCategory [i] != null) {
							// A sale ball is listed only if the user already owns it.
							if (ballByCategory[i].isSale && !BallSystemManager.IsOwned(ballByCategory[i].ID))
							{
								continue;
							}
							// Each card object is named by its ball ID, which lets the tutorial
							// block find it with GameObject.Find and read its name back as an
							// article ID.
							UiBallsMenuItem ballMenuItem = Utilities.Instantiate<UiBallsMenuItem> (_BallMenuTemplate, ballByCategory [i].ID, ballGrid.transform);
							AbstractArticle ball = LockerRoomLogic.articleCat.GetArticle(ArticleType.ball, ballByCategory[i].ID);
							// These three appends stay together so the lists keep equal length and
							// matching indices.
							mBallMenuItems.Add(ballMenuItem);
							mBalls.Add(ball);
							mBagTypes.Add(type);
							ballMenuItem.UpdateTemplate((BallData)ball, type);
							ballMenuItem.gameObject.SetActive(true);
						}
					}
					ballGrid.DelayedReposition ();
					_SubToggleGrid.DelayedReposition ();
				}
			}
			_ParentTable.gameObject.SetActive (true);
            // This runs after the parent table repositions, so header positions are laid out
            // before a tab is selected.
            UITable.OnReposition listnerOnReposition = delegate()
            {
                UiLoadingCursor.Show(false);
				if (!mIsItemsPopulated)
				{
					if ( !string.IsNullOrEmpty (defaultTab) )
					{
						// A default tab that is not among the listed bag ids selects nothing.
						if (bagtypes.Contains(defaultTab))
						{
							mBallGroups.Find (delegate(BallGroup p) {
								return p._Type == defaultTab;
							})._ToggleButton.value = true;
						}
					}
					else
					{
						// Without a default tab, the group for the first listed bag id is turned
						// on.
						mBallGroups.Find (delegate(BallGroup p) {
                            return p._Type == bagtypes [0];
                        })._ToggleButton.value = true;
					}

					RefreshCardsCount(false);
					mIsItemsPopulated = true;
					// Clearing the listener keeps later table repositions from rerunning this
					// setup.
					_ParentTable.onReposition = null;

					// The highlight tutorial starts only when a first unlocked ball has been
					// recorded, the intro tutorial is complete, and the highlight tutorial is not
					// yet complete.
					if (UserData.HasKey("FirstUnlockedBallKey") 
						&& Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialIntroduceBallsShop") 
						&& !Singleton<TutorialManager>.Instance.IsTutorialComplete("TutorialHighlightUnlockedBall"))
					{
						var fbgo = GameObject.Find(UserData.GetString("FirstUnlockedBallKey"));
						var tt = Singleton<TutorialManager>.Instance.GetTutorial("TutorialHighlightUnlockedBall");
						tt.target = fbgo.GetComponent<BoxCollider>();
						Singleton<TutorialManager>.Instance.StartTutorial("TutorialHighlightUnlockedBall");

						// The target's object name is used as the article ID to find its rarity,
						// and that tab is opened.
						var article = CatalogueManager.GetArticleByID(tt.target.name);

						var ballGroup =  mBallGroups.Find (delegate(BallGroup p) {
							return p._Type == article._RarityType; } );
						ballGroup._ToggleButton.value = true;

						Singleton<TutorialManager>.Instance.OnTutorialFinsihed += HandleOnTutorialFinish;
					}
				}
            };
            _ParentTable.DelayedReposition(listnerOnReposition);
		}

		void HandleOnTutorialFinish (Tutorial inTutorial)
		{
			if (inTutorial.name == "TutorialHighlightUnlockedBall")
			{
				// The card is matched by its displayed name against the catalogue name of the
				// tutorial target, and then its popup opens.
				var item  = mBallMenuItems.Find (i => i._Name.text == CatalogueManager.GetArticleByID(Singleton<TutorialManager>.Instance.GetTutorial("TutorialHighlightUnlockedBall").target.name).name);
				if (item != null)
				{
					item.SetupBallPopUp();
				}
				Singleton<TutorialManager>.Instance.OnTutorialFinsihed -= HandleOnTutorialFinish;
			}

		}

		void OnBallEquipped()
		{	
			// Unsubscribes first so the handler runs once per subscription. The loading cursor
			// stays up until OnTutorialStarted sees the next tutorial begin.
			Mannequin.Instance.OnLoadingPlayerOutfitFromDatabase -= OnBallEquipped;
			UiLoadingCursor.Show(true);
			Singleton<TutorialManager>.Instance.OnTutorialStarted += OnTutorialStarted;
			StartCoroutine(StartNextTutorial("TutorialHighlightBagBanner", 1.5f));
		}

		void OnTutorialStarted(Tutorial inTutorial)
		{
			Singleton<TutorialManager>.Instance.OnTutorialStarted -= OnTutorialStarted;
			UiLoadingCursor.Show(false);
		}

		IEnumerator StartNextTutorial(string inTutorialName, float inDelay = 0 )
		{
			// Three end-of-frame waits come before the delay, so with inDelay 1.5 the tutorial
			// starts three frames plus 1.5 seconds later.
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			yield return new WaitForSeconds(inDelay);
			Singleton<TutorialManager>.Instance.StartTutorial(inTutorialName);
		}

		public void RefreshCards()
		{
			for (int i = 0; i < mBallMenuItems.Count; i++) {
				// Relies on the three lists being index-aligned by PopulateItems.
				mBallMenuItems[i].UpdateTemplate((BallData)mBalls[i], mBagTypes[i]);
			}
		}

		public void UpdatePreviousMenuItemStatus()
		{
			// Finds the card flagged as in use, if any, and returns it to its owned display state.
			UiBallsMenuItem previousMenuItem = mBallMenuItems.Find(p => p.mInUse);
			if (previousMenuItem)
			{
				previousMenuItem.SetOwnedStatus();
			}
		}

		public void OnTabChange()
		{
			// Tab changes that happen while the user drags are ignored here, so the view is not
			// sprung under the user's finger.
			if (!_ScrollView.isDragging)
			{
				float startY;
				Vector3 destination;
				for (int i = 0; i < mBallGroups.Count; i++)
				{
					if (mBallGroups[i] != null && mBallGroups[i]._ToggleButton.value)
					{
						mTabIndex = i;
						mBallGroups[i]._CGWidget._Sprite.GetComponent<Anim3D>().Play("Active");
						// The target y is the negated header local y minus the header widget's
						// height. A header at local y -600 with height 80 gives 520.
						startY = mBallGroups[i]._CategoryHeader.transform.localPosition.y * -1 - mBallGroups[i]._Widget.height;
						destination = new Vector3(_ScrollView.transform.localPosition.x, startY, 0.0f);
						mBallGroups[i]._CategoryHeader.GetComponent<Anim3D>().PlayDefaultAnim();
						if (mFirstSpring)
						{
							SpringPanel.Begin(_ScrollView.gameObject, destination, 80);
							mFirstSpring = false;
						}
						else
						{
							SpringPanel.Begin(_ScrollView.gameObject, destination, 8);
						}
					}
					else
					{
						mBallGroups[i]._CGWidget._Sprite.GetComponent<Anim3D>().PlayDefaultAnim();					
					}
				}
				// Before the first population finishes, counts are left to the reposition
				// callback.
				if (mIsItemsPopulated)
				{
					RefreshCardsCount(true);
				}
			}
		}

		public void OnTabButtonClicked()
		{
			mBallGroups[mTabIndex]._CategoryHeader.GetComponent<Anim3D>().PlayDefaultAnim();
			RefreshCardsCount(true);
		}

		public void OnBagIconClicked()
		{
			UiShop.ChangeTab("Bags");
		}


		private void SetDirty(bool inStatus, ArticleType? inType)
        {
			// Only the flag matching inType changes. A null or unlisted type changes nothing.
			if(inType == ArticleType.shirt) 			Mannequin.Instance.pShirtDirty = inStatus;
			else if (inType == ArticleType.shoes) 		Mannequin.Instance.pShoesDirty = inStatus;
			else if (inType == ArticleType.socks) 		Mannequin.Instance.pSocksDirty = inStatus;
			else if (inType == ArticleType.hair)  		Mannequin.Instance.pHairDirty = inStatus;
			else if (inType == ArticleType.skin)  		Mannequin.Instance.pSkinDirty = inStatus;
			else if (inType == ArticleType.shorts) 		Mannequin.Instance.pShortsDirty = inStatus;
			else if (inType == ArticleType.ball) 		Mannequin.Instance.pBallDirty = inStatus;
		}

		void OnStateChange()
		{
			// Unity's overloaded null comparison is true once this panel is destroyed, so a late
			// event does not call Hide on a dead object.
			if(this!=null)
			{
				Hide();
			}
		}
		protected override void OnDestroy ()
		{
			base.OnDestroy ();
			// Unloads the panel's bundle when the panel is destroyed, if that bundle is loaded.
			if(ResourceManager.IsAssetLoaded(mBallCardsPath))
			{
				ResourceManager.Unload (mBallCardsPath, false, true);
			}
		}
		private List<BallData> SortItems(List<BallData> inItems) 
		{
			List<BallData> rtn_items = new List<BallData>();

			// Order is the equipped ball first, then owned balls, then unowned balls, each group
			// ascending by speed factor plus curl amount. Owned sums of 3.5 and 2.0 come out as
			// 2.0 then 3.5. The equipped item is also removed from the caller's list.
			BallData equippedItem = inItems.Find(p => Mannequin.Instance[ArticleType.ball].ID == p.ID);
			if (equippedItem)
			{
				rtn_items.Add(equippedItem);
				inItems.Remove(equippedItem);
			}

			List<BallData> ownedItems = inItems.FindAll(p => BallSystemManager.IsOwned(p.ID));
			ownedItems.Sort((x, y) => (x._SpeedFactor + x._CurlAmount).CompareTo(y._SpeedFactor + y._CurlAmount));
			rtn_items.AddRange(ownedItems);

			List<BallData> unOwnedItems = inItems.FindAll(p => !BallSystemManager.IsOwned(p.ID));
			unOwnedItems.Sort((x, y) => (x._SpeedFactor + x._CurlAmount).CompareTo(y._SpeedFactor + y._CurlAmount));
			rtn_items.AddRange(unOwnedItems);

			return rtn_items;
		}


        private void RefreshCardsCount(bool removeFromHistory)
		{
			if (mBallGroups != null && mBallGroups.Count > 0)
			{
				mBallGroups.ForEach(p => {
					p.Reset();
					// Every group is reset, and only the Premium group gets its tooltip turned on
					// and its label animation replayed.
					p.SetToolTip(p._Type == "Premium");
					if (p._Type == "Premium")
					{
						((Anim3D)p._CGWidget._Label.transform.parent.GetComponent(typeof(Anim3D))).PlayDefaultAnim();
					}
				});
				List<ItemHistory.ItemHistoryInfo> history_info = CGItemsHistoryManager.GetAllItemsForType("IH_BallCards");
				if (history_info.Count > 0)
				{
					for (int i = 0; i < history_info.Count; i++)
					{
						BallGroup ballgroup = mBallGroups.Find(p => p._Type == CatalogueManager.GetArticleByID(history_info[i]._Id)._RarityType);
						// An entry is removed only if its ball belongs to the current tab and
						// removeFromHistory is true. With false, this loop removes nothing.
						if (ballgroup != null && mBallGroups[mTabIndex]._Type == ballgroup._Type)
						{
							if (removeFromHistory == true)
							CGItemsHistoryManager.RemoveItem(history_info[i]._Id);
						}
					}
				}

				for (int i = 0; i < mBallGroups.Count; i++)
				{
					// The count is the number of owned balls whose rarity matches the group type,
					// so three owned Premium balls show 3 on the Premium toggle.
					mBallGroups[i]._Count = BallSystemManager.GetOwnedList().FindAll(p => p._RarityType == mBallGroups[i]._Type).Count;
					mBallGroups[i].SetActiveAndNotificationText();
				}
			}	
		}

		void OnGrandParentTableRepositioned ()
		{
			_ScrollView.ResetPosition();
		}

		IEnumerator ShowBagBanner()
		{
			// The bag banner appears _BagBannerDelay seconds after the panel is shown, which is
			// one second by default.
			yield return new WaitForSeconds (_BagBannerDelay);
			_BagBanner.SetActive (true);
			_BagBanner.GetComponent<Anim3D>().PlayDefaultAnim();
		}
	}
}
