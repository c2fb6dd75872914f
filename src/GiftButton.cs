/*
 * Shows a badge with the number of distinct gift request senders held by the Facebook manager and
 * refreshes it on a repeating timer. Enabling the button asks for requests. Each OnReadRequests
 * callback, which also follows the deletion of a finished request, recounts the senders and
 * schedules the next read.
 */
using UnityEngine;
using System.Collections.Generic;
using c = SelneRa;

public class GiftButton : MonoBehaviour
{

	public UILabel _Count;
	public GameObject _Shine;

	void Awake ()
	{
		c.Facebook.FacebookManager.Instance.OnReadRequests += OnReadRequests;
		c.Facebook.FacebookManager.Instance.OnDeleteFinishedRequest += OnReadRequests;
	}
	void OnEnable ()
	{
		ReadRequests ();
		// The badge stays hidden until a read returns.
		_Count.transform.parent.gameObject.SetActive (false);
		_Shine.SetActive (false);
	}
	void OnDestroy ()
	{
		c.Facebook.FacebookManager.Instance.OnReadRequests -= OnReadRequests;
		c.Facebook.FacebookManager.Instance.OnDeleteFinishedRequest -= OnReadRequests;        
	}
	
	void OnReadRequests (bool result)
	{
		List<c.Facebook.Request> requestlist = new List<c.Facebook.Request> ();
		List<c.Facebook.Request> acceptlist = new List<c.Facebook.Request> ();
		foreach (c.Facebook.Request request in c.Facebook.FacebookManager.Instance.pRequestList)
		{
			c.Facebook.Request r = null;
			if (request.isAccepted)
			{
				// Accepted and pending requests are deduplicated by sender separately, so a sender
				// with both kinds counts twice.
				r = acceptlist.Find (e => {
					return e.fromID == request.fromID;
				});                
				if (r == null)
				{
					acceptlist.Add (request);
				}
			}
			else
			{
				r = requestlist.Find (e => {
					return e.fromID == request.fromID;
				});
				if (r == null)
				{
					requestlist.Add (request);                    
				}
			}
		}        
		if ((requestlist.Count > 0) || (acceptlist.Count > 0))
		{
			_Count.transform.parent.gameObject.SetActive (true);
			_Count.text = (requestlist.Count+acceptlist.Count).ToString();
			_Shine.SetActive (true);
		}
		else
		{
			_Count.transform.parent.gameObject.SetActive (false);
			_Shine.SetActive (false);			
		}
		
		int interval = (int)c.GameDataConfig.GetInt ("GiftsRefreshTime", 60);
		// Schedules the next read after GiftsRefreshTime seconds, 60 by default; when not logged
		// in no read happens, so no callback schedules another.
		Invoke ("ReadRequests", interval);
	}

	void ReadRequests ()
	{
		if (c.Facebook.FacebookManager.pIsLoggedIn)
		{
			c.Facebook.FacebookManager.Instance.ReadRequest ();			
		}
	}
}
