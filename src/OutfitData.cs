/*
 * Describes one outfit as a set of clothing articles with a cost, currency and flags, and puts
 * them on a Mannequin. Initialise checks every article with an ID against the user's owned items,
 * and isOwned reports whether all of them are owned. WearOutfit assigns articles to the
 * mannequin's slots, and IsWearingOutfit compares IDs slot by slot. GetOutfitIds sets how many
 * completions HandlePurchaseComplete counts.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SelneRa;

[Serializable]
public class OutfitData
{
	public string name;
	public string ID;
	public bool locked;
	
	#region Soft Currency Props
	
	public int _Cost;
	
	public CurrencyType pCurrencyType;
	
	#endregion
	
	public Shirt     shirt;
	public Shorts    shorts;
	public Socks     socks;
	public Shoes     shoes;
	public Hair      hair;
	public Skin      skin;
	public BallData  Ball;
	public Face      Face;
	
	public string _Gender;
	
	public bool isSale = false;
	
	public bool isActive = true;
	
	public OutfitData() 
	{
		locked  = true;
		name    = string.Empty;
		ID      = string.Empty;
	}
	
	private int _purchaseCount;
	private bool _isOwned = false;
	
	public bool isOwned{
		get
        {
            return _isOwned;
		}
	}
	
	/// <summary>
	/// This must run before isOwned is read, because _isOwned stays false until then. Face is not
	/// counted. If no article has an ID, owned and total are both 0, so the outfit counts as owned
	/// and free. Example: shirt and shoes set with only the shirt owned gives owned 1 and total 2,
	/// so the outfit stays unowned.
	/// </summary>
	public void Initialise()
	{
        _isOwned = false;
        int owned = 0;
        int total = 0;

		if (!string.IsNullOrEmpty(shirt.ID))
        {
            total++;
            owned += PlayerIOManager.UserData.IsItemOwned(shirt.ID) ? 1 : 0;
        }
		if (!string.IsNullOrEmpty(socks.ID))
        {
            total++;
            owned += PlayerIOManager.UserData.IsItemOwned(socks.ID) ? 1 : 0;
        }

		if (!string.IsNullOrEmpty(hair.ID))
        {
            total++;
            owned += PlayerIOManager.UserData.IsItemOwned(hair.ID) ? 1 : 0;
        }

		if (!string.IsNullOrEmpty(shoes.ID))
        {
            total++;
            owned += PlayerIOManager.UserData.IsItemOwned(shoes.ID) ? 1 : 0;
        }

		if (!string.IsNullOrEmpty(skin.ID))
        {
            total++;
            owned += PlayerIOManager.UserData.IsItemOwned(skin.ID) ? 1 : 0;
        }

		if (!string.IsNullOrEmpty(shorts.ID))
        {
            total++;
            owned += PlayerIOManager.UserData.IsItemOwned(shorts.ID) ? 1 : 0;
        }

		if (!string.IsNullOrEmpty(Ball.ID))
        {
            total++;
            owned += PlayerIOManager.UserData.IsItemOwned(Ball.ID) ? 1 : 0;
        }

        if(owned == total)
        {
			_isOwned = true;
			// Zeroing _Cost is permanent for this object; a later Initialise that finds an article
			// unowned does not restore the cost.
			_Cost = 0;
		}
	}
	
	/// <summary>
	/// Wear this Outfit. This is not a shortcut for setting the article types individually, there are additional bonuses given based on the number of
	/// articles being equiped simultaneously.
	/// </summary>
	/// <param name="mannequin"></param>
	/// <param name="name"></param>
	/// <param name="number"></param>
	/// <param name="color"></param>
	public void WearOutfit(Mannequin mannequin, string name, string number, CustomJerseyColor color)
	{
		// The name, number and color arguments are not used; this forwards the call with jersey
		// text updating turned off.
		WearOutfit(mannequin, false);
	}
	
	/// <summary>
	/// Returns early when the mannequin reports this same object as its outfit. Otherwise each
	/// article that is non-null with a non-empty ID goes into its slot, and empty ones leave the
	/// current article in place, so a partial outfit mixes with what is already worn.
	/// </summary>
	public void WearOutfit(Mannequin mannequin, bool updateJerseyText = true)
	{
		if(mannequin.GetOutfitData() == this) return;
		
		if(shirt != null && shirt.ID != string.Empty)
		{
			mannequin[ArticleType.shirt] = shirt;
			if(updateJerseyText)
				JerseyManager.SetJerseyTexture((Shirt)mannequin[ArticleType.shirt]);
		}
		
		if(shorts != null && shorts.ID != string.Empty)
		{
			mannequin[ArticleType.shorts] = shorts;
		}
		
		if(socks != null && socks.ID != string.Empty)
		{
			mannequin[ArticleType.socks] = socks;
		}
		
		if(shoes != null && shoes.ID != string.Empty)
		{
			mannequin[ArticleType.shoes] = shoes;
		}
		
		if(hair != null && hair.ID != string.Empty)
		{
			mannequin[ArticleType.hair] = hair;
		}
		
		if(skin != null && skin.ID != string.Empty)
		{
			mannequin[ArticleType.skin] = skin;
		}
		
		if(Ball != null && Ball.ID != string.Empty)
		{
			mannequin[ArticleType.ball] = Ball;
		}
		
		if(Face != null && Face.ID != string.Empty)
		{
			mannequin[ArticleType.face] = Face;
		}
	}

    /// <summary>
    /// Calls Apply on the articles already in the mannequin's slots, for each slot this outfit
    /// fills, rather than assigning this outfit's own articles.
    /// </summary>
    public void ReCustomizeOutfit(Mannequin mannequin, bool updateJerseyText = true)
    {

        if(shirt != null && shirt.ID != string.Empty)
        {
            mannequin[ArticleType.shirt].Apply(); 
            if(updateJerseyText)
                JerseyManager.SetJerseyTexture((Shirt)mannequin[ArticleType.shirt]);
        }

        if(shorts != null && shorts.ID != string.Empty)
        {
            mannequin[ArticleType.shorts].Apply();
        }

        if(socks != null && socks.ID != string.Empty)
        {
            mannequin[ArticleType.socks].Apply();
        }

        if(shoes != null && shoes.ID != string.Empty)
        {
            mannequin[ArticleType.shoes].Apply();
        }
        
        if(hair != null && hair.ID != string.Empty)
        {
            mannequin[ArticleType.hair].Apply();
        }

        if(skin != null && skin.ID != string.Empty)
        {
            mannequin[ArticleType.skin].Apply();
        }
        
        if(Ball != null && Ball.ID != string.Empty)
        {
            mannequin[ArticleType.ball].Apply();
        }
        
        if(Face != null && Face.ID != string.Empty)
        {
            mannequin[ArticleType.face].Apply();
        }

    }
	
	/// <summary>
	/// Determines whether the mannequin is wearing this outfit.
	/// </summary>
	/// <returns><c>true</c> if this instance is actively being worn; otherwise, <c>false</c>.</returns>
	/// <param name="mannequin">Mannequin.</param>
	public bool IsWearingOutfit(Mannequin mannequin)
	{
		// Shirt and face are not compared, and slots this outfit leaves empty are skipped, so the
		// outfit can count as worn while those differ.
		if(shorts.ID != string.Empty && mannequin[ArticleType.shorts].ID != shorts.ID)
			return false;
		
		if(socks.ID != string.Empty && mannequin[ArticleType.socks].ID != socks.ID)
			return false;
		
		if(shoes.ID != string.Empty && mannequin[ArticleType.shoes].ID != shoes.ID)
			return false;
		
		if(hair.ID != string.Empty && mannequin[ArticleType.hair].ID != hair.ID)
			return false;
		
		if(skin.ID != string.Empty && mannequin[ArticleType.skin].ID != skin.ID)
			return false;
		
		if(Ball.ID != string.Empty && mannequin[ArticleType.ball].ID != Ball.ID)
			return false;
		return true;
	}
	
	/// <summary>
	/// Determines whether this mannequin has equipted this outfit.
	/// </summary>
	/// <returns><c>true</c> if this instance has equipted this outfit; otherwise, <c>false</c>.</returns>
	/// <param name="mannequin">Mannequin.</param>
	public bool HasEquiptedOutfit(Mannequin mannequin)
	{
		// The IDs must match and the ownership found by the last Initialise must be true.
		return IsWearingOutfit(mannequin) && isOwned;
	}

	/// <summary>
	/// Recursion increments _purchaseCount until it reaches the number of IDs from GetOutfitIds,
	/// then resets it and reports true. Example: with three IDs, counts 1 and 2 recurse and count 3
	/// completes; with zero IDs the first call completes. A caught exception reports false and
	/// resets the counter.
	/// </summary>
	void HandlePurchaseComplete(bool success, Action<bool> onComplete)
	{
		_purchaseCount++;
		if(_purchaseCount < GetOutfitIds().Length) 
        {
			try
			{
				HandlePurchaseComplete(success, onComplete);
			}
			catch(Exception e)
			{
				SelneRa.CGDebug.LogWarning(e.ToString(), SelneRa.CGDebug.Mask.None, SelneRa.CGDebug.Priority.Mid);
				if(onComplete != null) onComplete(false);
				_purchaseCount = 0;
			}
		}
        else 
        {
			_purchaseCount = 0;
			if(onComplete != null) onComplete(true);
		}
	}
	
	/// <summary>
	/// Collects shirt, shorts, socks, shoes, hair, skin and ball IDs in that order; face is left
	/// out.
	/// </summary>
	public string[] GetOutfitIds()
	{
		List<string> ok = new List<string>();
		
		if(shirt.ID != string.Empty) ok.Add(shirt.ID);
		if(shorts.ID != string.Empty) ok.Add(shorts.ID);
		if(socks.ID != string.Empty) ok.Add(socks.ID);
		if(shoes.ID != string.Empty) ok.Add(shoes.ID);
		if(hair.ID != string.Empty) ok.Add(hair.ID);
		if(skin.ID != string.Empty) ok.Add(skin.ID);
		if(Ball.ID != string.Empty) ok.Add(Ball.ID);
		
		return ok.ToArray();		
	}
	
	/// <summary>
	/// Info for debug
	/// </summary>
	public string Info
	{
		get
		{
			// Only the shirt's info is localized; when there is no shirt the result is empty.
			if(shirt != null) return Localization.Get(shirt.info);
			return string.Empty;
		}
	}

    public override string ToString()
    {
        return "ID: " + ID + ", Name: " + name + ", IsLocked: " + locked + ", IsActive " + isActive + ", IsSale: " + isSale + " IsOwned: " + _isOwned + ", Cost: " + _Cost + ", Currency: " + pCurrencyType.ToString();
    }

}
