using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The vault's videos, as a ScriptableObject the CatalogueManager holds.
/// </summary>
public class VaultCatalogue : ScriptableObject
{
	public List<VaultData> _Vaults = new List<VaultData>();
}
