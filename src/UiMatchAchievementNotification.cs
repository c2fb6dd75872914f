/*
 * Stores the notification and hands its texture path to the icon downloader.
 */
using UnityEngine;
using SelneRa;

public class UiMatchAchievementNotification : NotificationsBase
{
 public UITextureDownloader _AchievementIcon;

 public void Init(Notification data)
 {
  _Notification = data;
  _AchievementIcon.pUrl = data._TexturePath; 
 }
}
