/*
 * XML-serializable data with a root element holding a list of tier entries, each pairing a Stage
 * with three integer percentages.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Collections.Generic;

[XmlRoot("MultiplayerScenarioData")]
public class MultiplayerScenarioData {

    [XmlElement("TierScenarioData")]
    public List<TierScenarioData> _TierData;

    public MultiplayerScenarioData() {

    }
}


public class TierScenarioData {

    public Stage Stage;
    public int EasyPercentage;
    public int MediumPercentage;
    public int HardPercentage;

}
