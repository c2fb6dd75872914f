using System.Collections.Generic;

namespace SelneRa.Gameplay.Achievements
{
    /// <summary>
    /// Info on what to display during match play or achievement unlock.
    /// </summary>
    public class CGAchievementInfo
    {
        [System.Xml.Serialization.XmlElement("AchievementType")]
        public AchievementType _Type;

        [System.Xml.Serialization.XmlElement("AchievementID")]
        public int _ID;
    }

    /// <summary>
    /// An XML root "AchievementsData" with repeated "AchievementInfo" elements deserializes into
    /// _Achievements; each element holds its type and id.
    /// </summary>
    [System.Xml.Serialization.XmlRoot("AchievementsData")]
    public class CGAchievementsData
    {
        [System.Xml.Serialization.XmlElement("AchievementInfo")]
        public List<CGAchievementInfo> _Achievements = new List<CGAchievementInfo>();
    }
}
