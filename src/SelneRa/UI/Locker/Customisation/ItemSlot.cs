/*
 * Drives one shop slot for either a single article or an outfit. SetItem or SetOutfit copies
 * price, currency, ownership and equipped state from the data, then UpdateUI redraws labels, cost
 * widgets, badges and the buy button from those flags. The Locked setter and UpdateBuyButtonStatus
 * also end in UpdateUI. Icons load asynchronously through ResourceManager, and OnIconLoadEvent
 * picks which of two textures shows each one and at what size. OnSelected and OnDeSelected toggle
 * the buy button, whose click raises OnBuyClicked for any listener that subscribed after the slot
 * was enabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelneRa.UI.Locker.Customisation
{
    /// <summary>
    /// This handles an single IconSlot generation and purchase functions.
    /// Also handles flipping to show information about the item.
    /// </summary>
    public class ItemSlot : CGUI
    {
        public int optionID;

        /// <summary>
        /// Event raised when the buy button is clicked.
        /// </summary>
        public event Action<ItemSlot> OnBuyClicked;

        /// <summary>
        /// This is set from the article or outfit ID. UpdateUI looks up the new-item count with it,
        /// and UpdateSortName uses it as the name of owned items that are not new.
        /// </summary>
        public string keyID = string.Empty;

        /// <summary>
        /// SetItem clears this only when the article changes, so setting the same article again
        /// skips reloading its icon.
        /// </summary>
        public bool _TextureLoaded;
        public UISprite iconSprite;
        public UITexture iconTexture;
        public UITexture _NonBagItem;
        public UISprite iconBG;        
        public UISprite iconStroke;
        public UISprite _NewIcon;
        public UILabel nameLabel;
        public UILabel infoLabel;
        public UILabel saleLabel;
        public UILabel freeLabel;
        public GameObject _EquipedGroup;
        public UITweener flipAnim;
        public GameObject backSparkles;
        public CGWidget _SoftCurrencyCostWidget;
        public CGWidget _HardCurrencyCostWidget;
        public CGWidget _BuyButtonCostWidget;
        public GameObject _BuyButton;
        public GameObject _LockedState;
        public UILabel _BagType;
        public UISprite _RarityBase;
        /// <summary>
        /// This is the widget width and height given to outfit icons; article icons take theirs
        /// from _SizeInfo by type.
        /// </summary>
        public Vector2 _FlagSizeInfo;

        public List<BagColorInfo> _BagColorInfo;
        public List<ArticleSizeInfo> _SizeInfo;

        private int _cost;
        private string _name = string.Empty;
        private bool _locked, _isFlipped, _isOutfit, _isNew, misFree, _isSale, _isEquipped, _isPurchaseble;
        private OutfitData _outfit;
        private string mBagId;

        private CurrencyType mCurrencyType;
        public OutfitData outfit { get { return _outfit; } }
        public CurrencyType CurrencyType { get { return mCurrencyType; } }

        private AbstractArticle _article;
        public AbstractArticle article { get { return _article; } }

        public int cost { get { return _cost; } }
        public bool IsNew { get { return _isNew; } }
        public bool IsSale { get { return _isSale; } }
        public bool isOutfit { get { return _isOutfit; } }

        //  Player has purchased the item and it is equipped to player controller
        public bool IsEquipped { get { return !Locked && _isEquipped; } set { Locked = !value; _isEquipped = value; } }

        // Same as IsEquipped is true but not in server.
        public bool IsPreviewed { get { return Locked && _isEquipped; } }

        // Player has the item
        public bool IsOwned { get { return !Locked; } }

        /// <summary>
        /// This flag indicates if the locked item can turn to unlock state. 
        /// This cannot become 'true' if item is in unlocked state.
        /// </summary>
        public bool IsPurchasable { get { return _isPurchaseble; } }

        //  Item is locked but player get a change to purchase this item.
        //  This will be true even after player clicks on the buy button, to know
        //  the user really gonna buy the item or just confirming selected item description.
        //  To reset the state user has to click on info button again
        public bool IsBuyInProcess { get { return _BuyButton != null && _BuyButton.gameObject.activeSelf; } }
        
        /// <summary>
        /// Setting this redraws the slot. SetItem and SetOutfit write _locked directly, so UpdateUI
        /// runs only once at the end of each.
        /// </summary>
        public bool Locked {  
            get { return _locked; } 
            set { 
                _locked = value; 
                UpdateUI(); 
            } 
        }

        public bool LockedOut { get { return Locked && !IsPurchasable; } }
        
        /// <summary>
        /// Worked through, this holds only for a locked, purchasable item with no visible buy
        /// button, because a locked item is never IsEquipped. ShowCost shows the cost widgets only
        /// then.
        /// </summary>
        public bool CanPurchase { get { return !IsEquipped && !IsOwned && !LockedOut && !IsBuyInProcess; } }


        private void Start()
        {
            infoLabel.enabled = false;
        }

        private void OnEnable()
        {
            // Clearing the event drops any listeners from earlier use of this slot, so a listener
            // must subscribe after the slot is enabled. The buy button is then hidden, and its
            // click handler is removed if the button was shown.
            OnBuyClicked = null;
            EnableBuy(false);
        }

        private void OnDestroy()
        {
        }

        /// <summary>
        /// When item is selected by user, even if item is not unlocked in server,
        /// user can get start using this article/outfit.
        /// </summary>
        public void OnSelected()
        {
            _isNew = false;
            // An owned item becomes equipped and a locked one does not. The buy button is shown
            // only for a locked item that can be purchased.
            _isEquipped = !Locked;            
            UpdateBuyButtonStatus(!IsOwned && IsPurchasable);
        }

        /// <summary>
        /// When has been deselected by user or system, store back the state.
        /// </summary>
        /// <param name="equippedState">if true, item is considered as equipped otherwise this becomes unequipped</param>
        public void OnDeSelected(bool equippedState)
        {
            // The buy button is always hidden here. Passing true for a locked item makes
            // IsPreviewed true.
            _isEquipped = equippedState;
            UpdateBuyButtonStatus(false);
        }

        public void UpdateBuyButtonStatus(bool status)
        {
            EnableBuy(status);
            UpdateUI();
        }

        public void SetItem(AbstractArticle articleData, bool isPurchaseble = false)
        {
            _isPurchaseble = isPurchaseble;
            _isOutfit = false;
            if (_article != articleData)
            {
                _TextureLoaded = false;
            }
            _article = articleData;
            _cost = articleData.cost;
            // Ownership comes from the user data, not from the article. It is written to _locked
            // so no redraw runs before the remaining fields are set.
            _locked = !UserData.pInstance.IsItemOwned(articleData.ID);
            _name = article.name;
            _isSale = article.isSale;
			mCurrencyType = articleData._CurrencyType;
            mBagId = articleData._RarityType;
            keyID = articleData.ID;
            misFree = false;
            
            // misFree ends true only if the article is not locked and its ID appears in
            // Data.Persistent._Articles. The loop stops at the first match.
            foreach (var articles in Data.Persistent._Articles)
            {
                if (!articleData.locked && articles._ArticleID == keyID)
                {
                    misFree = true;
                    break;
                }
                else
                {
                    misFree = false;
                }
            }

            // The item counts as equipped when the mannequin wears an article of this type with
            // the same ID. An empty slot or a different ID gives false.
            _isEquipped = Mannequin.Instance[_article.type] != null && Mannequin.Instance[_article.type].ID == _article.ID;
            UpdateUI();
        }

        public void SetOutfit(OutfitData outfitData, bool isPurchaseble = false)
        {
            _isPurchaseble = isPurchaseble;
            _isOutfit = true;
            _outfit = outfitData;
            _cost = outfitData._Cost;
            _name = outfitData.name;
            _locked = !outfit.isOwned;
            _isSale = outfit.isSale;
            keyID = outfitData.ID;
			mCurrencyType = outfitData.pCurrencyType;
            // New here means owned but not yet in the clothing history. UpdateUI, called next,
            // recomputes _isNew from the items history manager.
            _isNew = outfit.isOwned && !Data.Persistent.clothingHistory.Contains(keyID);

            // The outfit counts as equipped only if it is owned and the mannequin is wearing it.
            _isEquipped = _outfit.IsWearingOutfit(Mannequin.Instance) && !_locked;
            UpdateUI();
        }

        public void UpdateUI()
        {
            if (_isOutfit)
            {
                SetOutfitUI();
            }
            else
            {
                SetArticleUI();
            }        

            _isNew = SelneRa.SoccerHeroes.ItemsHistory.CGItemsHistoryManager.GetCountForItem(keyID) > 0;
            // For outfits the && stops before article.type is read, so only article slots can show
            // the bag group.
            _BagType.transform.parent.gameObject.SetActive(!_isOutfit && (article.type != ArticleType.face));
            if (_NewIcon != null)
            {
                _NewIcon.gameObject.SetActive(_isNew);
            }
            // The sale badge shows only while the item is locked, on sale and not equipped. The
            // free badge shows whenever misFree holds and the item is not equipped.
            saleLabel.gameObject.SetActive(Locked && IsSale && !IsEquipped);
            freeLabel.gameObject.SetActive(misFree && !IsEquipped);

            if (_EquipedGroup != null)
            {
                _EquipedGroup.SetActive(IsEquipped);
            }
            
            // A visible buy button is hidden once the item is owned. A hidden button is never
            // shown here, only through UpdateBuyButtonStatus.
            if (IsBuyInProcess)
            {
                EnableBuy(!IsOwned);
            }

            if (_LockedState != null)
            {
                _LockedState.SetActive(LockedOut);
            }
            
            ShowCost(CanPurchase);
        }

        public void UpdateSortName()
        {
            // A locked item is named with a marker character, then the cost, then the display
            // name. The marker is '#' plus the digit count, so a cost with fewer digits sorts
            // first: 99 gets '#'+2 = '%' and 100 gets '#'+3 = '&'. For a sale item the marker is '
            // ' plus the count, so a sale cost of 250 gets '#' and sorts ahead of non-sale costs
            // with as many digits.
            if (_locked)
            {
                string strCost = _cost.ToString();
                int charCount = strCost.ToCharArray().Length;
                char padding = '#';
                if (_isSale)        //  will be shown before non-sale items and after owned items
                {
                    padding = ' ';
                }

                padding += (char)charCount;

                strCost = padding + strCost;
                name = strCost + _name;
            }
            else if(_isNew)
            {
                // A new owned item gets a single leading space, which sorts before every marker
                // above because each marker adds at least 1.
                char padding = ' ';
                name = padding + _name;
            }
            else
            {
                name = keyID;
            }
        }

        #region Private methods

        void EnableBuy(bool state)
        {
            // The listener changes only when the button's active state changes, so repeated calls
            // with the same state do not add the click handler again.
            if (_BuyButton != null && _BuyButton.gameObject.activeSelf != state)
            {
                _BuyButton.gameObject.SetActive(state);
                if (state)
                {
                    UIEventListener.Get(_BuyButton.gameObject).onClick += HandleOnBuyClicked;
                }
				else
				{
					UIEventListener.Get(_BuyButton.gameObject).onClick -= HandleOnBuyClicked;
				}
            }
        }

        void ShowCost(bool state)
        {
            string amountStr = _cost.ToString();

            // Both cost widgets get the amount, but each one is shown only when its currency
            // matches and state is true. The buy button's cost text is set in every case.
            var isSoftCurrency = mCurrencyType == CurrencyType.SoftCurrency;
            if (_SoftCurrencyCostWidget != null)
            {
                _SoftCurrencyCostWidget.SetText(amountStr, true);
                _SoftCurrencyCostWidget.gameObject.SetActive(isSoftCurrency && state);        
            }

            var isHardCurrency = mCurrencyType == CurrencyType.HardCurrency;
            if (_HardCurrencyCostWidget != null)
            {
                _HardCurrencyCostWidget.SetText(amountStr, true);
                _HardCurrencyCostWidget.gameObject.SetActive(isHardCurrency && state);
            }

            _BuyButtonCostWidget.SetText(amountStr, true);
        }

        void SetArticleUI()
        {
            nameLabel.text  =   _article.name.ToUpper();           
            infoLabel.text  =   _article.info;
            LoadArticleTexture();

            if (_BagColorInfo != null)
            {
                // Every entry whose _Id equals the bag id sets the rarity colour, so the last
                // match wins. With no match the colour is left as it was.
                _BagColorInfo.ForEach(p => {
                    if (!string.IsNullOrEmpty(mBagId) && p._Id == mBagId)
                    {
                        if (_RarityBase != null)
                        {
                            _RarityBase.color = p._Color;
                        }
                    }                    
                });
            }

            // Face articles and articles without a bag id hide the bag label.
            if (_BagType != null && !string.IsNullOrEmpty(mBagId) && article.type != ArticleType.face)
            {
                _BagType.gameObject.SetActive(true);
                _BagType.text = mBagId.ToUpper();
            }
            else
            {
                _BagType.gameObject.SetActive(false);
            }
        }

        void SetOutfitUI()
        {
            nameLabel.text   =  _outfit.name.ToUpper();
            infoLabel.text  =   _outfit.Info;     

            // The outfit icon is requested again from the flags bundle on every redraw, while
            // LoadArticleTexture loads an article icon only until _TextureLoaded is set.
            string path = "lockerroomflags.unity3d/" + outfit.ID;
            ResourceManager.Load(path, OnIconLoadEvent);
        }
		
		void LoadArticleTexture()
		{
			// The icon loads once per article. SetItem clears _TextureLoaded when the slot is
			// given a different article.
			if(article && !_TextureLoaded)
			{
				string bundleName = CatalogueManager.GetBundleNameByType(_article.type, _article.ID);
                ResourceManager.Load(bundleName, OnIconLoadEvent);
			}
		}

        void Flip()
        {
            if (flipAnim == null)
            {
                return;
            }

            // Flip turns the slot over, plays the tween forward and registers OnTweenDone for its
            // end; in NGUI's EventDelegate the true argument makes that registration one-shot.
            // OnTweenDone swaps what is visible and plays the tween back.
            _isFlipped = !_isFlipped;
            flipAnim.Play(true);
            EventDelegate.Add(flipAnim.onFinished, OnTweenDone, true);
        }

        #endregion Private methods

        #region Event Handlers
        private void HandleOnBuyClicked(GameObject inObj)
        {
            if(OnBuyClicked != null)
            {
                OnBuyClicked(this);
            }
        }

        void HandleOnInfoClicked()
        {
            Flip();
        }        

        void OnIconLoadEvent(ResourceEvent inEvent, string inPath, System.Object inObject, System.Object inUserData)
        {
            if (inEvent == ResourceEvent.COMPLETE)
            {
                var texSize = Vector2.zero;
                iconTexture.mainTexture = inObject as Texture2D;
                _TextureLoaded = true;
                // Both textures are hidden first, and one of them is shown again below.
                iconTexture.gameObject.SetActive(false);
                _NonBagItem.gameObject.SetActive(false);

                ArticleSizeInfo sizeInfo = null;
                if (article != null)
                {
                    sizeInfo = _SizeInfo.Find(p => p._Type == article.type);
                }

                if (isOutfit)
                {
                    texSize = _FlagSizeInfo;
                }
                else
                {
                    // An article icon takes its size from the _SizeInfo entry whose type matches
                    // the article.
                    texSize = sizeInfo._IconSize;
                }

                // && binds tighter than ||, so iconTexture shows non-face articles and unowned
                // outfits, while owned outfits and face articles go to _NonBagItem.
                if (_article != null && _article.type != ArticleType.face && !isOutfit || (isOutfit && !IsOwned))
                {
                    iconTexture.gameObject.SetActive(true);
                    iconTexture.mainTexture = inObject as Texture2D;
                    iconTexture.width = (int)texSize.x;
                    iconTexture.height = (int)texSize.y;
                }
                else if (isOutfit || (_article.type == ArticleType.face))
                {
                    _NonBagItem.gameObject.SetActive(true);
                    _NonBagItem.mainTexture = inObject as Texture2D;                    
                    _NonBagItem.width = (int)texSize.x;
                    _NonBagItem.height = (int)texSize.y;
                }
            }
            else if (inEvent == ResourceEvent.ERROR)
            {
                // On error the message is logged and _TextureLoaded is left as it was, so a later
                // redraw requests an article icon again.
                CGDebug.Log("Failed to load the icon texture for " + inPath);
            }
        }

        void OnTweenDone()
        {
            iconSprite.enabled = !_isFlipped;                     
            // Sparkles appear only on the front face, and only for locked items.
            backSparkles.SetActive(!_isFlipped && _locked);
            infoLabel.enabled = _isFlipped;
            flipAnim.Play(false);
        }
        #endregion Event Handlers

        #region Needed
        Vector3 GetNewSize(Vector2 size, Vector2 targetSize)
        {
            // If size fits within targetSize it comes back unchanged. Otherwise the longer side
            // takes its target and the other side is scaled by the aspect ratio: 400×200 into
            // 100×100 gives aspect 2, width 400-(400-100) = 100 and height 50. A square wider than
            // targetSize.x takes targetSize.y on both sides.
            if (size.x > targetSize.x || size.y > targetSize.y)
            {
                if (size.x > size.y)
                {
                    float aspect = size.x / size.y;

                    float upscaledWidth = size.x - (size.x - targetSize.x);
                    float upscaledHeight = upscaledWidth / aspect;
                    Vector3 scale = new Vector3(upscaledWidth, upscaledHeight, 1);
                    return scale;
                }
                else if (size.y > size.x)
                {
                    float aspect = size.y / size.x;

                    float upscaledHeight = size.y - (size.y - targetSize.y);
                    float upscaledWidth = upscaledHeight / aspect;
                    Vector3 scale = new Vector3(upscaledWidth, upscaledHeight, 1);
                    return scale;
                }
                else if (size.x == size.y && size.x > targetSize.x)
                {
                    float upscaled = (size.x - (size.x - targetSize.y));
                    Vector3 scale = new Vector3(upscaled, upscaled, 1);
                    return scale;
                }
                else
                {
                    return size;
                }
            }

            return size;
        }

        public override string ToString()
        {
            return "Name: " + name + ", keyID: " + keyID + ", isEquipted: " + _isEquipped + ", isNew: " + _isNew +
                ", IsOutfit: " + _isOutfit + ", isLocked: " + _locked + ", isSale: " + _isSale + ", Cost: " + _cost +
                ", CurrencyType: " + mCurrencyType.ToString() + ", isPurchaseble: " + _isPurchaseble;
        }

        #endregion Needed

        [Serializable]
        public class BagColorInfo
        {
            /// <summary>
            /// OnIconLoadEvent never reads this. SetArticleUI matches _Id against the article's
            /// rarity type and gives _Color to _RarityBase.
            /// </summary>
            public string _Id;
            public Color _Color;
        }

        [Serializable]
        public class ArticleSizeInfo
        {
            public ArticleType _Type;
            /// <summary>
            /// The icon size used for one article type. It stays zero unless it is set for that
            /// type.
            /// </summary>
            public Vector2 _IconSize = Vector2.zero;
        }
    }
}
