/*
 * Drives the goalie's hand IK toward the ball inside Unity's OnAnimatorIK callback. While blocking
 * is set, both hand weights ease toward ikWeight and the target follows the ball until the ball's
 * z reaches the goalie's z, which turns blocking off; otherwise the weights ease toward zero. The
 * look-at target is always the ball, and the hands aim at the last stored ball position.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class GoalieHandControler : MonoBehaviour 
{

	protected Animator animator;

	public Hand dominateHand;
	public bool weightCorrection = true;

	public bool blocking;
	public float reachDistance = 1;
	public float nonDominateWeekness = 0.25f;
	public float handFollowSpeed = 40;
	public float ikWeight = 0.3f;

	public Transform ball;

	public AnimationCurve weightCurve;

	private float _oldLeftWeight;
	private float _oldRightWeight;
	private Vector3 _ballLocation;
	// Use this for initialization
	private void Start () 
	{
		animator = GetComponent<Animator>();
	}
	
	private void OnAnimatorIK()
	{
		
		if(animator)
		{
			
			animator.SetLookAtPosition ( ball.position );
			float leftWeight = 1;
			float rightWeight = 1;
			
			if(blocking)
			{
				// The lerp factor is deltaTime times handFollowSpeed: at 60 fps and speed 40 it is
				// about 0.67, so the weight covers two-thirds of the remaining gap each frame; a
				// factor of 1 or more snaps straight to the target.
				leftWeight = Mathf.Lerp(_oldLeftWeight, ikWeight, Time.deltaTime * handFollowSpeed);
				rightWeight = Mathf.Lerp(_oldRightWeight, ikWeight, Time.deltaTime * handFollowSpeed);

				animator.SetIKPositionWeight (AvatarIKGoal.LeftHand, leftWeight );
				animator.SetIKPositionWeight (AvatarIKGoal.RightHand, rightWeight );
				if(ball.position.z < transform.position.z)
				{
					_ballLocation = ball.position;
				}
				else
				{
					blocking = false;
				}
			}
			else
			{
				leftWeight = Mathf.Lerp(_oldLeftWeight, 0, Time.deltaTime * handFollowSpeed);
				rightWeight = Mathf.Lerp(_oldRightWeight, 0, Time.deltaTime * handFollowSpeed);

				animator.SetIKPositionWeight (AvatarIKGoal.LeftHand, leftWeight );
				animator.SetIKPositionWeight (AvatarIKGoal.RightHand, rightWeight );
			}
			
			// The stored weights are the starting point for the next frame's easing.
			_oldLeftWeight = leftWeight;
			_oldRightWeight = rightWeight;
			animator.SetIKPosition( AvatarIKGoal.LeftHand, _ballLocation );
			animator.SetIKPosition( AvatarIKGoal.RightHand, _ballLocation );
		}
	}
}
