/*
 * Enables friend notifications when the play-with-friends state starts, and deinitializes the
 * mode's match manager when it ends, if both exist.
 */
using UnityEngine;

public class PlayWithFriendsLogic : StateBase 
{
    protected override void Init()
    {
        base.Init();
        SelneRa.FriendManager.pCanShowNotification = true;
    }

    protected override void DeInit()
    {
        base.DeInit();
        if(PWFModeManager.pInstance != null && PWFModeManager.pInstance.pMatchManager != null)
        {
            PWFModeManager.pInstance.pMatchManager.DeInit();
        }
    }

    private void OnChallengingFriend()
    {

    }

    private void OnAcceptingFriendsChallenge(string friendName)
    {
        
     }
}
