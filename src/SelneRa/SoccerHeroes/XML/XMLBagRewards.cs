namespace SelneRa.SoccerHeroes.XML
{

    /// <summary>
    /// XML root for the reward list. Holds one Rewards element under BagRewards.
    /// </summary>
    [System.Serializable()]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "BagRewards", Namespace = "")]	
    public class XMLBagRewards
    {
        /// <summary>
        /// Singel class containing all the rewsrds
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Rewards")]
        public Bag.Rewards _Rewards;
    }
}
