/*
 * XML-serializable pricing for one booster: a list of cost options, each read from a CostDetails
 * element and giving a currency, an amount to pay and the number of charges that payment buys.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelneRa.SoccerHeroes.Gameplay.Booster
{
    [System.Serializable]
    public class BoosterCostDetails
    {

        [XmlElementAttribute("CostDetails")]
        public List<Details> _Details = new List<Details>();

        [System.Serializable]
        public class Details
        {
            [XmlElementAttribute("BoosterCurrency")]
            public CurrencyType _CurrencyType;

            [XmlElementAttribute("Amount")]
            public int _Amount;

            [XmlElementAttribute("Charges")]
            public int _Charges;
        }
    }
}
