namespace SelneRa.SoccerHeroes.XML
{

    /// <summary>
    /// XML root for the probability rules. Holds one ProbabilityRules element under BagRuleSet.
    /// </summary>
    [System.Serializable()]
    [System.Xml.Serialization.XmlRootAttribute(ElementName="BagRuleSet", Namespace="")]
    public class XMLBagRules
    {
        /// <summary>
        /// Singel class containing all the rules
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ProbabilityRules")]
        public Bag.ProbabilityRule _Rules;
    }
}
