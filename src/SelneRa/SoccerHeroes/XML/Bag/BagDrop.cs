/*
 * XML-mapped bag drop tables: multiplayer games, keyed by GameID, hold tiered drops of bags with
 * cost, weighted probability and cooldown, while saga drops map a level number to a reward bag ID.
 * Lookups return null when nothing matches, and Drop.GetBagByChance makes a weighted random pick
 * from one tier's bags.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SelneRa.SoccerHeroes.XML.Bag
{
	public class BagDrop
	{

		public class Multiplayer
		{
			public class Game
			{
				[XmlElement(ElementName = "GameID")]
				public string _GameID = string.Empty;
				[XmlElement(ElementName = "Drop")]
				public List < Drop > _Drop;

				public Drop GetDrop(int tier)
				{
					return _Drop.Find( x => x.Tier == tier);
				}
			}
			public class Drop
			{
				public int Tier = -1;
				[XmlElement(ElementName = "Bag")]
				public List < Bag > _Bags;

				public override string ToString()
				{
					return "Tier: " + Tier + "\n\t\t" + string.Join("\n\t\t" , _Bags.Select(x => x.ToString()).ToArray());
				}

				/// <summary>
				/// Bags are sorted by ascending probability and summed against a roll of 1 to 100;
				/// with 50, 30 and 20 the order is 20, 30, 50, and a roll of 35 passes 20, then
				/// falls within 20 + 30 = 50, picking the 30 bag. A single bag is returned without
				/// checking, a total other than 100 is only logged, and if the total is below 100 a
				/// high roll returns null.
				/// </summary>
				public Bag GetBagByChance()
				{
					List<Bag> bags = _Bags;
					if (bags.Count == 1) {
						return bags [0];
					}

					int total = _Bags.Sum (x => x.Probability);
					if (total != 100) {
						Debug.LogError ("Multiplayer Drop: Check xml, total probability not matching to 100: \n\t\t" + ToString ());
					}
					Bag returnValue = null;
					int rand = UnityEngine.Random.Range (1, 101);
					int prev = 0;
					List<Bag> sortedBags = bags.OrderBy (x => x.Probability).ToList ();
					foreach (Bag b in sortedBags) {
						int current = prev + b.Probability;
						if (rand <= current) {
							returnValue = b;
							break;
						}
						prev = current;
					}
					return returnValue;

				}

				public Bag GetBag(string ID)
				{
					return _Bags.Find (p => p.ID == ID);
				}

				public class Bag
				{
					public string    ID;
					public int       Cost;
					public int       Probability;
					public float     CoolDownSec;
					public int		 CostDropPerHour;
					public override string ToString ()
					{
						return string.Format("ID: {0},\tCost: {1},\tProbility: {2},\tCoolDown: {3} Sec " , ID, Cost, Probability,CoolDownSec);
					}
					/// <summary>
					/// MemberwiseClone gives an independent copy because every field is a string or
					/// a value type.
					/// </summary>
					public Bag Clone()
					{
						return (Bag)this.MemberwiseClone();
					}
				}
			}	

			[XmlElement(ElementName = "Game")]
			public List < Game > _GameModes;

			public Game GetGame(string gameid)
			{
				return _GameModes.Find (x => x._GameID == gameid);
			}
		}

		public class Saga
		{
			[XmlElement(ElementName = "Drop")]
			public List <Drop> _Drop;

			public string GetBagFor(int levelNo)
			{
				Drop drop = _Drop.Find(x => x.LevelNo == levelNo);
				return (drop == null)? null: drop.RewardBagID;
			}

			/// <summary>
			/// A distinct XML type name keeps XmlSerializer from rejecting two nested types that
			/// are both named Drop.
			/// </summary>
			[XmlType("SagaDrop")] public class Drop : DropBase
			{
				public int LevelNo = -1;
			}
		}

		public class DropBase
		{
			[XmlElement(ElementName = "BagID")]
			public string RewardBagID;
		}

		[XmlElement(ElementName = "Multiplayer")]
		public Multiplayer _Multiplayer;
		[XmlElement(ElementName = "Saga")]
		public Saga _SagaDrop;


	}
}
