/*
 * A plain serializable record passed through the notification queue; which fields matter depends
 * on _Type, and _Priority decides queue order, highest first.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SelneRa
{
    [System.Serializable]
    public class Notification
    {
        public string _ChallengeID = string.Empty;
        public string _ChallengeText = string.Empty;
        public NotificationType _Type = NotificationType.NOT_SET;
        public List<CGPlayerInfo> _Players;
        public string _TexturePath;
        public bool _IgnoreNoShowZone = false;
        public RoomInfo _RoomToJoin;
        public CGMatchArenaSettings.CGMatchAreana _Arena;
        public int _Priority = 0;
    }
}
