/*
 * Shows the rows built by UiChallenges in a recycling menu. PopulateItems creates widgets only for
 * the visible and buffer slots, and SetNextItemInMenu refills a widget with the row at its new
 * index as the list scrolls. Both paths set up a row the same way: as an incoming challenge, a
 * sent challenge awaiting reply, or an empty spacer. When a row's item is deleted,
 * OnChallengeItemDeleted drops it from the saved sent history and from the list, then rebuilds the
 * menu and refreshes the counts.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SelneRa;

public class UiChallengesMenu : CGUIMenu
{
    /// <summary>
    /// Raised with the challenge whose row was removed.
    /// </summary>
    public Action<CGChallengeData> OnUpdatedChallenges;
    public UiChallenges _ChallengesUI;
    /// <summary>
    /// The list last passed to PopulateItems, held by reference, so removals here change the
    /// caller's list too.
    /// </summary>
    List<ChallengesData> mChallenges = new List<ChallengesData>();

    

    public void PopulateItems(List<ChallengesData> inData)
    {

        ClearMenu();

        mChallenges = inData;

        // mMaxItems is left unchanged for a null or empty list.
        if (inData != null && inData.Count > 0) 
		{ 
			mMaxItems = mChallenges.Count; 
		}

		UpdateChallengeCount();

        // Only the first mItemsInMenu plus _BufferItemsCount rows get a widget here; later rows
        // are shown by recycling these widgets in SetNextItemInMenu.
        for (int i = 0; i < mItemsInMenu + _BufferItemsCount; i++)
        {
            if (mChallenges.Count > i)
            {
                GameObject itemContainer = AddTemplateWidget();
                itemContainer.name = i.ToString();

                ChallengesData challengeData = mChallenges[i];
                
                UiChallengeItem challengeItem = itemContainer.GetComponent<UiChallengeItem>();
                if (challengeData._Challenged != null && !string.IsNullOrEmpty(challengeData._Challenged.ChallengeID))
                {
                    challengeItem.Init(challengeData._Challenged);
                    // Handlers are set to null before adding, so a reused widget never calls this
                    // menu twice for one event.
                    challengeItem.OnChallengeItemDeleted = null;
                    challengeItem.OnChallengeItemDeleted += OnChallengeItemDeleted;
                }
                else if (challengeData._BeingChallenged != null && !string.IsNullOrEmpty(challengeData._BeingChallenged.ChallengeID))
                {
                    challengeItem.Init(challengeData._BeingChallenged);
                    challengeItem._ChallengeText.text = string.Format(Localization.Get("challenge_awaiting_text"), challengeData._BeingChallenged.OpponentName);
                    challengeItem.OnChallengeUpdated = null;
                    challengeItem.OnChallengeUpdated += OnChallengeUpdated;
                    challengeItem.OnChallengeItemDeleted = null;
                    challengeItem.OnChallengeItemDeleted += OnChallengeItemDeleted;

					// The nudge button is usable only after the previous buzz has expired.
					challengeItem._NudgeBtn.isEnabled = challengeData._BeingChallenged.HasBuzzExpired();               
                }
                else
                {
                    challengeItem.Init(null);
                }

                CGWidget widget = itemContainer.GetComponent<CGWidget>();
                if (widget != null)
                {
                    // SetNextItemInMenu reads this stored index to find the widget's row.
                    widget.SetIndex(i);
                }
                    
                itemContainer.SetActive(true);
            }
        }

        if (_ScrollView != null)
        {
            _ScrollView.Invoke("ResetPosition", 0.5f);
        }

        _Grid.DelayedReposition();
    }

	/// <summary>
	/// Copies the new buzz expiry into the stored row, so a widget recycled onto this row later
	/// shows the nudge button in its current state.
	/// </summary>
	void OnChallengeUpdated(CGChallengeData inData)
	{
		if(mChallenges != null && inData != null)
		{
			for(int i = 0; i < mChallenges.Count; i++)
			{
				if(mChallenges[i]._BeingChallenged != null && mChallenges[i]._BeingChallenged.ChallengeID == inData.ChallengeID)
				{
					mChallenges[i]._BeingChallenged.BuzzExpireTime = inData.BuzzExpireTime;
				}
			}
		}
	}

	/// <summary>
	/// Counts waiting incoming challenges and pushes the number to the bottom bar and the friends
	/// screen; both singletons must exist when the menu is populated.
	/// </summary>
	void UpdateChallengeCount()
	{
		int count = 0;
		foreach(ChallengesData data in mChallenges)
		{
			if(data._Challenged != null && data._Challenged.State == CGChallengeData.ChallengeState.Waiting)
			{
				count++;
			}
		}

		GuiSingleton<UiBottomBar>.Instance.pChallengesCount = count;
		GuiSingleton<UiPlayWithFriends>.Instance.OnChallengesUpdated(count);
	}

    

    /// <summary>
    /// Runs after the base menu moves a widget to a new index. The widget is reset and filled from
    /// the row at that index, and out-of-range indices are ignored. Any exception is logged with
    /// the index instead of stopping the scroll.
    /// </summary>
    protected override void SetNextItemInMenu(CGWidget inWidget)
    {
        base.SetNextItemInMenu(inWidget);

        if (inWidget != null)
        {
            try
            {
                if (mChallenges != null && mChallenges.Count > inWidget.GetIndex() && inWidget.GetIndex() >= 0)
                {
                    ChallengesData challengeData = mChallenges[inWidget.GetIndex()];

                    inWidget.name = inWidget.GetIndex().ToString();

                    UiChallengeItem challengeItem = inWidget.gameObject.GetComponent<UiChallengeItem>();
                    if (challengeItem != null)
                    {
                        challengeItem.Reset();
                        if (challengeData._Challenged != null && !string.IsNullOrEmpty(challengeData._Challenged.ChallengeID))
                        {
                            challengeItem.OnChallengeItemDeleted = null;
                            challengeItem.Init(challengeData._Challenged);
                            challengeItem.OnChallengeItemDeleted += OnChallengeItemDeleted;
                        }
                        else if (challengeData._BeingChallenged != null && !string.IsNullOrEmpty(challengeData._BeingChallenged.ChallengeID))
                        {
                            challengeItem.Init(challengeData._BeingChallenged);
                            challengeItem.OnChallengeUpdated = null;
                            challengeItem.OnChallengeUpdated += OnChallengeUpdated;
                            challengeItem.OnChallengeItemDeleted = null;
                            challengeItem.OnChallengeItemDeleted += OnChallengeItemDeleted;
                            challengeItem._ChallengeText.text = string.Format(Localization.Get("challenge_awaiting_text"), challengeData._BeingChallenged.OpponentName);                        
                            challengeItem._NudgeBtn.isEnabled = challengeData._BeingChallenged.HasBuzzExpired();
                        }
                        else
                        {
                            challengeItem.Init(null);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message+" : "+inWidget.GetIndex());
            }
        }
    }

    /// <summary>
    /// Removes every saved sent challenge with this ID, stepping i back after each removal, and
    /// saves only when something changed.
    /// </summary>
    private void RemoveChallengeFromHistory(string inChallengeId)
    {
		List<CGChallengeData> sentChallenges = PWFModeManager.GetSavedChallenges();
		if(sentChallenges != null)
		{
			bool removedChallenges = false;
			
			CGDebug.Log("Awaiting responses from "+sentChallenges.Count, CGDebug.Mask.Gameplay, CGDebug.Priority.Low);
			for (int i = 0; i < sentChallenges.Count; i++) 
			{
				if(sentChallenges[i].ChallengeID == inChallengeId)
				{
					CGDebug.Log("Received response, skipping this item", CGDebug.Mask.Gameplay, CGDebug.Priority.Low);
					sentChallenges.RemoveAt(i);
					i--;
					removedChallenges = true;
					continue;
				}
			}
			
			if(removedChallenges)
			{
				PWFModeManager.SaveToSentChallenges(sentChallenges);
			}
		}

    }
    /// <summary>
    /// Removes the first row whose challenge is the same object as the deleted item's. The break is
    /// required because changing mChallenges inside the foreach would make the next step throw. The
    /// menu is then rebuilt from the shortened list.
    /// </summary>
    void OnChallengeItemDeleted(UiChallengeItem item)
    {
        RemoveChallengeFromHistory(item.pChallengeData.ChallengeID);
        foreach(ChallengesData cData in mChallenges)
        {
            if(cData._BeingChallenged != null && cData._BeingChallenged == item.pChallengeData)
            {
                mChallenges.Remove(cData);
                if(OnUpdatedChallenges != null)
                {
                    OnUpdatedChallenges(cData._BeingChallenged);
                }
                break;
            }
            else if(cData._Challenged != null && cData._Challenged == item.pChallengeData)
            {
                mChallenges.Remove(cData);
                if(OnUpdatedChallenges != null)
                {
                    OnUpdatedChallenges(cData._Challenged);
                }
                break;
            }
        }
        _Grid.DelayedReposition();
        PopulateItems(mChallenges);
        if(_ChallengesUI != null)
        {
            _ChallengesUI.UpdateChallengesCount(mChallenges.Count);
        }
    }
    
}
