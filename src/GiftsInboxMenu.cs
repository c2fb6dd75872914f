/*
 * Scrolling list of inbox gifts plus the accept-and-send-all action. PopulateItems builds widgets
 * for the first visible and buffer slots, and SetNextItemInMenu rebinds a recycled widget to the
 * gift at its index. Each InboxItem reports back through OnInboxUpdated, which removes that
 * sender's gift, rebuilds the list and refreshes the panel's labels. OnClickAcceptAndSendAll sends
 * one gift back to every eligible sender, capped by the player's free energy for ENERGY.
 * OnSendGift then grants the rewards, deletes the accepted requests on the server and prunes the
 * list. mEnergyToAccept is set by the click and read again in OnSendGift, so the two must run in
 * that order.
 */
using SelneRa;
using SelneRa.Gameplay;
using SelneRa.Gameplay.Achievements;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GiftsInboxMenu : CGUIMenu
{
	public GiftsInbox _UI;

	public ParticleSystem[] _CashParticles;
	public ParticleSystem[] _EnergyParticles;

	/// <summary>
	/// Number of built items whose Time has passed; when it is zero, the _SendAndRequestAllDisable
	/// object is shown.
	/// </summary>
	private int mSendableGiftsCount = 0;

	private int mEnergyToAccept = 0;

	private List<GiftsData> mGiftsData;
	private List<InboxItem> mInboxItems = new List<InboxItem>();

	public int pGiftsCount
	{
		get { return mGiftsData == null ? 0 : mGiftsData.Count; }
	}

	public void PopulateItems(List<GiftsData> inGiftsData)
	{
		ClearMenu();

		// A null argument keeps the previous list, so a rebuild always works from mGiftsData.
		if (inGiftsData != null)
		{
			mGiftsData = inGiftsData;
			mMaxItems = mGiftsData.Count;
		}

		mSendableGiftsCount = 0;

		// Only the first mItemsInMenu plus _BufferItemsCount gifts get widgets here, and later
		// gifts are bound as widgets are reused. mSendableGiftsCount therefore counts only these
		// built items.
		for (int i = 0; i < mItemsInMenu + _BufferItemsCount; ++i)
		{
			if (mGiftsData.Count > i)
			{
				GameObject newEntry = AddTemplateWidget();
				newEntry.name = i.ToString();

				InboxItem item = newEntry.GetComponent<InboxItem>();
				item.Reset();
				item.Init(mGiftsData[i], OnInboxUpdated);

				// A gift counts as sendable once its Time is at or before the current server time.
				if (mGiftsData[i].Time <= ServerTime.pCurrentTime)
				{
					mSendableGiftsCount++;
				}

				mInboxItems.Add(item);

				CGWidget widget = newEntry.GetComponent<CGWidget>();

				if (widget != null)
				{
					widget.SetIndex(i);
				}

				newEntry.SetActive(true);
			}
		}

		_UI._SendAndRequestAllDisable.SetActive(mSendableGiftsCount <= 0);

		if (_ScrollView != null)
		{
			// The scroll reset is delayed by 0.2 seconds, after the grid's delayed reposition.
			_ScrollView.Invoke("ResetPosition", 0.2f);
		}

		_Grid.DelayedReposition();
	}

	protected override void SetNextItemInMenu(CGWidget inWidget)
	{
		base.SetNextItemInMenu(inWidget);

		// Ignores widgets whose index lies outside the current list, which can happen after gifts
		// have been removed.
		if (inWidget != null && mGiftsData != null && mGiftsData.Count > inWidget.GetIndex() && inWidget.GetIndex() >= 0)
		{
			GiftsData data = mGiftsData[inWidget.GetIndex()];

			inWidget.name = inWidget.GetIndex().ToString();

			InboxItem item = inWidget.gameObject.GetComponent<InboxItem>();
			item.Reset();
			item.Init(data, OnInboxUpdated);
		}
	}

	/// <summary>
	/// Removes only the first gift from removedData's sender, then rebuilds and sets both labels to
	/// the localized inbox text followed by the count, such as "(3)". A null argument just rebuilds
	/// from the list as it is.
	/// </summary>
	public void OnInboxUpdated(GiftsData removedData)
	{
		if (removedData != null)
		{
			for (int i = 0; i < mGiftsData.Count; i++)
			{
				if (mGiftsData[i].SenderUUID == removedData.SenderUUID)
				{
					mGiftsData.RemoveAt(i);
					break;
				}
			}
		}

		PopulateItems(mGiftsData);

		_UI._InboxLabel1.text = Localization.Get("inbox");
		_UI._InboxLabel1.text += "(" + mGiftsData.Count + ")";

		_UI._InboxLabel2.text = _UI._InboxLabel1.text;

		_UI._InboxEmptyObject.SetActive(mGiftsData.Count == 0);

		_UI._AcceptAndSendAllBtn.gameObject.SetActive(!_UI._InboxEmptyObject.activeSelf);
	}


	public void OnClickAcceptAndSendAll()
	{
		if (GiftsPanel.pCurrentGiftType == "ENERGY")
		{
			if(EnergyManager.GetInstance().pHasFullEnergy)
			{
				Singleton<GuiManager>.Instance.popupPanel.ShowPanel(Localization.Get("energy_full_text"), string.Empty, null, string.Empty, null,
						false, false, true, null, false, Localization.Get("energy_full_title"));
			}
			else
			{
				// Free energy slots cap how many senders get a gift back. For example, MaxEnergy 5
				// and EnergyCount 2 give 3.
				mEnergyToAccept = EnergyManager.GetInstance().MaxEnergy - EnergyManager.GetInstance().EnergyCount;

				GiftsData newGift = new GiftsData();
				newGift.ID = Guid.NewGuid().ToString();
				newGift.SenderUUID = Utilities.GetUUID();
				newGift.SenderName = UserData.GetName();
				newGift.RequestType = GiftsData.GiftRequestType.Sent;
				newGift.Receivers = new List<string>();
				newGift.Data = GiftsPanel.pCurrentGiftType;
				// The return gift becomes available after the configured number of minutes; the
				// default, 24 * 60, is one day.
				newGift.Time = ServerTime.pCurrentTime.AddMinutes(GameDataConfig.GetInt(GiftsPanel.pCurrentGiftType == "CASH" ? "GiftCashWaitTime" : "GiftEnergyWaitTime", 24 * 60));

				//Accept Host Gift
				GiftsData hostGift = mGiftsData.Find(x => x.SenderUUID == HostSystem.GetHostUserID());
				// The host's gift uses one slot. It is accepted straight away only when that slot
				// was the last free one, and in that case the count reaches 0 and the loop below
				// adds no receivers.
				if (hostGift != null)
				{
					mEnergyToAccept--;

					if (mEnergyToAccept == 0)
					{
						GuiManager.HideTransitionPanel();

						EnergyManager.GetInstance().AddEnergy(HostSystem.GetHostEnergyGift(), false, true);

						hostGift.RequestType = GiftsData.GiftRequestType.None;
						HostGiftingSystem.UpdateEnergyGiftData(hostGift);
						mGiftsData.Remove(hostGift);

						OnInboxUpdated(hostGift);

						_UI.PlayGiftParticles(_EnergyParticles);
					}
				}

				// Only the first mEnergyToAccept gifts in list order are considered, and senders
				// rejected by CanSendGift are skipped without widening the range. With 2 slots,
				// receivers are picked from the first two gifts only.
				for (int i = 0; i < mGiftsData.Count && i < mEnergyToAccept; i++)
				{
					if (GiftsPanel.CanSendGift(mGiftsData[i].SenderUUID))
					{
						newGift.Receivers.Add(mGiftsData[i].SenderUUID);
					}
				}

				if (newGift.Receivers.Count > 0)
				{
					_UI.PlayGiftParticles(_EnergyParticles);

					GuiManager.ShowTransitionPanel("sending", UiTransitionPanel.TextPriority.Overridable);
					// newGift is passed as extraData, and OnSendGift gets it back as inUserData to
					// know which senders to prune.
					SelneRa.WSGiftingSystem.SendGiftRequest(OnSendGift, newGift.ToJson(), extraData: newGift);

					CGGooglePlayAchievementManager.Instance.IncrementAchievement(6, newGift.Receivers.Count);
					AchievementType.SendGifts.SetAchievement(newGift.Receivers.Count);
				}
			}
		}
		else if (GiftsPanel.pCurrentGiftType == "CASH")
		{
			GiftsData newGift = new GiftsData();
			newGift.ID = Guid.NewGuid().ToString();
			newGift.SenderUUID = Utilities.GetUUID();
			newGift.SenderName = UserData.GetName();
			newGift.RequestType = GiftsData.GiftRequestType.Sent;
			newGift.Receivers = new List<string>();
			newGift.Data = GiftsPanel.pCurrentGiftType;
			newGift.Time = ServerTime.pCurrentTime.AddMinutes(GameDataConfig.GetInt(GiftsPanel.pCurrentGiftType == "CASH" ? "GiftCashWaitTime" : "GiftEnergyWaitTime", 24 * 60));

			// Cash has no cap, so every sender that CanSendGift accepts becomes a receiver.
			for (int i = 0; i < mGiftsData.Count; i++)
			{
				if (GiftsPanel.CanSendGift(mGiftsData[i].SenderUUID))
				{
					newGift.Receivers.Add(mGiftsData[i].SenderUUID);
				}
			}

			if (newGift.Receivers.Count > 0)
			{
				_UI.PlayGiftParticles(_CashParticles);

				GuiManager.ShowTransitionPanel("sending", UiTransitionPanel.TextPriority.Overridable);
				SelneRa.WSGiftingSystem.SendGiftRequest(OnSendGift, newGift.ToJson(), extraData: newGift);

				CGGooglePlayAchievementManager.Instance.IncrementAchievement(0, newGift.Receivers.Count);
				AchievementType.SendGifts.SetAchievement(newGift.Receivers.Count);
			}
		}
		else
		{
			Debug.LogError("THIS CASE IS NOT HANDLED : " + GiftsPanel.pCurrentGiftType);
		}
	}

	void OnSendGift(WebServiceEvent inEvent, string inData, object inUserData)
	{
		if (inEvent == WebServiceEvent.COMPLETE)
		{
			GuiManager.HideTransitionPanel();

			// Anything other than a "true" body shows a failure notice made from "send_failed"
			// with the gift type appended.
			if (Utilities.Equals(inData, "true"))
			{
				List<string> senders = new List<string>();

				for (int i = 0; i < mGiftsData.Count; i++)
				{
					// Non-host senders contribute their request ID for deletion. The host's gift
					// is granted locally instead of being deleted on the server.
					if (GiftsPanel.CanSendGift(mGiftsData[i].SenderUUID) && mGiftsData[i].SenderUUID != HostSystem.GetHostUserID())
					{
						senders.Add(mGiftsData[i].ID);
					}
					else if (mGiftsData[i].SenderUUID == HostSystem.GetHostUserID())
					{
						if (GiftsPanel.pCurrentGiftType == "ENERGY")
						{
							EnergyManager.GetInstance().AddEnergy(HostSystem.GetHostEnergyGift(), false, true);

							mGiftsData[i].RequestType = GiftsData.GiftRequestType.None;

							HostGiftingSystem.UpdateEnergyGiftData(mGiftsData[i]);
							// The host energy gift is removed from the list, and i steps back so
							// the next gift is not skipped.
							mGiftsData.Remove(mGiftsData[i]);
							i--;
						}
						else
						{
							UserData.pInstance.AddCurrency(CurrencyType.SoftCurrency, HostSystem.GetHostCashGift());

							mGiftsData[i].RequestType = GiftsData.GiftRequestType.None;

							HostGiftingSystem.UpdateCashGiftData(mGiftsData[i]);
						}

						//This is to make sure host gifting data is updated
						PlayerPrefs.Save();
					}
				}

				GiftsData gd = inUserData as GiftsData;

				// Caps the number of deletions and energy grants to the free slots counted at
				// click time. For example, 3 slots and 5 sender IDs delete and reward only the
				// first 3. The cash branch ignores this cap.
				int senderCount = Mathf.Min(mEnergyToAccept, senders.Count);

				if (gd != null)
				{
					if (GiftsPanel.pCurrentGiftType == "ENERGY")
					{
						string[] newString = new string[senderCount];
						for (int i = 0; i < senderCount; i++)
						{
							newString[i] = senders[i];
						}

						SelneRa.WSGiftingSystem.DeleteGiftRequests(OnGiftDeleted, newString.ToJson());

						// Grants EnergyReceived (1 by default) for each accepted sender.
						EnergyManager.GetInstance().AddEnergy(GameDataConfig.GetInt("EnergyReceived", 1) * senderCount, false, true);
					}
					else
					{
						SelneRa.WSGiftingSystem.DeleteGiftRequests(OnGiftDeleted, senders.ToJson());

						// Grants CashGiftCount (200 by default) for each accepted sender; for
						// example, 3 senders give 600 soft currency.
						UserData.pInstance.AddCurrency(CurrencyType.SoftCurrency, GameDataConfig.GetInt("CashGiftCount", 200) * senders.Count);
					}

					// Drops every gift whose sender was a receiver of the sent gift. Without the
					// returned gift, the whole list is cleared.
					mGiftsData.RemoveAll(e => gd.Receivers.Contains(e.SenderUUID));
				}
				else
				{
					mGiftsData.Clear();
				}

				OnInboxUpdated(null);

				NotificationPanel.ShowUI(Localization.Get("sent_" + GiftsPanel.pCurrentGiftType));
			}
			else
			{
				NotificationPanel.ShowUI(Localization.Get("send_failed" + GiftsPanel.pCurrentGiftType));
			}
		}
		else if (inEvent == WebServiceEvent.ERROR)
		{
			// On an error only the sending overlay is hidden; the list and rewards stay unchanged.
			GuiManager.HideTransitionPanel();
		}
	}

	void OnGiftDeleted(WebServiceEvent inEvent, string inData, object inUserData)
	{
		CGDebug.Log("OnGiftDeleted : " + inEvent + " : " + inData, CGDebug.Mask.Gameplay, CGDebug.Priority.Low);
	}
}
