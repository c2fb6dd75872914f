using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The ready-made outfits (whole kits) of the locker room, shipped in catalogue.unity3d beside the
/// ArticleCatalogue.
/// </summary>
public class OutfitCatalogue : ScriptableObject
{
	public List<OutfitData> outfits = new List<OutfitData>();
}
