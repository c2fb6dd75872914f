/*
 * Plain data holders for achievements. CGAchievementConfig is one achievement's setup parsed from
 * server JSON: tier thresholds in count, and rewards looked up by the same tier index.
 * CGAchievementData and CGAchievementProgress carry a player's running count and tier index.
 */
namespace SelneRa.Gameplay.Achievements
{
    public class CGAchievementRewards
    {
        public AchievementRewardType rewardType;
        public int count;
    }

    public class CGAchievementConfig
    {
        public string name;
        public string description;
        public string icon;
        public int[] count = null;
        /// <summary>
        /// The id directly relates to AchievementType enum.
        /// </summary>
        public int id;
        public CGAchievementRewards[] rewards = null;
        public string banner_text;
    }

    public class CGAchievementData
    {
        public int id;
        public int nextCount;
        public int index;
        public CGAchievementRewards[] rewards;
        public int count;
        public bool complete;
        public string banner_text = string.Empty;
    }

    public class CGAchievementProgress
    {
        public int id;
        public int count;
        public int index;
    }
}
