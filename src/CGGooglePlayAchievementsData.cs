/*
 * Asset data for the achievement manager: each entry is a category whose ordered _Steps list forms
 * a chain, and each step carries a display name, a service achievement id and the running count
 * that unlocks it.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class CGGooglePlayAchievementsData : ScriptableObject
{
    [Serializable]
    public class CGGooglePlayAchievements
    {
        public string _Category;
        public List<CGGooglePlayAchievementsInfo> _Steps = new List<CGGooglePlayAchievementsInfo> ();
    }

    [Serializable]
    public class CGGooglePlayAchievementsInfo
    {
        public string _Name;
        public string _AchievementId;
        public int _UnlockValue;

    }
    public List<CGGooglePlayAchievements> _Achievements = new List<CGGooglePlayAchievements>();
}
