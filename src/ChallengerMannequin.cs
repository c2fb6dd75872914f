/*
 * keeps one PrototypeChallenger per challenger id in a dictionary. each one is built from a male
 * or female template or taken from an inactive pool object, and is parked off-screen at
 * (1000,1000,1000) until placed. callers create or place challengers by id, then load outfits and
 * check readiness through the same id; unknown ids are ignored or give null or false.
 * mChallengerInstanceId feeds the generated object names: it rises on create, falls on remove and
 * goes back to zero in ResetChallengers.
 */
using System;
using System.Collections.Generic;
using SelneRa;
using UnityEngine;

public class ChallengerMannequin : Singleton<ChallengerMannequin>
{
	public GameObject _MaleChallengerTemplate;
	public GameObject _FemaleChallengerTemplate;

	private Dictionary<string, PrototypeChallenger> mChallengers = new Dictionary<string, PrototypeChallenger>();
    private int mChallengerInstanceId;
    private GameObject mChallengersPool;

	/// <summary>
	/// the templates are deactivated so they only serve as sources for copies, and the pool object
	/// is kept inactive so anything parented to it stays hidden.
	/// </summary>
	private void Awake()
	{
		mChallengersPool = new GameObject("ChallengerPool");

		_MaleChallengerTemplate.gameObject.SetActive(false);
		_FemaleChallengerTemplate.gameObject.SetActive(false);
		mChallengersPool.SetActive(false);
		RegisterSingleton(this);
	}

	/// <summary>
	/// calls Destroy on all the instanciated challenger prototype meshes.
	/// 
	/// this is because Destroyimmediate leaves the dictionary empty but the GameObjects are still alive for the rest of the frame
	/// this would cause incorrect instance id's and duplicate challenger.
	/// </summary>
	public void ResetChallengers()
    {
        // the keys are copied to an array first, so the loop works on a fixed snapshot and the
        // dictionary is cleared only at the end.
        string[] challengerIds = new string[mChallengers.Keys.Count];
        mChallengers.Keys.CopyTo(challengerIds, 0);

        for (int i = 0; i < challengerIds.Length; i++)
        {
            PrototypeChallenger challenger = null;
            mChallengers.TryGetValue(challengerIds[i], out challenger);
            
            if(challenger != null)
            {
                GameObject.Destroy(challenger.gameObject);
            }
        }

        mChallengerInstanceId = 0;
        mChallengers.Clear();
    }

	public void CreateNewChallenger(string id, string inGender)
	{			
		// an id that is already present is left untouched; any gender other than "Male" picks the
		// female template.
		if (!mChallengers.ContainsKey(id))
		{
			if (mChallengersPool.transform.childCount == 0)
			{
				mChallengers.Add(id, Utilities.Instantiate<PrototypeChallenger>(inGender == "Male" ? _MaleChallengerTemplate : _FemaleChallengerTemplate, "Challenger" + mChallengerInstanceId.ToString(), this.transform));
			}
			else
			{
				mChallengersPool.transform.GetChild(0).parent = this.transform;
				mChallengers.Add(id, mChallengersPool.transform.GetChild(0).GetComponent<PrototypeChallenger>());
			}

            // each new challenger is activated, tagged with its id and parked far from the camera
            // until PlaceChallengerOnMarker moves it.
            mChallengers[id].gameObject.SetActive(true);
            mChallengers[id].mChallengerID = id;
			mChallengers[id].transform.position = new Vector3(1000, 1000, 1000);
			
			mChallengerInstanceId++;
		}
	}

	public void RemoveChallenger(string id)
	{
        // unknown ids do nothing; otherwise the entry is dropped and its object destroyed.
        PrototypeChallenger challengerToRemove = mChallengers.ContainsKey(id) ? mChallengers[id] : null;

        if (challengerToRemove != null)
        {
            mChallengers.Remove(id);
            GameObject.Destroy(challengerToRemove.gameObject);
            mChallengerInstanceId--;
        }
    }

	public void PlaceChallengerOnMarker(Transform marker, string id, string inGender)
	{	
		// rebuilds the pool object if it has been destroyed; unlike the one made in Awake, this
		// one is parented under the manager.
		if (mChallengersPool == null)
		{
			mChallengersPool = new GameObject("ChallengersPool");
			mChallengersPool.transform.parent = this.transform;
		}
		
		PrototypeChallenger currentChallenger = null;
		// if it does not already exist
		if (!mChallengers.ContainsKey(id))
		{
			CreateNewChallenger(id,inGender);
		}
		// the challenger is created on demand just above, so the id is in the dictionary at this
		// point.
		currentChallenger = mChallengers[id];
		
		//place it somewhere out of the camera view 
		if (marker == null)
		{
			currentChallenger.transform.position = new Vector3(1000, 1000, 1000);
		}
		else
		{
			// place the challenger.
			currentChallenger.transform.position = marker.position;
			currentChallenger.transform.rotation = marker.rotation;
		}
	}

	public void LoadChallengerOutfit(string id, OutfitData inOutfitdata, Action<PrototypeChallenger> challengerOutfitReadyCallback)
	{
		if (mChallengers.ContainsKey(id))
		{
			// the callback is stored on the challenger before loading starts, so it is in place
			// when the outfit reports ready.
			mChallengers[id].OnChallengerOutfitReady = challengerOutfitReadyCallback;
			mChallengers[id].LoadOutfit(inOutfitdata);
		}
	}

	public bool IsChallengerOutfitReady(string id)
	{
		if (mChallengers.ContainsKey(id))
		{
            return mChallengers[id].pIsOutfitReady;
		}
	    return false;
	}

	public void SetPositionModeOfChallenger(string id, PositionMode mode)
	{
		if (mChallengers.ContainsKey(id))
		{
			mChallengers[id].SetPositionMode(mode);
		}
	}

	public PrototypeChallenger GetChallenger(string id)
	{
		if (mChallengers != null && mChallengers.ContainsKey(id))
		{
			return mChallengers[id];
		}

		return null;
	}

	public List<PrototypeChallenger> GetAllChallenger()
	{
		// returns a new list, so callers can change it without touching the dictionary; it is
		// empty when there are no challengers.
		List<PrototypeChallenger> list_of_challagers = new List<PrototypeChallenger>();

		if (mChallengers != null && mChallengers.Count > 0)
		{
			List<string> keys = new List<string>(mChallengers.Keys);
			foreach(string key in keys)
			{
				list_of_challagers.Add (mChallengers[key]);
			}
		}

		return list_of_challagers;
	}

	public void ResetAllChallengerPosition()
	{
		string[] challengerIds = new string[mChallengers.Keys.Count];
		mChallengers.Keys.CopyTo(challengerIds, 0);

		for (int i = 0; i < challengerIds.Length; i++)
		{
			// each id already exists, so the gender argument is never used, and every challenger
			// is just moved off-screen through the null-marker path.
			PlaceChallengerOnMarker(null, challengerIds[i], "Male");
		}
	}
}
