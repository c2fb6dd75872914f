/*
 * Copies four notification preferences kept in UserData onto checkboxes and writes each checkbox
 * back when it changes. Show loads the stored values before it activates the panel, and each
 * change handler stores one checkbox's state. A toggle that is switched on may open the
 * description panel, depending on a stored pref.
 */
using UnityEngine;

public class NotificationsTogglePanel : MonoBehaviour
{
    public UICheckbox _FriendOnlineCheckbox;
    public UICheckbox _ChallengeCheckbox;
    public UICheckbox _SentGiftCheckbox;
    public UICheckbox _OtherAlertsCheckbox;
    public EnableNotificationsDescriptionPanel _EnableNotificationsPanel;

    public void Show()
    {
        _FriendOnlineCheckbox.isChecked = UserData.pInstance.NotifyFriendOnline;
        _ChallengeCheckbox.isChecked = UserData.pInstance.NotifyChallengeReceived;
        _SentGiftCheckbox.isChecked = UserData.pInstance.NotifyGiftSent;
        _OtherAlertsCheckbox.isChecked = UserData.pInstance.LocalNotificationsEnabled;

        gameObject.SetActive(true);
    }

    /// <summary>
    /// Works like Show, but a false argument forces every box off; the values stored in UserData
    /// are not written here.
    /// </summary>
    void ResponseCallback(bool accepted)
    {
        _FriendOnlineCheckbox.isChecked = UserData.pInstance.NotifyFriendOnline && accepted;
        _ChallengeCheckbox.isChecked = UserData.pInstance.NotifyChallengeReceived && accepted;
        _SentGiftCheckbox.isChecked = UserData.pInstance.NotifyGiftSent && accepted;
        _OtherAlertsCheckbox.isChecked = UserData.pInstance.LocalNotificationsEnabled && accepted;
        gameObject.SetActive(true);
    }

    #region CheckboxChangeCallbacks

    public void OnFriendsOnlineCheckboxStatusChange()
    {
        UserData.pInstance.NotifyFriendOnline = _FriendOnlineCheckbox.isChecked;
    }

    public void OnNotifyChallengeCheckboxStatusChange()
    {
        UserData.pInstance.NotifyChallengeReceived = _ChallengeCheckbox.isChecked;
    }

    public void OnNotifySendGiftsCheckboxStatusChange()
    {
        UserData.pInstance.NotifyGiftSent = _SentGiftCheckbox.isChecked;
    }

    public void OnOtherAlertsStatusCheckboxStatusChange()
    {
        UserData.pInstance.LocalNotificationsEnabled = _OtherAlertsCheckbox.isChecked;
    }
    #endregion


    public void OnEitherStatusToggle(bool isChecked)
    {
        // Opens the description panel only when the pref exists, holds 0, and the toggle was
        // switched on; a missing key or a switch-off does nothing.
        if (PlayerPrefs.HasKey("PNPCK")
            && isChecked && PlayerPrefs.GetInt("PNPCK") == 0)
        {
            // This panel will appear only when our Notification setting toggle is set to on in Settings menu
            _EnableNotificationsPanel.Show(true);
        }
    }
}
