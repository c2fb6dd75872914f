/*
 * Each frame, plays the scale tween while the timer object is hidden, and once the timer reappears
 * it rewinds the tween, restores the starting scale and disables it. The enabled flag keeps each
 * switch to a single call.
 */
using UnityEngine;

public class DailySpinAnimate : MonoBehaviour {

    public TweenScale _Tweener;
    public GameObject _TimeObj;
	
    
	// Update is called once per frame
	void Update () {
        if (!_TimeObj.activeSelf)
        {
            if (!_Tweener.enabled)
            {
                _Tweener.enabled = true;
                _Tweener.PlayForward();
            }
        }
        else
        {
            if (_Tweener.enabled)
            {
                _Tweener.ResetToBeginning();
                _Tweener.gameObject.transform.localScale = _Tweener.from;
                _Tweener.enabled = false;
            }
        }
        
	}
}
