/*
 * Deserialised from XML whose StageDataBase root holds StageData elements that fill StageDataList,
 * and looks up entries by stage. Each lookup returns the first match. When the list is missing or
 * nothing matches, it returns null, or an empty string for the display name.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelneRa
{
	[XmlRoot("StageDataBase")]
	public class StageDatabase
	{
		[XmlElement("StageData")]
		public List<StageData> StageDataList;

		public StageData GetStageDataFromID(string id)
		{
			if (StageDataList != null)
			{
				return StageDataList.Find(item =>
				{
					// Compares the stage's ToString text with id using exact, case-sensitive
					// string equality.
					return item.stage.ToString().Equals(id);
				});
			}

			return null;
		}

		public StageData GetStageDataFromStage(Stage inStage)
		{
			if (StageDataList != null)
			{
				return StageDataList.Find(item => item.stage == inStage);
			}

			return null;
		}

		 public string GetDisaplayName(Stage inStage)
        {
            if(StageDataList != null)
            {
                foreach(StageData data in StageDataList)
                {
                    if(data.stage == inStage)
                    {
                        return data._DisplayName;
                    }
                }
            }
            return string.Empty;
        }
	}
}
