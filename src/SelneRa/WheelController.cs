using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using SelneRa.Spinner.XML;
using SelneRa;
using SelneRa.UI;
using SelneRa.Gameplay.Achievements;
using UnityEngine.Purchasing;

namespace SelneRa
{
	namespace UI
	{
		namespace Spinner
		{
			/// <summary>
			/// Drives one spin wheel: builds weighted sectors from a spin rule, takes payment or a
			/// free spin, picks the winning sector by weight and raises start and stop events.
			/// </summary>
			public class WheelController : MonoBehaviour
			{
				public const string WHEEL_TEXT_FORMAT = "{0:n0}";
				private const string LogPrefix = "Wheel Controller";

				public Wheel wheel;
				public UIEventListener swipeArea;
				public CGWidget _FreeSpinBtn;
				public CGWidget _OpenSpinBtn;
				public CGWidget _BuySpinBtn;
				public CGWidget _CloseButton;
				public Anim3D _ArrowAnim;
				public UISpinCost _SpinCost;

				[HideInInspector]
				public bool mIsRewarding;

				public float swipeThreshold = 70f;
				public event Action<XMLSpinRuleSet.Spin> SpinStartEvent;
				public event Action<WheelItem, WheelSector> SpinStopEvent;

				public int SelectedSector { get; private set; }

				private WheelItem[] mItems;
				private float probabilitySum;
				private int mDisabledSectors = 0;
				private bool mIsLocked = true;
				private XMLSpinRuleSet.Spin mCurrentSpin;

				bool mIsPurchaseStarted = false;

				#region Props

				public WheelItem[] pWheelItems
				{
					get { return mItems; }
				}

				/// <summary>
				/// A cost value below 1 counts as free, so a cost of 0 shows the free button and
				/// hides the buy button.
				/// </summary>
				public bool IsFree
				{
					get { return mCurrentSpin._Cost._Value < 1; }
				}

				#endregion

				#region Interface

				/// <summary>
				/// Initialise the wheel. Should be done at every spin start
				/// </summary>
				public void initialise(XMLSpinRuleSet.Spin rule)
				{
					// The rule must be set before Reset, which reads its sectors, substitutes and
					// cost.
					mCurrentSpin = rule;

					if(!gameObject.activeSelf)
						gameObject.SetActive(true);

					Reset(); 
				}

				/// <summary>
				/// Resets the wheel for every spin start
				/// </summary>
				public void Reset()
				{
					// Rebuilds one item per sector in rule order; the index of each item matches
					// the wheel sector it is shown on.
					mItems = new WheelItem[mCurrentSpin._SectorData.Count];
					mDisabledSectors = 0;
					float totalProbToDistribute = 0;
					for(int i=0; i < mCurrentSpin._SectorData.Count; i++)
					{
						// IDs already placed on earlier sectors, so the same item is not picked
						// for two sectors in one wheel.
						var itemIDs = Array.FindAll(mItems, x => x != null).Select(x => x.pSelectedReward.ID);
						var sectorData = mCurrentSpin._SectorData[i];
						var rewardInfo = sectorData._RewardInfo;
						var rewardItemID = FindAvailableItem(rewardInfo, itemIDs);

						// No unowned, unused item in this sector's own rewards: the first
						// substitute reward that still has one takes its place.
						if(rewardItemID == null)
						{
							Debug.Log("No rewards found for sector index: " + i + ", looking for a substitute");	
							var substituteRewards = mCurrentSpin._Substitute.RewardInfos;
							if(substituteRewards != null)
							{
								var substituteRewardInfo = FindAvailableRewardInfo(substituteRewards, itemIDs);
								if(substituteRewardInfo != null)
								{
									rewardInfo = substituteRewardInfo;
									rewardItemID = FindAvailableItem(rewardInfo, itemIDs);
									Debug.Log("Substitute found for sector index: " + i + ", Reward: " + rewardItemID);
								}
								else
								{
									Debug.Log("Substitute not found for sector index: " + i);
								}
							}
						}
						
						// Without a substitute the item may carry a null reward ID; pCanAward then
						// decides whether the sector stays active.
						mItems[i] = new WheelItem(rewardItemID, 
						                          sectorData.relativeProbability,
						                          rewardInfo);
						
						// Disable the sector if the item cannot be awarded
						if(!mItems[i].pCanAward)
						{
							// A disabled sector keeps no weight; its weight is collected and later
							// split evenly over the awardable sectors in initWheel.
							mDisabledSectors++;
							totalProbToDistribute += mItems[i].relativeProbability;
							mItems[i].relativeProbability = 0;
						}
					}
					
					// Paid spins start locked so the buy button is the only way in; free spins
					// start unlocked.
					SetLock(!IsFree);
					// Must run after the loop so the counted disabled sectors and the collected
					// weight are complete.
					Setup(mItems, totalProbToDistribute);
					UpdateCost();
				}

				/// <summary>
				/// Updates the spin buttons for the current cost
				/// </summary>
				public void UpdateCost()
				{
					ResetSpinButton();
				}

				/// <summary>
				/// Resets the spin buttons
				/// </summary>
				public void ResetSpinButton()
				{
					var freeSpin = IsFree;

					// Open button is always inactive initially
					if(_OpenSpinBtn != null)
					{
						_OpenSpinBtn.gameObject.SetActive(false);
						// Re-enables buttons that Spin disabled, so every new spin starts with
						// clickable buttons.
						_OpenSpinBtn.SetDisabled(false, true);
					}
					
					if(_BuySpinBtn != null)
					{
						_BuySpinBtn.gameObject.SetActive(!freeSpin);
						_BuySpinBtn.SetDisabled(false, true);
					}

					// Free Spin is active only for free spins
					if(_FreeSpinBtn != null)
					{
						_FreeSpinBtn.gameObject.SetActive(freeSpin);
						_FreeSpinBtn.SetDisabled(false, true);
					}

					// Button must be enabled on every enable
					if(_CloseButton != null)
					{
						_CloseButton.SetDisabled(false, true);
					}
				}

				/// <summary>
				/// Stops the spinning.
				/// </summary>
				public void StopSpinning()
				{
					// Called by name through Invoke from ImplSpin after the spin duration; the
					// sector is drawn by weight at that moment.
					StopSpinning(randomItemIndex);
				}

				/// <summary>
				/// Stops the spinning at the specified sector index
				/// </summary>
				public void StopSpinning(int sector)
				{
					// Ignored when the wheel already stopped, so a late or repeated stop does not
					// pick a second result.
					if(wheel.IsRotating)
					{
						SelectedSector = sector;
						stopSpinning();
					}
				}

				/// <summary>
				/// Sets the the wheel to sector.
				/// </summary>
				public void setWheelToSector(int index)
				{
					wheel.setWheelToSector(index);
				}

				/// <summary>
				/// Clear this instance.
				/// </summary>
				public void Clear()
				{
					wheel.transform.localScale = Vector3.one;
					wheel.Clear();
				}

				/// <summary>
				/// The spin button click
				/// </summary>
				public void Spin()
				{
					// Guards against a second spin from a click or swipe while one is running or a
					// reward is being given.
					if (wheel.IsRotating || mIsRewarding)
						return;

					// These four calls run before the null checks below, so these buttons must be
					// assigned.
					_FreeSpinBtn.SetDisabled(true, true);
					_BuySpinBtn.SetDisabled(true, true);
					_OpenSpinBtn.SetDisabled(true, true);
					_CloseButton.SetDisabled(true, true);

					if(_BuySpinBtn != null)
					{
						_BuySpinBtn.PlayAnim("OnClick");
					}

					if(_FreeSpinBtn != null)
					{
						_FreeSpinBtn.PlayAnim("OnClick");
					}

					if(_ArrowAnim != null)
					{
						_ArrowAnim.PlayDefaultAnim();
					}
					ImplSpin();
					CGAchievementManager.SetAchievement(AchievementType.PlaySpinner, 1);
					CGGooglePlayAchievementManager.Instance.IncrementAchievement(1, 1);
				}

				/// <summary>
				/// Locks if the state is true, else unlocks, so the spin won't happen
				/// </summary>
				public void SetLock(bool state)
				{
					mIsLocked = state;
					if(IsFree)
					{
						_FreeSpinBtn.SetDisabled(mIsLocked, true);
					}
					else
					{
						_BuySpinBtn.SetDisabled(!mIsLocked, true);
						_OpenSpinBtn.SetDisabled(mIsLocked, true);
						_OpenSpinBtn.gameObject.SetActive(!mIsLocked);
					}
				}

				/// <summary>
				/// Waits until the wheel completes its rotation
				/// </summary>
				public IEnumerator WaitWhileRotating()
				{
					yield return StartCoroutine(wheel.WaitWhileRotating());
				}

				#endregion

				#region Implementation

				/// <summary>
				/// Gets an item index from the probability. Called when the spinning stops
				/// </summary>
				private int randomItemIndex
				{
					get
					{
						// Draws a value in [0, probabilitySum) and walks the sectors, adding
						// weights until the sum reaches it; the last sector added is the winner.
						float randVal = UnityEngine.Random.Range(0, probabilitySum);

						float sum = 0;
						int index = 0;

						// Zero-weight sectors are stepped over without adding, so a disabled
						// sector is never the one that ends the walk.
						while (sum < randVal)
						{
							if (mItems[index].relativeProbability == 0)
								index++;
							else
								sum += mItems[index++].relativeProbability;
						}
						// The walk leaves index one past the winner. When the draw is 0 the loop
						// never runs and this is -1, which the Max here turns into sector 0.
						var currentIndex = Mathf.Max(0, index - 1);

						// Check to update the prob distribution
						if(mItems[currentIndex].RewardInfo.Ownable)
						{
							mDisabledSectors++;
							var currentSelectedProb = mItems[currentIndex].relativeProbability;
							// Change the relative probability of items
							float incRelative = currentSelectedProb /
								(mItems.Length - mDisabledSectors);
							Log("Prob distribution is" + incRelative + "\t" + currentSelectedProb, CGDebug.Mask.Gameplay);
							var newProbSum = 0f;
							for(int i= 0; i < mItems.Length; i++)
							{
								if(mItems[i] == mItems[currentIndex])
								{
									mItems[i].relativeProbability = 0;
									Log("Setting the relative probability of rewarding item to 0", CGDebug.Mask.Gameplay);
								}
								else if(mItems[i].pCanAward)
								{
									mItems[i].relativeProbability += incRelative;
									Log ("Changing the probablity of the item"+mItems[i].pSelectedReward
									     + "\t"+ mItems[i].relativeProbability, CGDebug.Mask.Gameplay);
								}
								newProbSum += mItems[i].relativeProbability;
							}

							Log("Prob sum after changes " + newProbSum, CGDebug.Mask.Gameplay);
						}

						// probabilitySum is left unchanged here; the moved weight keeps the total
						// the same.
						return Mathf.Max(0, currentIndex);
					}
				}

				/// <summary>
				/// Initialises the proerties of the wheel
				/// </summary>
				void Setup(WheelItem[] items, float probToDistribute)
				{
					mItems = items;
					initWheel(probToDistribute);
				}

				public void HideHighlights()
				{
					wheel.HideAllHighlights();
				}

				/// <summary>
				/// Sets the attributes to the wheel
				/// </summary>
				void initWheel(float totalProbToDistribute)
				{
					probabilitySum = 0;
					// Distribute the prob which is already calculated for the 
					// non awardable sectors in Reset() function.
					float incRelative = totalProbToDistribute /
						(mItems.Length - mDisabledSectors);

					for(int index = 0; index < mItems.Length; index++)
					{
						if(mItems[index].pCanAward)
						{
							mItems[index].relativeProbability += incRelative;
						}
						
						// Needs at least as many wheel sectors as rule sectors, or this indexing
						// throws.
						wheel.sectors[index].Initialize(index, mItems[index]);
						probabilitySum += mItems[index].relativeProbability;
					}
				}

				void stopSpinning()
				{
					wheel.StopRotation(SelectedSector);
					StartCoroutine(highlighResult());
				}

				/// <summary>
				/// Starts the spinning
				/// </summary>
				void ImplSpin()
				{
					wheel._WheelSpinAnim.Play("On");
					wheel.StartRotation();
					invokeSpinStartEvent();
					// The spin ends on a timer, by method name; renaming StopSpinning breaks the
					// stop.
					Invoke("StopSpinning", wheel.spinDuration);
				}

				/// <summary>
				/// Higlights the result
				/// </summary>
				IEnumerator highlighResult()
				{
					// Highlight and reward only after the wheel has visibly come to rest.
					yield return StartCoroutine(WaitWhileRotating());
					wheel.HighlightSector(SelectedSector);
					invokeSpinStopEvent(SelectedSector);
					OnRotationComplete();
				}

				/// <summary>
				/// Invokes the StartSpin event
				/// </summary>
				void invokeSpinStartEvent()
				{
					if (SpinStartEvent != null)
						SpinStartEvent.Invoke(mCurrentSpin);
				}
				
				/// <summary>
				/// Invokes the StopSpin event
				/// </summary>
				void invokeSpinStopEvent(int sector)
				{
					if (SpinStopEvent != null)
						SpinStopEvent.Invoke(mItems[sector], wheel.sectors[SelectedSector]);
				}

				void OnDrag(GameObject area, Vector2 delta)
				{
					// A swipe right or down past the threshold counts as a spin request; Spin
					// itself rejects it when locked buttons or a running spin apply.
					if (UICamera.currentTouch.totalDelta.x > swipeThreshold ||
					    -UICamera.currentTouch.totalDelta.y > swipeThreshold)
					{
						Spin();
					}
				}

				void Start()
				{
					UIEventListener.Get(_FreeSpinBtn.gameObject).onClick += OnSpinClick;
					UIEventListener.Get(_OpenSpinBtn.gameObject).onClick += OnSpinClick;
					UIEventListener.Get(_BuySpinBtn.gameObject).onClick += OnPayClicked;
				}

				void OnSpinClick(GameObject go)
				{
					Spin();
				}

				void OnPayClicked(GameObject go)
				{
					switch(mCurrentSpin._Cost._Type)
					{
					case CurrencyType.RealCurrency:
					{
						// Blocks a second purchase while one is in flight; every purchase callback
						// clears this flag.
						if (!mIsPurchaseStarted)
						{
							if (ConnectivityMonitor.pIsInternetAvailable)
							{
								mIsPurchaseStarted = true;
								if(GuiManager.Instance.popupPanel.isShown)
									GuiManager.Instance.popupPanel.HidePanel();
								var popUp = new PopupData();
								popUp.title = "iap_purchase_title";
								popUp.message = "purchase_inprogress";
								popUp.showOk = false;
								GuiManager.Instance.popupPanel.ShowPanel(popUp, true);
								// Listeners are added after a short wait so the in-progress popup
								// is on screen before the store flow starts.
								StartCoroutine(WaitForPurchasePopup());
							}
							else
							{
								this.ShowNoInternetPopUp();
							}
						}
					}
						break;
					case CurrencyType.HardCurrency:
					case CurrencyType.SoftCurrency:
					{
						// Spends the currency and spins only if the balance covers the cost;
						// otherwise the hard-currency shop opens.
						if(UserData.pInstance.SubtractCurrency(mCurrentSpin._Cost._Type, mCurrentSpin._Cost._Value))
						{
							OnSuccessfullyPurchasingSpin();
							CGAnalyticEventsData.pInstance.RecordCurrencySpentEvent(mCurrentSpin._Cost._Type, mCurrentSpin._Cost._Value, "PremiumSpinner");
						}
						else
						{
							// Removed again in OnShopClose so repeated shop visits do not stack
							// handlers.
							UiShop.OnClose += OnShopClose;
							UiShop.LoadStoreWithType(CurrencyType.HardCurrency, true);
						}
					}
						break;
					}
				}

				IEnumerator WaitForPurchasePopup()
				{
					yield return new WaitForSeconds(0.5f);
					// Add listeners
					CGPurchaseManager.OnItemPurchaseStarted += OnIAPPurchaseStarted;
					CGPurchaseManager.OnItemPurchased += OnIAPSuccess;
					CGPurchaseManager.OnItemPurchaseCancel += OnIAPFailed;
					CGPurchaseManager.OnUnexpectedError += OnIAPUnexpected;
					
					// Actually buy the item
					CGPurchaseManager.BuyItem(mCurrentSpin._Cost._IAPID, string.Empty);
				}

				void ShowNoInternetPopUp()
				{
					if(GuiManager.Instance.popupPanel.isShown)
						GuiManager.Instance.popupPanel.HidePanel();
					GuiManager.ShowNoInternetPopUp(null, true, true);
				}

				void OnIAPPurchaseStarted(Product obj)
				{
				}

				void OnShopClose()
				{
					UiShop.OnClose -= OnShopClose;
				}

				void OnSuccessfullyPurchasingSpin()
				{
					Spin();
				}

				void OnIAPSuccess(Product product, string id)
				{
					// Remove listeners
					CGPurchaseManager.OnItemPurchaseStarted -= OnIAPPurchaseStarted;
					CGPurchaseManager.OnItemPurchased -= OnIAPSuccess;
					CGPurchaseManager.OnItemPurchaseCancel -= OnIAPFailed;
					CGPurchaseManager.OnUnexpectedError -= OnIAPUnexpected;
					
					Log("IAP successfully purchased");
					if(GuiManager.Instance.popupPanel.isShown)
					{
						GuiManager.Instance.popupPanel.HidePanel();
					}
					PopupData popupData = new PopupData();
					popupData.title = "iap_purchase_title";
					popupData.message = "purchase_success";
					popupData.showOk = true;
					// The paid spin starts only after the player closes the success popup.
					popupData.onOkayClicked = OnPurchaseSuccessPopupClosed;
					GuiManager.Instance.popupPanel.ShowPanel(popupData, true);
					
					mIsPurchaseStarted = false;

					CGAnalyticsManager.RecordIAP(product, "premiumSpinner", 1);
				}
				
				void OnPurchaseSuccessPopupClosed()
				{
					OnSuccessfullyPurchasingSpin();
				}
				
				void OnIAPFailed(Product product)
				{
					CGPurchaseManager.OnItemPurchaseStarted -= OnIAPPurchaseStarted;
					CGPurchaseManager.OnItemPurchased -= OnIAPSuccess;
					CGPurchaseManager.OnItemPurchaseCancel -= OnIAPFailed;
					CGPurchaseManager.OnUnexpectedError -= OnIAPUnexpected;
					
					if(GuiManager.Instance.popupPanel.isShown)
						GuiManager.Instance.popupPanel.HidePanel();
					
					var popupData = new PopupData();
					popupData.title = "purchase_failed";
					popupData.message = "unexpected_error";
					popupData.showOk = true;
					GuiManager.Instance.popupPanel.ShowPanel(popupData, true);
					
					// Reset the button
					ResetSpinButton();
					mIsPurchaseStarted = false;
					
					LogError("IAP Failed");
				}
				
				void OnIAPUnexpected(int errorcode)
				{
						CGPurchaseManager.OnItemPurchaseStarted -= OnIAPPurchaseStarted;
						CGPurchaseManager.OnItemPurchased -= OnIAPSuccess;
						CGPurchaseManager.OnItemPurchaseCancel -= OnIAPFailed;
						CGPurchaseManager.OnUnexpectedError -= OnIAPUnexpected;
				
						var popupData = new PopupData();
						popupData.title = "purchase_failed";
						popupData.message = "unexpected_error";
						popupData.showOk = true;
						GuiManager.Instance.popupPanel.ShowPanel(popupData, true);
						mIsPurchaseStarted = false;
						
						LogError("IAP Error");
				}

				string GetStoreValue(string ID)
				{
					// Fallback text shown when the store has no metadata for the ID.
					string priceString = "$---";
					
					Product prod = CGPurchaseManager.GetItemsMetadata(ID);
					if(prod != null)
					{
						priceString = prod.metadata.localizedPriceString;
					}
					
					return priceString;
				}

				void Update()
				{
#if UNITY_EDITOR
					if (Input.GetKeyDown(KeyCode.S))
					{
						// In the editor, the S key stops the wheel on sector 2 regardless of weights.
						StopSpinning(2);
					}
#endif
				}

				void OnEnable()
				{
					// Paired with OnDisable so an inactive wheel does not react to swipes.
					swipeArea.onDrag += OnDrag;
				}

				void OnDisable()
				{
					swipeArea.onDrag -= OnDrag;
				}

				void OnRotationComplete()
				{
					if(_BuySpinBtn != null)
					{
						_BuySpinBtn.PlayAnim("Stop");
					}

					if(_FreeSpinBtn != null)
					{
						_FreeSpinBtn.PlayAnim("Stop");
					}
				}

				/// <summary>
				/// First reward in list order with at least one unowned item not in excludeItems,
				/// or null.
				/// </summary>
				XMLSpinRuleSet.Spin.RewardInfo FindAvailableRewardInfo(List<XMLSpinRuleSet.Spin.RewardInfo> rewardinfos, IEnumerable<string> excludeItems)
				{
					return rewardinfos.Find(x => 
					                        !string.IsNullOrEmpty(FindAvailableItem(x, excludeItems))
					);
				}

				/// <summary>
				/// First item in the reward that the player does not own and that is not already
				/// used on this wheel, or null.
				/// </summary>
				string FindAvailableItem(XMLSpinRuleSet.Spin.RewardInfo rewardInfo, IEnumerable<string> excludeItems)
				{
					return rewardInfo.Items.Find(item_id =>
					                             !UserData.pInstance.IsItemOwned(item_id) && !excludeItems.Contains(item_id)
					);
				}

				private void Log(string message, CGDebug.Mask mask = CGDebug.Mask.Gameplay)
				{
					CGDebug.Log(LogPrefix + ": " + message, mask, CGDebug.Priority.Low);
				}

				private void LogError(string message)
				{
					CGDebug.Log(LogPrefix + ": " + message, CGDebug.Mask.None, CGDebug.Priority.Low);
				}
				#endregion
			}
		}
	}
}
