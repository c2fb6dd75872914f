namespace SelneRa.SoccerHeroes.XML
{

    /// <summary>
    /// XML root for bag drop data. Holds a single BagDrop under the BagDrops element.
    /// </summary>
    [System.Serializable()]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "BagDrops", Namespace = "")]
    public class XMLBagDrop
    {
        /// <summary>
        /// Singel class containing all the drops
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "BagDrop")]
        public Bag.BagDrop _Drop;
    }
}
