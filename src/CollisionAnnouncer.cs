/*
 * Passes collision-enter and trigger-enter events on to subscribers. A tag filter can be applied,
 * and a once-until-Reset gate can be applied. Collisions can also vibrate the device when both the
 * component and the player preference allow it.
 */
using UnityEngine;
using SelneRa;



public class CollisionAnnouncer : BaseBehaviour {

    public event System.Action<Collision, GameObject> OnCollision;
    public event System.Action<Collider, Collider> OnTrigger;

    public bool mustHaveTag = false;
    public string tagToHave = "";
    // Need to be reset..
    public bool mustBeReset = false;
    public bool hepticFeedback = false;   
    public bool debugWarnings = false;
    bool ready = true;

    void OnCollisionEnter(Collision col)
    {
        if(mustHaveTag == false || (mustHaveTag == true && col.transform.tag == tagToHave))
        {
            // With mustBeReset on, only the first matching hit after Reset (or after start) raises
            // events.
            if(mustBeReset == false ||  (mustBeReset == true && ready == true))
            {
                if (OnCollision != null)
                {
                    OnCollision(col, gameObject);
                }
                if(hepticFeedback && Utilities.GetPrefBool("GamePlayVibrate"))
                {
					string _vibrate = GameDataConfig.GetString("VibrateDuration", "100");
                    // long.Parse throws if the configured duration is not a whole number.
                    Vibration.Vibrate( long.Parse(_vibrate));
                }
            }
            // Cleared on every tag-matching hit even when mustBeReset is off, so turning
            // mustBeReset on later blocks events until Reset is called.
            ready = false;
            
        }
        
    }

    void OnTriggerEnter(Collider col)
    {
        if (mustHaveTag == false || (mustHaveTag == true && col.transform.tag == tagToHave))
        {
            if (mustBeReset == false || (mustBeReset == true && ready == true))
            {
                if (OnTrigger != null)
                {
                    // Hands over the other collider first and this object's own collider second.
                    OnTrigger(col, collider);
                }
            }
            ready = false;
        }

    }

    public void Reset()
    {
        ready = true;
        
    }

	

}
