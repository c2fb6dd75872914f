/*
 * Serializable holder for a challenge, a friend request and an accepted friend request.
 */
using System;
using SelneRa;
using UnityEngine;

[Serializable]
public class SocialElement
{
    public CGChallengeData _ChallengeData;
    public CGPlayerInfo _FriendRequest;
    public CGPlayerInfo _FriendRequestAccepted;
}
