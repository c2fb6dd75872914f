/*
 * Moves its own object in a straight line between two transforms' positions over _Time seconds,
 * starting after _Delay. StartMoving records both positions, blocks input, starts a looping sound
 * and schedules DelayStart, which enables Update. Update interpolates until time runs out, then
 * fires the stored callback once and deactivates the object.
 */
using System;
using UnityEngine;
using SelneRa;

public class BallMoveAnimator:MonoBehaviour
{
    private float mElapsedTime = 0;
    public float _Time = 1f;
    public float _Delay = 1f;
    
    public Animator _Animator;

	Vector3 mFrom = Vector3.zero;
	Vector3 mTo = Vector3.zero;

    public void StartMoving(Transform from, Transform to,Action callback)
    {
        GuiSingleton<UiTopBar>.Instance._InputBlocker.enabled = true;

        AudioController.PlaySFX("New_Stage_Unlocking_Ball_Moving_Loop",true);
        
        gameObject.SetActive( true );
        // Update stays off until DelayStart runs, so the ball holds still during the delay.
        enabled = false;
        mElapsedTime = 0;
        transform.SetParent( from );
        
        mFrom = from.position;
        mTo = to.position;

        if(callback != null)
            OnMoveComplete += callback;

        Invoke("DelayStart",_Delay);
        
        if(_Animator!=null){
            _Animator.SetTrigger("jump");
        }
    }

    void DelayStart(){
        enabled = true;
    }

    private Action OnMoveComplete;
    
    void Update()
    {
        mElapsedTime+=Time.deltaTime;
            
        if(mElapsedTime >= _Time){
            mElapsedTime = 0;
            if(OnMoveComplete!=null)
                OnMoveComplete();
            OnMoveComplete = null;
            gameObject.SetActive( false );
            return;
        }
        
        transform.position = Vector3.Lerp(mFrom, mTo, mElapsedTime/_Time);
    }
}
