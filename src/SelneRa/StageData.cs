/*
 * XML-mapped description of a stage: its display name, required balls, soft and hard costs, asset
 * path, and the stage that follows it.
 */
using UnityEngine;
using SelneRa;
using System.Xml.Serialization;

namespace SelneRa {
	public class StageData {
		[XmlElement("Stage")]
		public Stage stage;
		[XmlElement("DisplayName")]
		public string _DisplayName;
		[XmlElement("RequiredBalls")]
		public int RequiredBalls;
		[XmlElement("SoftCost")]
		public int softCost;
		[XmlElement("HardCost")]
		public int hardCost;
		[XmlElement("AssetPath")]
		public string _AssetPath;

		[XmlElement("NextStage")]
		public Stage _NextStage;
	}
}
