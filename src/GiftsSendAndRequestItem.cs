/*
 * One row of the send-and-request menu with up to two GiftItem slots. Init binds the first player
 * to slot 0 and the second to slot 1, leaving any further slots alone, and Reset clears every
 * slot.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using SelneRa;

public class GiftsSendAndRequestItem : MonoBehaviour
{
    public List<GiftItem> _InviteItems;
    
    public void Init(CGPlayerInfo inItem1, 
                     CGPlayerInfo inItem2,
                     UICheckbox inCheckBox, 
                     Action<CGPlayerInfo,bool> inCallback)
    {
        // A null or empty slot list makes Init do nothing.
        if(_InviteItems != null)
        {
            if(_InviteItems.Count > 0)
            {
                _InviteItems[0].Init(inItem1,inCheckBox,inCallback);
            }
            
            if(_InviteItems.Count > 1)
            {
                _InviteItems[1].Init(inItem2,inCheckBox,inCallback);
            }
        }
    }

    public void Reset()
    {
        if(_InviteItems != null)
        {
            foreach (GiftItem item in _InviteItems)
            {
                item.Reset();
            }
        }
    }
}
