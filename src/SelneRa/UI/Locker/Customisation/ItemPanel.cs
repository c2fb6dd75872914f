/*
 * Fills an NGUI grid with slot objects for clothing articles or outfits, reusing slot GameObjects
 * parked under a hidden pool transform before creating new ones from the prefab. For articles,
 * AddToItems grants gender-prefixed copies of owned items, sends the old slots back to the pool,
 * sorts the articles, creates one slot per article, fills the first batch at once and fills the
 * rest in a coroutine that then calls the stored completion callback. mSlotsList keeps the same
 * order as the sorted array, and the coroutine and the tutorial code both rely on those indices.
 * Clicks on slots go through OnSlotSelected, which tracks the previous, current and last locked
 * slot before raising OnOutfitClicked or OnItemClicked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using SelneRa.SoccerHeroes;
using SelneRa.SoccerHeroes.Gameplay.Avatar;
using SelneRa.SoccerHeroes.ItemsHistory;


namespace SelneRa.UI.Locker.Customisation
{
    public class ItemPanel : MonoBehaviour
    {
        /// <summary>
        /// OnSlotSelected invokes these two callbacks without a null check, so the owner must
        /// assign both before any slot can be clicked.
        /// </summary>
        public System.Action<ItemSlot> OnOutfitClicked;
        public System.Action<ItemSlot> OnItemClicked;
        public GameObject itemSlotPrefab;
        /// <summary>
        /// Slots at indices 0 to this value are filled in AddToItems, and the count is also the
        /// batch size in SetUpItems. With 10, slots 0–10 (eleven slots) are filled at once and the
        /// coroutine starts at 11.
        /// </summary>
        public int _InitialItemsToLoad = 10;
        public UIGrid _ItemTable;
        public UIScrollView _ScrollView;
        /// <summary>
        /// Holds recycled slots under an object that Awake deactivates, so pooled slots are hidden.
        /// Each new slot takes the pool's first child before the prefab is instantiated.
        /// </summary>
        public Transform _PoolObject;
        public Anim3D _ItemsAnim;
        private System.Action OnComplete;
        /// <summary>
        /// Starts at zero after RemoveAllItems and goes up by one per added slot, so each slot's
        /// optionID equals its index in mSlotsList.
        /// </summary>
        private int _currentItemCount = 0;
        private Vector3 _startPosition = Vector3.zero;
        private Vector3 _endPosition = Vector3.zero;
        private TweenPosition _tweenPosition;
        private List<ItemSlot> mSlotsList = new List<ItemSlot>();
        /// <summary>
        /// mPrevSlot is the slot to deselect on the next selection, mPreviousLockedSlot is the last
        /// locked slot selected, and mCurrentSlot is the last unlocked slot selected.
        /// </summary>
        private ItemSlot mPrevSlot;
        private ItemSlot mPreviousLockedSlot;
        private ItemSlot mCurrentSlot;

        public ItemSlot pCurrentSelectedItem { get { return mCurrentSlot; } }


        void Awake()
        {
            // Hides the template so that it never shows as a stray slot in the scene.
            itemSlotPrefab.SetActive(false);
			if (_PoolObject != null) _PoolObject.gameObject.SetActive(false);

            // Subscribing here is paired with unsubscribing in OnDestroy, so a destroyed panel
            // does not keep receiving tutorial events.
            TutorialManager.Instance.OnTutorialFinsihed += HandleOnTutorialFinsihed;
        }

        private void OnDestroy()
        {
            TutorialManager.Instance.OnTutorialFinsihed -= HandleOnTutorialFinsihed;
        }

        public void AddToItems(AbstractArticle[] articles, string filter = "", System.Action onComplete = null)
        {
            // Runs before sorting, so copies granted here already count as owned when SortItems
            // groups the articles.
            AddMissedItems(articles);

            // Clearing first makes mSlotsList[i] line up with the sorted articles[i] in the loop
            // below.
            RemoveAllItems();

            articles = SortItems(articles, filter);

            if (articles != null && articles.Length > 0)
            {
                for (int i = 0; i< articles.Length; i++)
                {
                    AddToItems(articles[i]);

                    if (i <= _InitialItemsToLoad)
                    {
                        mSlotsList[i].SetItem(articles[i], false);
                    }
                }
            }

            this.gameObject.SetActive(true);
            _ScrollView.ResetPosition();
            _ItemTable.Reposition();

            // A null argument keeps whatever callback an earlier call stored, and SetUpItems still
            // invokes that callback.
            if (onComplete != null) OnComplete = onComplete;

            // Stops a SetUpItems or CheckForTutorials started by an earlier call, which would
            // otherwise keep writing the old article array into the new slots.
            StopAllCoroutines();

            if (TutorialManager.Instance != null)
            {
               
                // The shirt tutorial is started only in the window after the equip-item tutorial
                // and before the shirt tutorial is complete.
                if (TutorialManager.Instance.IsTutorialComplete("TutorialEquipItem") && !TutorialManager.Instance.IsTutorialComplete("TutorialEquipShirt"))
                {
                    StartCoroutine(CheckForTutorials());
                }
            }

            StartCoroutine(SetUpItems(articles));
        }

        IEnumerator CheckForTutorials()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            // The tutorial state is checked again after the two frame waits, because it may have
            // changed in the meantime.
            if (TutorialManager.Instance != null)
            {
                if (TutorialManager.Instance.IsTutorialComplete("TutorialEquipItem") && !TutorialManager.Instance.IsTutorialComplete("TutorialEquipShirt"))
                {
                    // Index 1 is the first slot after the equipped article, which SortItems puts
                    // first. The tutorial starts only if that slot holds a shirt.
                    ItemSlot slot = mSlotsList[1];

                    if (slot.article.type == ArticleType.shirt)
                    {
                        Transform inShirt = slot.transform;
                        if (inShirt != null)
                        {
                            TutorialManager.Instance.GetTutorial("TutorialEquipShirt").target = inShirt.GetComponent<BoxCollider>();
                            yield return new WaitForEndOfFrame();
                            TutorialManager.Instance.StartTutorial("TutorialEquipShirt", false, null, string.Empty, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills slots from _InitialItemsToLoad + 1 to the end and waits one physics step whenever
        /// the index is a multiple of the batch size. With 10, it fills 11–20, yields, fills 21–30,
        /// yields, and so on. _InitialItemsToLoad must be above zero because it is the divisor, and
        /// articles must be the same sorted array that built mSlotsList.
        /// </summary>
        IEnumerator SetUpItems(AbstractArticle[] articles)
        {
            int current_idx = _InitialItemsToLoad + 1;
            yield return new WaitForEndOfFrame();

            while (current_idx < mSlotsList.Count)
            {
                mSlotsList[current_idx].SetItem(articles[current_idx], false);

                if (current_idx % _InitialItemsToLoad == 0)
                {
                    yield return new WaitForFixedUpdate();
                }

                current_idx++;
            }

            if (OnComplete != null) OnComplete();
        }

        private void HandleOnTutorialFinsihed(Tutorial obj)
        {
            // When the shirt tutorial ends, this replays a selection of slot 1: it raises
            // OnItemClicked, refreshes every slot, and then runs the full selection, which raises
            // OnItemClicked a second time.
            if (obj.name == "TutorialEquipShirt" && _ItemTable != null)
            {
                ItemSlot shirt = mSlotsList[1];
                if (shirt != null)
                {
                   
                    OnItemClicked(shirt);
                    UpdateUI();
                    OnSlotSelected(shirt);
                }                
            }
        }

        /// <summary>
        /// Drops articles for the other gender (Generic articles are kept) and returns the result
        /// in this order: the equipped article; owned articles with use history, by rarity Premium,
        /// Rare, Common; the other owned articles by rarity; then unowned articles by rarity.
        /// Articles with any other rarity string are left out.
        /// </summary>
        AbstractArticle[] SortItems(AbstractArticle[] inArticles, string inBagID)
        {
            List<AbstractArticle> inArtclesList = inArticles.ToList();

            inArtclesList.RemoveAll((p) =>
            { return p._Gender.ToString() != AvatarManager.GetCurrentGender() && p._Gender != AbstractArticle.Gender.Generic; });

            List<AbstractArticle> equippedItems = new List<AbstractArticle>();
            // Find returns null when nothing is equipped, and then the default article for the
            // first input's type is used. For that reason the input array must not be empty.
            equippedItems.Add(inArtclesList.Find((p) => Mannequin.Instance.IsEquippedItem(p)));

            if (equippedItems[0] == null)
            {
                equippedItems[0] = CatalogueManager.GetDefaultArticleByType(inArticles[0].type);
            }

            // Removing the lead article keeps it from being listed twice. If the lead is a default
            // article that is not in the list, Remove does nothing.
            inArtclesList.Remove(equippedItems[0]);

            //1 - equipped , 2 - owned, 3 - notowned
            inArtclesList.RemoveAll((p) => p.outfitItem);

            var owned_items = inArtclesList.FindAll((p) =>
            { return UserData.pInstance.IsItemOwned(p.ID); });

            // Owned articles whose history count is above zero are listed ahead of the other owned
            // ones. Each group is removed from owned_items so it is not added again below.
            List<AbstractArticle> usedOwnedItems = owned_items.FindAll((p) => CGItemsHistoryManager.GetCountForItem(p.ID) > 0);

            List<AbstractArticle> sortedPremiums = new List<AbstractArticle>();
            List<AbstractArticle> sortedRares = new List<AbstractArticle>();
            List<AbstractArticle> sortedCommons = new List<AbstractArticle>();

            if (usedOwnedItems != null && usedOwnedItems.Count > 0)
            {
                sortedPremiums = usedOwnedItems.FindAll(p => p._RarityType == "Premium");
                sortedRares = usedOwnedItems.FindAll(p => p._RarityType == "Rare");
                sortedCommons = usedOwnedItems.FindAll(p => p._RarityType == "Common");

                if (sortedPremiums != null && sortedPremiums.Count > 0)
                {
                    equippedItems.AddRange(sortedPremiums);
                    sortedPremiums.ForEach(o => owned_items.Remove(o));
                }

                if (sortedRares != null && sortedRares.Count > 0)
                {
                    equippedItems.AddRange(sortedRares);
                    sortedRares.ForEach(o => owned_items.Remove(o));
                  
                }

                if (sortedCommons != null && sortedCommons.Count > 0)
                {
                    equippedItems.AddRange(sortedCommons);
                    sortedCommons.ForEach(o => owned_items.Remove(o));
                }
            }

            equippedItems.AddRange(owned_items.FindAll((p) => p._RarityType == "Premium"));

            equippedItems.AddRange(owned_items.FindAll((p) => p._RarityType == "Rare"));
            equippedItems.AddRange(owned_items.FindAll((p) => p._RarityType == "Common"));
            
            // After this step only unowned articles remain, and they form the last group.
            inArtclesList.RemoveAll((p) => UserData.pInstance.IsItemOwned(p.ID));

            equippedItems.AddRange(inArtclesList.FindAll((p) => p._RarityType == "Premium"));
            equippedItems.AddRange(inArtclesList.FindAll((p) => p._RarityType == "Rare"));
            equippedItems.AddRange(inArtclesList.FindAll((p) => p._RarityType == "Common"));

            // Drops the lead entry when neither an equipped article nor a default one was found.
            equippedItems.RemoveAll((p)=> p == null);

            return equippedItems.ToArray();
        }

        /// <summary>
        /// Waits two frame ends and then starts the leave-locker tutorial.
        /// </summary>
        System.Collections.IEnumerator LeaveLockerRoom()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            TutorialManager.Instance.StartTutorial("TutorialLeaveLocker", false, null, string.Empty, null);
        }

        /// <summary>
        /// For each owned ID X, any article whose ID is its gender name plus "_" plus X, and that
        /// is not yet owned, is added to the owned items with a count of 1. For example, with
        /// gender name G and owned ID X, the article G_X is granted. Replace strips every
        /// occurrence of the prefix, not just the leading one.
        /// </summary>
        void AddMissedItems(AbstractArticle[] inArticles)
        {
            List<AbstractArticle> nonOwnedItems = inArticles.ToList();
            List<AbstractArticle> ownedItems = nonOwnedItems.FindAll((p) =>
            { return UserData.pInstance.IsItemOwned(p.ID); });

            for (int i = 0; i < ownedItems.Count; i++)
            {
                for (int j = 0; j < nonOwnedItems.Count; j++)
                {
                    string which_gender = nonOwnedItems[j]._Gender.ToString() + "_";
                        if (nonOwnedItems[j].ID.StartsWith(which_gender))
                        {
                            if (nonOwnedItems[j].ID.Replace(which_gender, string.Empty) == ownedItems[i].ID)
                            {
                                if (!UserData.pInstance.IsItemOwned(nonOwnedItems[j].ID))
                                {
                                    UserData.pInstance.AddToOwnedItems(nonOwnedItems[j].ID, 1, true);
                                }
                            }
                        }
                }
            }
        }

        public void UpdateUI()
        {
            List<ItemSlot> offerButtons = new List<ItemSlot>();

            // Reads the grid's children instead of mSlotsList. Pooled slots have been moved under
            // the pool, so only the current slots are refreshed.
            foreach (Transform child in _ItemTable.transform)
            {
                offerButtons.Add(child.GetComponent<ItemSlot>());
            }

            offerButtons.ForEach(child => {

                child.UpdateUI();
            });
        }

        /// <summary>
        /// The outfit path fills every slot at once through SetOutfit, with no coroutine and no
        /// completion callback. Inactive outfits get no slot.
        /// </summary>
        public void AddToItems(OutfitData[] outfits, bool purchasable)
        {
            RemoveAllItems();

            outfits = SortOutFitItems(outfits);

            if (outfits != null)
            {
                outfits.ToList().ForEach(x =>
                {
                    if (x.isActive)
                    {
                        AddToItems(x, purchasable);
                    }
                });

               
            }

            _ItemTable.Reposition();
        }

        public OutfitData[] SortOutFitItems(OutfitData[] outfitdata)
        {
            // A descending sort on a bool puts true first, so the equipped outfit comes first,
            // then owned outfits. The sort is stable, so input order is kept within each group.
            return outfitdata.OrderByDescending(x => x.HasEquiptedOutfit(Mannequin.Instance)).ThenByDescending(x => x.isOwned).ToArray();
        }

        /// <summary>
        /// Creates an empty slot and does not assign its article; the caller fills it later through
        /// SetItem.
        /// </summary>
        public void AddToItems(AbstractArticle article)
        {
			GameObject newItemContainer = null;

			if (_PoolObject != null && _PoolObject.childCount > 0)
			{
				// Reparenting removes the child from the pool, so the next call takes the next
				// pooled slot.
				newItemContainer = _PoolObject.GetChild(0).gameObject;
				newItemContainer.transform.parent = _ItemTable.transform;
				// Setting parent keeps the world pose, so the local position and rotation are
				// reset to sit at the grid origin, and the layer is matched to the grid's.
				newItemContainer.transform.localPosition = Vector3.zero;
				newItemContainer.transform.localRotation = Quaternion.identity;
				newItemContainer.layer = _ItemTable.gameObject.layer;
			}
			else
			{
				newItemContainer = NGUITools.AddChild(_ItemTable.gameObject, itemSlotPrefab);
			}

			// Scale is copied from the prefab so that pooled and new slots match whatever scale
			// the reparenting left.
			newItemContainer.transform.localScale = itemSlotPrefab.transform.localScale;

			var newItemSlot = newItemContainer.GetComponent<ItemSlot>();
            mSlotsList.Add(newItemSlot);
            newItemSlot.optionID = _currentItemCount;

            _currentItemCount++;

			// Clearing the handler first matters for pooled slots, which still carry the closure
			// from their earlier use. Without it, one click would select both the old and the new
			// slot.
			UIEventListener.Get(newItemContainer).onClick = null;
			UIEventListener.Get(newItemContainer).onClick += (go) => OnSlotSelected(newItemSlot);

			newItemContainer.SetActive(true);
        }

        public void AddToItems(OutfitData outfit, bool purchasable)
        {
			GameObject newItemContainer = null;
			if (_PoolObject != null && _PoolObject.childCount > 0)
			{
				newItemContainer = _PoolObject.GetChild(0).gameObject;
				newItemContainer.transform.parent = _ItemTable.transform;
				newItemContainer.transform.localPosition = Vector3.zero;
				newItemContainer.transform.localRotation = Quaternion.identity;
				newItemContainer.layer = _ItemTable.gameObject.layer;

				// Only recycled outfit slots replay their default animation.
				Anim3D anim3d = newItemContainer.GetComponent<Anim3D>();
				if (anim3d != null)
					anim3d.PlayDefaultAnim();
			}
			else
			{
				newItemContainer = NGUITools.AddChild(_ItemTable.gameObject, itemSlotPrefab);
			}

			newItemContainer.transform.localScale = itemSlotPrefab.transform.localScale;
			newItemContainer.SetActive(true);

            var newItemSlot = newItemContainer.GetComponent<ItemSlot>();
            newItemSlot.SetOutfit(outfit, purchasable);

            mSlotsList.Add(newItemSlot);
            newItemSlot.optionID = _currentItemCount;

            _currentItemCount++;

            UIEventListener.Get(newItemContainer).onClick = null;
            UIEventListener.Get(newItemContainer).onClick += (go) => OnSlotSelected(newItemSlot);
        }

        public void SelectItemWithID(string id)
        {
            var item = GetItemWithID(id);

            if (item != null)
            {
                OnSlotSelected(item);
            }

        }

        public ItemSlot GetItemWithID(string id)
        {
           // Returns the first slot whose keyID matches, or null if there is none.
           return mSlotsList.Find(x => x.keyID == id);
        }

        void PoolObjects(GameObject inObj)
        {
            if (inObj != null && _PoolObject != null)
            {
                // Pooled slots stay active themselves but are hidden because their new parent is
                // inactive.
                inObj.transform.parent = _PoolObject.transform;
                inObj.transform.localPosition = Vector3.zero;
                inObj.transform.localRotation = Quaternion.identity;
            }
        }

        public void RemoveAllItems()
        {
            mPrevSlot = null;
            mPreviousLockedSlot = null;
            mCurrentSlot = null;

            mSlotsList.ForEach(child =>
            {
                // The flag is reset before pooling so that a reused slot does not carry the loaded
                // state from its previous article.
                child._TextureLoaded = false;
                PoolObjects(child.gameObject);
            });

            mSlotsList.Clear();
            _currentItemCount = 0;
        }

        /// <summary>
        /// Ignores clicks on hair while hair is still loading. When no slot has been selected yet
        /// and slot 0 is equipped, slot 0 becomes the previous slot, and this needs a non-empty
        /// list. Example: select unlocked A, and slot 0 is deselected. Then select locked B: A is
        /// deselected with true, current becomes null, and B is remembered as locked. Then select
        /// C: A and B are both deselected with false.
        /// </summary>
        void OnSlotSelected(ItemSlot slot)
        {
            if (slot.article != null)
            {
                if (slot.article.type == ArticleType.hair)
                {
                    if (Mannequin.Instance.hair.pIsLoadingHair)
                    {
                        return;
                    }
                }
            }

            if (mPrevSlot == null && mSlotsList[0].IsEquipped)
            {
                mPrevSlot = mSlotsList[0];
            }
            else if (mCurrentSlot != null)
            {
                mPrevSlot = mCurrentSlot;
            }

            // A locked slot never becomes current, so the next selection does not replace
            // mPrevSlot with it.
            if (!slot.Locked) { mCurrentSlot = slot; }else { mCurrentSlot = null;  }           

            if (mPrevSlot != null)
            {
                mPrevSlot.OnDeSelected(slot.Locked);
            }

            if (mPreviousLockedSlot != null)
            {
                mPreviousLockedSlot.OnDeSelected(slot.Locked);
            }

            if (slot.Locked)
            {
                mPreviousLockedSlot = slot;
            }

            slot.OnSelected();

            if (slot.isOutfit)
            {
                OnOutfitClicked(slot);
            }
            else
            {
                OnItemClicked(slot);
            }
        }

        /// <summary>
        /// Lets the owner set the current slot directly, for example after an equip, and deselect
        /// the previous slot with an unlocked flag.
        /// </summary>
        public void UpdatePreviousItemEquippedStatus(ItemSlot currentSlot)
        {
            mCurrentSlot = currentSlot;

            if (mPrevSlot != null)
            {
                mPrevSlot.OnDeSelected(false);
            }
        }

        /// <summary>
        /// Tweens from the start position to the end position. AnimateOut swaps the endpoints, and
        /// both need _tweenPosition to be assigned before they are called.
        /// </summary>
        void AnimateIn()
        {
            _tweenPosition.ResetTween();
            _tweenPosition.from = _startPosition;
            _tweenPosition.to = _endPosition;
            _tweenPosition.enabled = true;


        }

        void AnimateOut()
        {
            _tweenPosition.ResetTween();
            _tweenPosition.from = _endPosition;
            _tweenPosition.to = _startPosition;
            _tweenPosition.enabled = true;
        }



    }

}
