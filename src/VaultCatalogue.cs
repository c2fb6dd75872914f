using UnityEngine;

/// <summary>
/// The vault's videos, as a ScriptableObject the CatalogueManager holds.
/// </summary>
public class VaultCatalogue : ScriptableObject
{
}
