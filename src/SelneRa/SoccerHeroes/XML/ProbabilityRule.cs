using System.Linq;

namespace SelneRa.SoccerHeroes.XML
{
    /// <summary>
    /// This namespace contains the classes representing the XML structures
    /// </summary>
    namespace Bag
    {
        /// <summary>
        /// The probability rule from where the item is going to be selected. Thi way we will avoid hardcoded chances in the class itself
        /// </summary>
        [System.Serializable]
        public class ProbabilityRule
        {
            /// <summary>
            /// List of the different rules
            /// </summary>
            [System.Xml.Serialization.XmlElementAttribute(ElementName = "Rule")]
            public System.Collections.Generic.List<Rule> _Items;


            public ProbabilityRule()
            {
            }

            /// <summary>
            /// Gets the Rule class based on the KEY
            /// </summary>
            /// <param name="key"></param>
            /// <returns></returns>
            public Rule Get(string key)
            {
                // Returns null rather than a default when no rule matches the key, despite the log
                // text, so callers must check the result. Throws if _Items was never filled by the
                // XML.
                Rule item = _Items.Find(x => x.Key == key);
                if (item == null)
                {
                    LogError(" No Rule for key " + key + " found, returning default");
                }
                return item;
            }

            private static void Log(string message, CGDebug.Mask mask = CGDebug.Mask.Gameplay)
            {
                CGDebug.Log(string.Format(" BagProbability: {0}", message), mask);
            }

            private static void LogError(string message, CGDebug.Mask mask = CGDebug.Mask.Gameplay)
            {
                CGDebug.LogError(string.Format(" BagProbability: {0}", message), mask, CGDebug.Priority.High);
            }

            public class Rule
            {
                /// <summary>
                /// Key to access the desired rule
                /// </summary>
                public string Key;

                /// <summary>
                /// Class containing the rule declarations, this rules declare special stuff that only apply to determinated bags
                /// </summary>
                [System.Xml.Serialization.XmlElementAttribute(ElementName = "Declaration")]
                public Declaration _Declaration;

                /// <summary>
                /// Class that select a rule based on probability
                /// </summary>
                [System.Xml.Serialization.XmlElementAttribute(ElementName = "TypeProbability")]
                public TypeProbability _TypeProbability;

                public Rule()
                {
                }

                /// <summary>
                /// This class used to store the specific declarations
                /// </summary>
                public class Declaration
                {
                    /// <summary>
                    /// List of bags declared in this rule
                    /// </summary>
                    [System.Xml.Serialization.XmlElementAttribute(ElementName = "Bag")]
                    public System.Collections.Generic.List<Bag> _Bags;

                    /// <summary>
                    /// Gets the Declaration Bag class based on the ID
                    /// </summary>
                    /// <param name="BagID"></param>
                    /// <returns></returns>
                    public Bag GetBag(string BagID)
                    {
                        // Matches the ID exactly and case-sensitively. With duplicate IDs the
                        // first one in XML order wins.
                        Bag item = _Bags.Find(x => x.ID == BagID);
                        if (item == null)
                        {
                            // A missing declaration yields an empty Bag: null Name and ID, and
                            // zero quantities and cost. Callers never get null.
                            item = new Bag();
                            LogError("Bag Declaration Log: Declaration for bag id: " + BagID + " not found, returning default");
                        }
                        return item;
                    }

                    /// <summary>
                    /// Class represeting the declared bags
                    /// </summary>
                    public class Bag
                    {
                        public string ID; //Name ID
                        public string Name; //Custom show name
                        public int MinQuantity; //Min guarantied quantity of items in this bag
                        public int MaxQuantity; //Max Posible quantity
                        public int Cost; //Cost of the bag, this may be overidden for special offers

                        /// <summary>
                        /// Returns the Name if exists if not, returns the ID
                        /// </summary>
                        /// <returns></returns>
                        public string GetName()
                        {
                            // An empty Name counts as absent, so GetName falls back to the ID.
                            return !string.IsNullOrEmpty(Name) ? Name : ID;
                        }
                    }
                }

                /// <summary>
                /// Holds ItemType entries for every bag, told apart by BagID. Each bag's entries
                /// split into guaranteed ones, with probability -1, and ones weighted by
                /// percentage.
                /// </summary>
                public class TypeProbability
                {
                    /// <summary>
                    /// List of possible item types and their probabilities
                    /// </summary>
                    [System.Xml.Serialization.XmlElementAttribute(ElementName = "ItemType")]
                    public System.Collections.Generic.List<ItemType> _Items;

                    public TypeProbability()
                    {
                    }

                    /// <summary>
                    /// Guaranteed items are those whose probability is -1
                    /// </summary>
                    /// <returns></returns>
                    public System.Collections.Generic.List<ItemType> GetGuarantiedItemTypes(string BagID)
                    {
                        // Throws through GetItemTypesInBag if the bag has no item types at all. An
                        // empty list only means none are guaranteed.
                        return GetItemTypesInBag(BagID).FindAll(x => x._Probabilty == -1);
                    }



                    /// <summary>
                    /// Rolls a percentile against the bag's non-guaranteed types. Their
                    /// probabilities should add up to 100; if they add up to less, a high roll
                    /// selects nothing and null comes back.
                    /// </summary>
                    public ItemType GetItemTypeByChance(string BagID)
                    {
                        System.Collections.Generic.List<ItemType> items = GetItemTypesInBag(BagID);
                        // GetItemTypesInBag returns a fresh list from FindAll, so removing from it
                        // leaves _Items untouched.
                        items.RemoveAll(x => x._Probabilty == -1);

                        ItemType selected = null;

                        // The upper bound is exclusive, so percent runs from 1 to 100.
                        int percent = UnityEngine.Random.Range(1, 101);
                        int lowerLimit = 0;

                        // Sorted ascending, the smallest share takes the lowest band. For example,
                        // shares 10, 30, 60 give bands 1-10, 11-40, 41-100, so a roll of 35 picks
                        // the 30 entry. The order changes which entry a roll hits but not the
                        // odds.
                        System.Collections.Generic.List<ItemType> toCheck = items.OrderBy(x => x._Probabilty).ToList<ItemType>();
                        foreach (ItemType au in toCheck)
                        {
                            // A zero-probability entry gets an empty band and is never picked. If
                            // two entries have equal shares, OrderBy keeps their XML order.
                            int higherLimit = lowerLimit + au._Probabilty;
                            if (percent <= higherLimit)
                            {
                                selected = au;
                                break;
                            }

                            lowerLimit = higherLimit;
                        }

                        if (selected == null)
                        {
                            LogError("Get ItemTypeByChance, item was not found for percentile: " + percent + ". Check if all item types' overall probabilities add up to 100 in Bag: \"" + BagID + "\"");
                        }

                        return selected;
                    }

                    /// <summary>
                    /// Gets the Item types class for specific bag
                    /// </summary>
                    /// <param name="BagID"></param>
                    /// <returns></returns>
                    public System.Collections.Generic.List<ItemType> GetItemTypesInBag(string BagID)
                    {
                        // Throws rather than returning empty, so a BagID with no ItemType entries
                        // stops both the chance roll and the guaranteed lookup.
                        System.Collections.Generic.List<ItemType> item = _Items.FindAll(x => x.BagID == BagID);
                        if (item.Count == 0)
                        {
                            throw new System.Exception("Bag Rewards Log: Item Types for bag id: " + BagID + " not found");
                        }
                        return item;
                    }

                    public class ItemType
                    {
                        public string BagID;

                        /// <summary>
                        /// Type of reward, this one is assigned in the reward section
                        /// </summary>
                        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Type")]
                        public Rewards.Item.Type _Type;

                        /// <summary>
                        /// Probability of this type to appear
                        /// </summary>
                        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Probabilty")]
                        public int _Probabilty;

                        /// <summary>
                        /// List of possible quantities for this item type
                        /// </summary>
                        [System.Xml.Serialization.XmlElementAttribute(ElementName = "QuantityProbability")]
                        public System.Collections.Generic.List<ProbableQuantity> _QuantityProbability;

                        /// <summary>
                        /// If the item is borrowed (this has priority over the probability system), this is the threshold to allow the player to borrow.
                        /// </summary>
                        [System.Xml.Serialization.XmlElementAttribute(ElementName = "BorrowThreshold")]
                        public int _BorrowThreshold;

                        public ItemType()
                        {
                        }

                        /// <summary>
                        /// If any quantity is marked -1, one of those is picked uniformly and the
                        /// weights are ignored. Otherwise a 1-100 roll walks the cumulative bands
                        /// as in GetItemTypeByChance. Returns -1 when nothing matches, such as
                        /// weights adding up to under 100 or an empty list.
                        /// </summary>
                        public int GetQuantityByChance()
                        {
                            int selected = -1;
                            int index = -1;
                            System.Collections.Generic.List<ProbableQuantity> quantities = _QuantityProbability.FindAll(x => x.Probabilty == -1);
                            if (quantities.Count != 0)
                            {
                                // The int overload of Range excludes the upper bound, so this is a
                                // valid index from 0 to Count-1.
                                index = UnityEngine.Random.Range(0, quantities.Count);
                                selected = quantities[index].Quantity;
                            }
                            else
                            {
                                index = UnityEngine.Random.Range(1, 101);
                                int lowerLimit = 0;

                                // Ascending by weight, the same way the item types are ordered.
                                // For example, weights 20 and 80 give bands 1-20 and 21-100.
                                System.Collections.Generic.List<ProbableQuantity> toCheck = _QuantityProbability.OrderBy(x => x.Probabilty).ToList<ProbableQuantity>();
                                foreach (ProbableQuantity au in toCheck)
                                {
                                    int higherLimit = lowerLimit + au.Probabilty;
                                    if (index <= higherLimit)
                                    {
                                        selected = au.Quantity;
                                        break;
                                    }

                                    lowerLimit = higherLimit;
                                }
                            }
                            
                            return selected;
                        }

                        public override string ToString()
                        {
                            return "Type: " + _Type + ", BagID: " + BagID + ", Probability: " + _Probabilty;
                        }

                        public string ToStringFull()
                        {
                            // Throws if _QuantityProbability is null, that is, if the XML had no
                            // QuantityProbability elements.
                            return ToString() + "\n\t\tBorrow Threshold\t" + _BorrowThreshold + ", \n\t\tQuantity Probability:\t" + string.Join(",\n\t\t\t\t\t", _QuantityProbability.Select(x => x.ToString()).ToArray<string>());
                        }

                        public class ProbableQuantity
                        {
                            public int Quantity;
                            /// <summary>
                            /// Defaults to -1, so a quantity with no Probabilty element in the XML
                            /// counts as a uniform pick and turns off weighting for the whole item
                            /// type.
                            /// </summary>
                            public int Probabilty = -1;

                            public ProbableQuantity()
                            {
                            }

                            public override string ToString()
                            {
                                return "Quantity: " + Quantity + " Probability: " + Probabilty;
                            }
                        }
                    }
                }
            }
        }
    }
}
