/*
 * Lets the player steer a goalkeeper by swiping. OnSwipe only stores the latest gesture, and
 * FixedUpdate turns it into animator parameters and triggers on the goalie controller, then clears
 * it. Several swipes arriving between two physics steps overwrite each other, so only the last one
 * takes effect. Init must supply the controller before any swipe is processed.
 */
using UnityEngine;

public class PlayerControlledGolie : SwipeRecognizer
{
    private GoalieController mGoalieController;
    private SwipeGesture mSwipeGesture;

    void FixedUpdate()
    {
        // Cleared after handling, so each stored swipe triggers exactly one reaction.
        if(mSwipeGesture != null)
        {
            OnPlayerControlledSwipe();
            mSwipeGesture = null;
        }
    }

    public void Init(GoalieController goalieController)
    {
        mGoalieController = goalieController;
    }

    private void OnPlayerControlledSwipe()
    {
        // Left and Right fire dive triggers only; the other listed directions set BallPosX and
        // BallPosY to -1, 0 or 1 before firing ReactToBall, and unlisted directions do nothing.
        switch(mSwipeGesture.Direction)
        {
            case FingerGestures.SwipeDirection.Left:
                mGoalieController.animator.SetTrigger("DiveLeft");
                break;
            case FingerGestures.SwipeDirection.Right:
                mGoalieController.animator.SetTrigger("DiveRight");
                break;
            case FingerGestures.SwipeDirection.Up:
                mGoalieController.animator.SetFloat("BallPosX", 0);
                mGoalieController.animator.SetFloat("BallPosY", 1);
                mGoalieController.animator.SetTrigger("ReactToBall");
                break;
            case FingerGestures.SwipeDirection.Down:
                mGoalieController.animator.SetFloat("BallPosX", 0);
                mGoalieController.animator.SetFloat("BallPosY", -1);
                mGoalieController.animator.SetTrigger("ReactToBall");
                break;
            // The horizontal sign is mirrored against the swipe: right diagonals set BallPosX -1
            // and left diagonals set +1, while BallPosY follows the swipe.
            case FingerGestures.SwipeDirection.UpperRightDiagonal:
                mGoalieController.animator.SetFloat("BallPosX", -1);
                mGoalieController.animator.SetFloat("BallPosY", 1);
                mGoalieController.animator.SetTrigger("ReactToBall");
                break;
            case FingerGestures.SwipeDirection.UpperLeftDiagonal:
                mGoalieController.animator.SetFloat("BallPosX", 1);
                mGoalieController.animator.SetFloat("BallPosY", 1);
                mGoalieController.animator.SetTrigger("ReactToBall");
                break;
            case FingerGestures.SwipeDirection.LowerRightDiagonal:
                mGoalieController.animator.SetFloat("BallPosX", -1);
                mGoalieController.animator.SetFloat("BallPosY", -1);
                mGoalieController.animator.SetTrigger("ReactToBall");
                break;
            case FingerGestures.SwipeDirection.LowerLeftDiagonal:
                mGoalieController.animator.SetFloat("BallPosX", 1);
                mGoalieController.animator.SetFloat("BallPosY", -1);
                mGoalieController.animator.SetTrigger("ReactToBall");
                break;
        }
    }

    /// <summary>
    /// Only records the gesture; the animator is driven later, in FixedUpdate.
    /// </summary>
    void OnSwipe(SwipeGesture gesture)
    {
        mSwipeGesture = gesture;
    }
}
