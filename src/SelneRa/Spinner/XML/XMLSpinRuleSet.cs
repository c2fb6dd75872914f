/*
 * XmlSerializer model of the spin rule file: a root with an enabled flag and a list of spin rules,
 * each holding a cost, reward sectors and substitute rewards. Field initialisers supply defaults
 * for elements the XML leaves out. SpinManager deserialises it, sorts sectors by Index and looks
 * spins up by ID. The ToString overrides build a readable dump.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SelneRa.Spinner.XML
{
    [XmlRoot("SpinRuleSet")]
    public class XMLSpinRuleSet
    {
        /// <summary>
        /// The initialiser is false, so a file with no Enabled element leaves spins disabled.
        /// </summary>
        [XmlElement("Enabled")]
        public bool _IsEnabled = false;

        /// <summary>
        /// Each SpinRule element becomes one entry in XML order, and SpinManager's
        /// free-then-premium choice follows that order.
        /// </summary>
        [XmlElement("SpinRule")]
        public List<Spin> Items;

        public XMLSpinRuleSet()
        {
        }

        /// <summary>
        /// Returns the first rule whose ID matches exactly, or null when none does.
        /// </summary>
        public Spin GetWithID(string id)
        {
            return Items.Find(x => x.ID == id);
        }

        public override string ToString()
        {
            // Aggregate has no seed, so at least one rule is needed. Each fold adds another
            // leading tab, so rules a, b, c give "\t\ta\n\tb\n\tc".
            return "Rules:\n" + Items.Select(i => i.ToString()).Aggregate((x, y) => "\t" + x + "\n\t" + y) + "\n";
        }

        public class Spin
        {
            public string ID;
            public string Title;
            public string BundlePath;
            /// <summary>
            /// Stays 1 when the rule has no Quantity element.
            /// </summary>
            public int Quantity = 1;

            [XmlElement("Cost")]
            public Cost _Cost;

            public float CoolDownMin;

            [XmlElement("SectorData")]
            public List<SectorData> _SectorData;

            /// <summary>
            /// A rule without a Substitute element keeps this non-null object.
            /// </summary>
            [XmlElement("Substitute")]
            public Substitute _Substitute = new Substitute();

            public override string ToString()
            {
                return "ID: " + ID + "\tTitle: " + Title + "\tCost: " + _Cost +
                    "\tQuantity: " + Quantity + "\tCoolDown: " + CoolDownMin + " min" +
                    "\n\n\tSectorData:\n" + _SectorData.Select(i => i.ToString()).Aggregate((x, y) => "\t" + x + "\n\t" + y) +
                    "\n\n\tSubstitutes: \n" + _Substitute.ToString();
            }

            public class SectorData
            {
                [XmlElement("Index")]
                public int Index;

                [XmlElement("Reward")]
                public RewardInfo _RewardInfo;
                /// <summary>
                /// Has no XmlElement attribute, so the XML element must be named
                /// "relativeProbability".
                /// </summary>
                public float relativeProbability;

                public override string ToString()
                {
                    return "Relative Probability: " + relativeProbability + "\n RewardInfo: " + _RewardInfo;
                }
            }

            public class Substitute
            {
                [XmlElement("Reward")]
                public List<RewardInfo> RewardInfos;

                public override string ToString()
                {
                    return RewardInfos.Select(i => i.ToString()).Aggregate((x, y) => "\t" + x + "\t" + y).ToString();
                }
            }

            public class RewardInfo
            {
                public class IconSize
                {
                    public int Width;
                    public int Height;
                }

                public string Type;
                public float Quantity;
                /// <summary>
                /// Rewards are ownable unless the XML says otherwise, and the animation delay
                /// defaults to -1.
                /// </summary>
                public bool Ownable = true;
                public float ForceRewardAnimDelay = -1;
                public string DisplayInfo;
                public string DisplayIconBundle;

                [XmlElement("IconSize")]
                public IconSize _IconSize;
                [XmlElement("Item")]
                public List<string> Items;

                public override string ToString()
                {
                    return "Type: " + Type + " Quantity: " + Quantity + " Ownable: " + Ownable + " DisplayInfo: " + DisplayInfo + " DisplayIconBundle: " + DisplayIconBundle + "\n" +
                        ((Items.Count > 0) ? Items.Aggregate((x, y) => "\t" + x + "\n\t" + y) + "\n" : "\n");
                }
            }

            public class Cost
            {
                [XmlElement("Value")]
                public int _Value;
                [XmlElement("Currency")]
                public CurrencyType _Type = CurrencyType.HardCurrency;
                [XmlElement("IAPID")]
                public string _IAPID;

                public override string ToString()
                {
                    return "Value: " + _Value + "\tCurrency: " + _Type.ToString() + "\tIAPID: " + _IAPID;
                }
            }
        }
    }
}
