/*
 * Shows a row telling the player that a friend accepted their request, with that friend's picture
 * and a challenge button that updates achievements and passes the friend to OnChallengeClicked.
 */
using UnityEngine;
using SelneRa.UI;
using SelneRa;

public class UiFriendAcceptedItem : MonoBehaviour
{
    public GameObject _AcceptedItemContainer;
    public UIProfilePicture2D _IconImage;
    public UILabel _DisplayText;
    public System.Action<CGPlayerInfo> OnChallengeClicked;

    CGPlayerInfo mPlayerInfo;

    public void Init(CGPlayerInfo playerInfo)
    {
        // A null player leaves the row as it was.
        if (playerInfo != null)
        {
            this.gameObject.SetActive(true);
            mPlayerInfo = playerInfo;
            _IconImage.UserID = playerInfo._UUID;
            _DisplayText.text = string.Format(Localization.Get("accepted_friend_request"), playerInfo.Name);
            _AcceptedItemContainer.SetActive(true);
        }
    }

    /// <summary>
    /// Hides only the content container; the row's own object stays active.
    /// </summary>
    public void Reset()
    {
        _AcceptedItemContainer.SetActive(false);
    }

    public void HandleChallengeClicked()
    {
			CGGooglePlayAchievementManager.Instance.IncrementAchievement(2, 1);
			SelneRa.Gameplay.Achievements.CGAchievementManager.SetAchievement(SelneRa.Gameplay.Achievements.AchievementType.AddFriends, 1);
        if (OnChallengeClicked != null)
        {
            OnChallengeClicked(mPlayerInfo);
        }
    }
}
