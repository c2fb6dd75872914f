namespace SelneRa.SoccerHeroes.XML
{

    /// <summary>
    /// This namespace contains the classes representing the XML structures
    /// </summary>
    namespace Bag
    {

        /// <summary>
        /// Here are contained all the available rewards and the tipe of each
        /// </summary>
        [System.Serializable]
        public class Rewards
        {
            /// <summary>
            /// Class representing the better items to be unlocked by the player by means of bags
            /// </summary>
            [System.Xml.Serialization.XmlElementAttribute(ElementName = "GroupUnlockOrder")]
            public GroupUnlockOrder _GroupUnlockOrder;

            /// <summary>
            /// List of the available items to be won via bags
            /// </summary>
            [System.Xml.Serialization.XmlElementAttribute(ElementName = "Item")]
            public System.Collections.Generic.List<Item> _Items;

            public Rewards()
            {
            }

            /// <summary>
            /// Throws a NullReferenceException when the XML has no GroupUnlockOrder element.
            /// </summary>
            [System.Xml.Serialization.XmlIgnore] public System.Collections.Generic.List<string> pUnlockOrder
            {
                get
                {
                    return _GroupUnlockOrder._Group;
                }
            }

            /// <summary>
            /// Returns the items in the group specified by the param.
            /// Usually these groups represent the unlock process
            /// </summary>
            /// <param name="group"></param>
            /// <returns></returns>
            public System.Collections.Generic.List<Item> GetItemsInGroup(string bagID, string group, Item.Type type, int tier = -1)
            {
                // Filters bag, then type, then tier, then group. A tier of -1 and the group
                // "Default" each mean no filter on that field.
                System.Collections.Generic.List<Item> item = GetItemsInTier(bagID, type, tier);
                // With "Default" every group passes, including items from named groups, not just
                // items whose Group is "Default".
                if (group != "Default")
                {
                    item = item.FindAll(x => x.Group == group);
                }

                // FindAll never returns null, so in practice an unmatched group gives an empty
                // list with no log.
                if (item == null)
                {
                    item = new System.Collections.Generic.List<Item>();
                    LogError(string.Format(" No Category {0} items found, returning default", group));
                }
                return item;
            }

            /// <summary>
            /// Gets the items of the specified type
            /// </summary>
            /// <param name="type"></param>
            /// <returns></returns>
            public System.Collections.Generic.List<Item> GetItemsOfType(string bagID, Item.Type type)
            {
                // Unmatched types and bags likewise come back as empty lists without logging.
                System.Collections.Generic.List<Item> item = GetItemsInBag(bagID).FindAll(x => x._Type == type);
                if (item == null)
                {
                    item = new System.Collections.Generic.List<Item>();
                    LogError(string.Format(" No Type {0} items found, returning default", type));
                }
                return item;
            }

            /// <summary>
            /// Gets the items in the specified tier
            /// </summary>
            /// <param name="tier"></param>
            /// <returns></returns>
            private System.Collections.Generic.List<Item> GetItemsInTier(string bagID, Item.Type type, int tier)
            {
                System.Collections.Generic.List<Item> item = GetItemsOfType(bagID, type);
                if (tier != -1)
                {
                    // The filter compares exactly, so items left at the default Tier of -1 only
                    // match when no tier filter is asked for.
                    item = item.FindAll(x => x.Tier == tier);
                }

                if (item == null)
                {
                    item = new System.Collections.Generic.List<Item>();
                    LogError(string.Format(" No Tier {0} items found, returning default", tier));
                }
                return item;
            }

            private System.Collections.Generic.List<Item> GetItemsInBag(string bagID)
            {
                // Throws if _Items is null, that is, if the XML had no Item elements.
                System.Collections.Generic.List<Item> item = _Items.FindAll(x => x.BagID == bagID);
                if (item == null)
                {
                    item = new System.Collections.Generic.List<Item>();
                    LogError(string.Format(" BagID {0} not found, returning default", bagID));
                }
                return item;
            }

            private void LogError(string message, CGDebug.Mask mask = CGDebug.Mask.Gameplay)
            {
                CGDebug.LogError(string.Format("Bag Rewards Log: {0} ", message), mask, CGDebug.Priority.High);
            }

            private void Log(string message, CGDebug.Mask mask = CGDebug.Mask.None)
            {
                CGDebug.Log(string.Format("Bag Rewards Log: {0} ", message), mask);
            }

            public class GroupUnlockOrder
            {
                /// <summary>
                /// List of groups, this groups tell us wich item was unlock before another
                /// </summary>
                [System.Xml.Serialization.XmlElementAttribute(ElementName = "Group")]
                public System.Collections.Generic.List<string> _Group;
            }

            /// <summary>
            /// Item of the bag that can be selected by the player
            /// </summary>
            public class Item
            {
                /// <summary>
                /// Item ID assigned in the inventory
                /// </summary>
                public string ID;
                /// <summary>
                /// Id of the bag from where this item belongs
                /// </summary>
                public string BagID;

                /// <summary>
                /// The types of items available in the game to be won
                /// </summary>
                public enum Type
                {
                    /// <summary>
                    /// If selected this item will add gold to the player
                    /// </summary>
                    Gold,

                    Energy,

                    Cash,
                    /// <summary>
                    /// If selected this item will add booster to the player
                    /// </summary>
                    Booster,


                    BallCard,

                    AvatarItem,
                }

                /// <summary>
                /// The type of item, this is used jointly with the probability rule to specify wich one is selected
                /// </summary>
                [System.Xml.Serialization.XmlElementAttribute(ElementName = "Type")]
                public Type _Type;

                /// <summary>
                /// In wich one of the higher groups is this item contained. This is used in the unlock process
                /// </summary>
                public string Group = "Default";

                /// <summary>
                /// In wich tiers of the collection does this item appear. This is used jointly with the player collection percentage to choose the rarest items
                /// </summary>
                public int Tier = -1;

                public Item()
                {
                }

                public Item(string id, Item.Type type)
                {
                    ID = id;
                    _Type = type;
                }

                public override string ToString()
                {
                    return "Item ID: " + ID + " Type: " + _Type + " BagID: " + BagID + " Group: " + Group + " Tier: " + Tier;
                }
            }
        }
    }
}
