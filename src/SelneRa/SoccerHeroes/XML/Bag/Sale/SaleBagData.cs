/*
 * Sale offer configuration deserialized from XML: a rule set holding the popup's appearance
 * probability and frequency, per-bag prices and discounts, and rules that pick which bag to offer
 * after a given bag closes. Lookups by bag ID go through GetSaleDataFor, and the bag pick is a
 * weighted roll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
namespace SelneRa.SoccerHeroes.XML.Bag.Sale
{
	[System.Serializable]
	[XmlRoot("SaleBagData")]
	public class SaleBagData
	{

		[XmlElement("RuleSet")]
		public RuleSet _RuleSet;

		/// <summary>
		/// Logs and returns null when no entry matches; GetOriginalValueFor and GetDiscountFor then
		/// dereference that null.
		/// </summary>
		public SaleData GetSaleDataFor (string inBag)
		{
			SaleData saleData = _RuleSet._SaleData.Find (p => p._BagID == inBag);
			if (saleData == null) {
				CGDebug.LogError ("No rule set found for " + inBag);
			}
			return saleData;
		}

		public int GetOriginalValueFor(string inBagID)
		{
			return GetSaleDataFor (inBagID)._OriginalValue;
		}

		public int GetDiscountFor (string inBagID)
		{
			return GetSaleDataFor (inBagID)._Discount;
		}
 
		public string GetBagByChanceForPrecededBag (string inBag)
		{
			return _RuleSet._AppearanceRules.GetBagByChanceForPrecededBag (inBag);
		}
	}
	[System.Serializable]
	public class RuleSet
	{
		[XmlElement("UIAppearanceProbability")]
		public int _UIAppearanceProbability;

		[XmlElement("UIAppearanceFrequency")]
		public int _UIAppearanceFrequency;

		[XmlElement("SaleData")]
		public List<SaleData> _SaleData;

		[XmlElement("AppearanceRules")]
		public AppearanceRules _AppearanceRules;


	}

	[System.Serializable]
	public class SaleData
	{
		[XmlElement("BagID")]
		public string _BagID;

		[XmlElement("OriginalValue")]
		public int _OriginalValue;

		[XmlElement("Discount")]
		public int _Discount;

		/// <summary>
		/// Integer arithmetic truncates the discount: 250 at 15% gives 3750 / 100 = 37, so the
		/// result is 213.
		/// </summary>
		public int GetValueAfterDiscount ()
		{
			return _OriginalValue - ((_OriginalValue * _Discount) / 100);
		}
			
	}
	[System.Serializable]
	public class AppearanceRules
	{
		

		[System.Serializable]
		public class Rule
		{

			[System.Serializable]
			public class ProbabilityCriteria
			{
				[XmlElement("BagID")]
				public string _BagID;

				[XmlElement("Probability")]
				public int _Probability;

			}
			[XmlElement("PrecededBag")]
			public string _PrecededBag;

			[XmlElement("ProbabilityCriteria")]
			public List<ProbabilityCriteria> _ProbabilityCriterias;
		}
		[XmlElement("Rule")]
		public List<Rule> _Rules;

		/// <summary>
		/// The criteria are re-sorted by ascending probability, the sorted list is stored back on
		/// the rule, and the values are summed against a roll of 1 to 100; with 60, 25 and 15 the
		/// order is 15, 25, 60, and a roll of 30 reaches 15 + 25 = 40, choosing the 25 entry.
		/// Returns an empty string when no rule matches or the roll exceeds the total; when
		/// preceded bags repeat, the first rule wins.
		/// </summary>
		public string GetBagByChanceForPrecededBag (string inBag)
		{
			string bagID = string.Empty;
			Rule rule = _Rules.Find (p => p._PrecededBag == inBag);
			if (rule != null) {
				rule._ProbabilityCriterias = rule._ProbabilityCriterias.OrderBy (p => p._Probability).ToList ();
				int cumulativeProbability = 0;
				int randomValue = UnityEngine.Random.Range (1, 101);
				for (int i = 0; i < rule._ProbabilityCriterias.Count; i++) {
					cumulativeProbability += rule._ProbabilityCriterias [i]._Probability;
					Log ("Generated :" + randomValue);
					if (randomValue <= cumulativeProbability) {
						bagID = rule._ProbabilityCriterias [i]._BagID;
						Log ("Choosing " + bagID + " with probability " + cumulativeProbability);
						break;
					}
				}
			} else {
				CGDebug.LogError ("No probablity found for bag " + inBag);
			}
			return bagID;
		}

		private void Log (string message)
		{
			CGDebug.Log (message , CGDebug.Mask.Sale);
		}
	}
}
