/*
 * Shows how many gifts of one type the player can act on, as a badge and a bottom-bar animation.
 * Refresh requests the pending gift list from the server, held back by a configurable wait;
 * OnGetGifts adds the host's cash and energy gifts to the server list and keeps only gifts of
 * _GiftType. It counts distinct senders that GiftsPanel.CanSendGift accepts and passes that number
 * to UpdateCount. mGiftsCount keeps the last committed count so UpdateCount can tell whether the
 * number went up.
 */
using SelneRa;
using SelneRa.Gameplay;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GiftsCount : MonoBehaviour
{
	public Action OnCountUpdated;

	public CGWidget _GiftCountText;

	public string _GiftType;

	public bool _HasGifts = false;
	public bool _FocusGainedNextDay = false;

	private DateTime mLostFocusAt;
	/// <summary>
	/// Set by Refresh and cleared once a list response is parsed; while it is set, GroupKilled
	/// sends the request again.
	/// </summary>
	private bool mIsRequestingGiftsCount = false;
	private int mGiftsCount = 0;
	/// <summary>
	/// Realtime seconds of the last request Refresh let through; zero means no request has been
	/// sent yet.
	/// </summary>
	private float mLastUpdatedTime = 0;

	public void Refresh()
	{
		HostSystem.Instance.InitiateHostGifting();

		mIsRequestingGiftsCount = true;

		// The first call always sends a request. Later calls send one only after more than
		// gifts_refresh_hold_time seconds (60 by default), but the host-gifting setup and the
		// request flag above still run on every call.
		if (mLastUpdatedTime == 0 || (Time.realtimeSinceStartup - mLastUpdatedTime) > GameDataConfig.GetFloat("gifts_refresh_hold_time", 60))
		{
			mLastUpdatedTime = Time.realtimeSinceStartup;
			SelneRa.WSGiftingSystem.GetGiftRequests(OnGetGifts);
		}
	}

	void GroupKilled(string group)
	{
		if (mIsRequestingGiftsCount)
		{
			SelneRa.WSGiftingSystem.GetGiftRequests(OnGetGifts);
		}
	}

	void OnGetGifts(WebServiceEvent inEvent, string inData, object inUserData)
	{
		if (inEvent == WebServiceEvent.COMPLETE)
		{
			try
			{
				// A bare "true" or "false" body carries no list, so the badge is left as it was.
				if (!Utilities.Equals(inData, "false") && !Utilities.Equals(inData, "true"))
				{
					// Clears the badge without changing mGiftsCount, so the final UpdateCount
					// below still compares against the previous count.
					UpdateCount(0, false);
					mIsRequestingGiftsCount = false;

					List<GiftsData> giftsRequests = new List<GiftsData>(inData.FromJson<GiftsData[]>());
					List<string> acceptedSenders = new List<string>();

					CGDebug.Log("OnGetGifts : " + inEvent + " " + inData, CGDebug.Mask.Gameplay, CGDebug.Priority.Low);

					//Add host cash data
					GiftsData cashGiftData = HostGiftingSystem.GetHostCashGiftData();

					if (cashGiftData != null && cashGiftData.RequestType != GiftsData.GiftRequestType.None)
					{
						if (giftsRequests == null)
						{
							giftsRequests = new List<GiftsData>();
						}
						giftsRequests.Add(cashGiftData);
					}

					//Add host energy data
					GiftsData energyGiftData = HostGiftingSystem.GetHostEnergyGiftData();
					if (energyGiftData != null && energyGiftData.RequestType != GiftsData.GiftRequestType.None)
					{
						{
							if (giftsRequests == null)
							{
								giftsRequests = new List<GiftsData>();
							}
							giftsRequests.Add(energyGiftData);
						}
					}

					if (giftsRequests.Count > 0)
					{
						// Keeps only gifts of this badge's type, host gifts included.
						giftsRequests = giftsRequests.FindAll(e => e.Data == _GiftType);

						for (int i = 0; i < giftsRequests.Count; i++)
						{
							// Counts each sender once. Two gifts from the same sender add 1, and
							// senders that CanSendGift rejects add nothing.
							if (!acceptedSenders.Contains(giftsRequests[i].SenderUUID) && GiftsPanel.CanSendGift(giftsRequests[i].SenderUUID))
							{
								acceptedSenders.Add(giftsRequests[i].SenderUUID);
							}
						}
					}

					UpdateCount(acceptedSenders.Count);
				}
			}
			catch (Exception e)
			{
				CGDebug.LogException(e);
			}
		}
	}

	/// <summary>
	/// Sets the badge text, shows the badge only for a positive count, and picks the animation.
	/// With a stored count of 2, a new count of 3 plays Bounce, 2 or 1 plays Idle, and 0 plays
	/// Stop. Passing updateGiftsCount as false leaves the stored count unchanged.
	/// </summary>
	public void UpdateCount(int count, bool updateGiftsCount = true)
	{
		_GiftCountText.SetText(count.ToString());
		_GiftCountText.gameObject.SetActive(count > 0);

		var uiBottomBar = GuiSingleton<UiBottomBar>.Instance;

		if (count > 0)
		{
			_HasGifts = true;

			if (count > mGiftsCount)
			{
				uiBottomBar._ShowGiftsAnim.Play("Bounce");
			}
			else
			{
				uiBottomBar._ShowGiftsAnim.Play("Idle");
			}
		}
		else
		{
			_HasGifts = false;
			uiBottomBar._ShowGiftsAnim.Play("Stop");
		}

		if (updateGiftsCount)
		{
			mGiftsCount = count;
		}
	}
}
