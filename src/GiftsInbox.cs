/*
 * Inbox panel for the gift type in GiftsPanel.pCurrentGiftType. Start disables input through
 * _Blocker and requests the player's gifts from the server. OnGetGifts parses the reply, adds the
 * host's cash and energy gifts, and keeps only the current type. ShowGifts then drops repeat
 * senders and hands the list to GiftsInboxMenu. The empty-inbox view and the accept-all button are
 * toggled from the result, and the blocker is lifted after every response.
 */
using SelneRa;
using SelneRa.Gameplay;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GiftsInbox : GuiPanel
{
	public GiftsInboxMenu _Menu;

	public GameObject _InboxEmptyObject;
	public GameObject _ActiveGroup;
	public GameObject _SendAndRequestAllDisable;

	public UILabel _InboxLabel1;
	public UILabel _InboxLabel2;
	public UILabel _InboxEmptyText;
    public UILabel _RequestCashText; 
	public UIButton _AcceptAndSendAllBtn;

	public BoxCollider _Blocker;

	/// <summary>
	/// The last parsed and type-filtered list; it stays null when parsing fails and no host gift
	/// applies.
	/// </summary>
	private List<GiftsData> mAllGifts;

	public List<GiftsData> pAllGifts
	{
		get { return mAllGifts; }
	}

	void Start()
	{
		HostSystem.Instance.InitiateHostGifting();

		_Blocker.enabled = true;

		SelneRa.WSGiftingSystem.GetGiftRequests(OnGetGifts);

		// Only CASH gets the cash texts; every other type gets the energy texts.
		if (GiftsPanel.pCurrentGiftType == "CASH")
		{
			_InboxEmptyText.text = Localization.Get("inbox_empty_cash");
			_RequestCashText.text = Localization.Get("cash_request_send");
		}
		else
		{
			_InboxEmptyText.text = Localization.Get("inbox_empty_energy");
			_RequestCashText.text = Localization.Get("energy_request_send");
		}
	}

	void OnGetGifts(WebServiceEvent inEvent, string inData, object inUserData)
	{
		// Despite the name, true means the inbox is empty. It becomes false only when at least one
		// gift of the current type remains.
		bool found = true;

		CGDebug.Log("OnGetGifts : " + inEvent + " " + inData, CGDebug.Mask.Gameplay, CGDebug.Priority.Low);

		if (inEvent == WebServiceEvent.COMPLETE)
		{
			if (!Utilities.Equals(inData, "false") && !Utilities.Equals(inData, "true"))
			{
				GiftsData[] serverGifts = null;
				try
				{
					serverGifts = inData.FromJson<GiftsData[]>();
				}
				catch (Exception e)
				{
					CGDebug.Log("OnGetGifts parse error : " + e.Message, CGDebug.Mask.Gameplay, CGDebug.Priority.Low);
				}
				// A parse failure has already been logged above, so it leaves the list null and
				// only host gifts can fill it.
				mAllGifts = serverGifts != null ? new List<GiftsData>(serverGifts) : null;

				//Add host cash data
				GiftsData hostGiftData = HostGiftingSystem.GetHostCashGiftData();
				if (hostGiftData != null && hostGiftData.RequestType != GiftsData.GiftRequestType.None)
				{
					if (mAllGifts == null)
					{
						mAllGifts = new List<GiftsData>();
					}
					mAllGifts.Add(hostGiftData);
				}

				//Add host energy data
				hostGiftData = HostGiftingSystem.GetHostEnergyGiftData();
				if (hostGiftData != null && hostGiftData.RequestType != GiftsData.GiftRequestType.None)
				{
					if (mAllGifts == null)
					{
						mAllGifts = new List<GiftsData>();
					}
					mAllGifts.Add(hostGiftData);
				}

				if (mAllGifts != null)
				{
					// Removes every gift, host gifts included, whose Data does not match the
					// current type.
					mAllGifts.RemoveAll(e => e.Data != GiftsPanel.pCurrentGiftType);

					if (mAllGifts.Count > 0)
					{
						CGDebug.Log("Total gifts : " + mAllGifts.Count, CGDebug.Mask.Gameplay, CGDebug.Priority.Low);
						found = false;

						ShowGifts(mAllGifts);
					}
				}
			}
		}

		// Runs for every event, including errors, so an error shows the empty view and hides the
		// accept-all button.
		_InboxEmptyObject.SetActive(found);

		_AcceptAndSendAllBtn.gameObject.SetActive(!_InboxEmptyObject.activeSelf);

		// Lifting the blocker here, after any response, lets the panel take input again even when
		// the request failed.
		_Blocker.enabled = false;
	}

	/// <summary>
	/// Keeps the first gift from each sender and asks the server to delete the rest by ID. For
	/// example, gifts A1, B1, A2 from senders A, B, A show A1 and B1, and A2's ID is sent for
	/// deletion. The delete result is only logged and the list is not reloaded.
	/// </summary>
	public void ShowGifts(List<GiftsData> gifts)
	{
		List<GiftsData> filteredGifts = new List<GiftsData>();

		List<string> duplicateGifts = new List<string>();

		for (int i = 0; i < gifts.Count; i++)
		{
			GiftsData addedUser = null;
			addedUser = filteredGifts.Find(e => e.SenderUUID == gifts[i].SenderUUID);

			if (addedUser == null)
			{
				filteredGifts.Add(gifts[i]);
			}
			else
			{
				duplicateGifts.Add(gifts[i].ID);
			}
		}

		if (duplicateGifts.Count > 0)
		{
			SelneRa.WSGiftingSystem.DeleteGiftRequests(OnDuplicateGiftsDeleted, duplicateGifts.ToJson());
		}

		_Menu.PopulateItems(filteredGifts);

		CacheAnims();
	}

	void OnDuplicateGiftsDeleted(WebServiceEvent inEvent, string inData, object inUserData)
	{
		CGDebug.Log("OnDuplicateGiftsDeleted : " + inEvent + " : " + inData, CGDebug.Mask.Gameplay, CGDebug.Priority.Low);
	}

	public override void Show(bool animate = true)
	{
		// The group is activated before the base show runs, and on hide it is deactivated only
		// after the base hide.
		_ActiveGroup.SetActive(true);

		base.Show(animate : animate);
	}

	public override void Hide(bool animate = true)
	{
		base.Hide(animate : animate);

		_ActiveGroup.SetActive(false);
	}

	/// <summary>
	/// Counts the menu's current list, which drops items as they are accepted, rather than
	/// pAllGifts.
	/// </summary>
	public int GetCurrentGiftsCount()
	{
		return _Menu.pGiftsCount;
	}

    public void PlayGiftParticles(ParticleSystem[] particles)
	{
		if (particles.Length > 0)
		{
			for (int i = 0; i < particles.Length; i++)
			{
				particles[i].Play();
			}
		}
	}
}
