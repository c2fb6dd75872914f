/*
 * Adds two abstract hooks to the read-only base: localizing the asset and returning its entries.
 */
using System.Collections.Generic;
using UnityEngine;

using Dalvaren.Loc;

public abstract class LocalizedScriptableObject<T> : ReadOnlyScriptableObject<T> {

    public abstract void Localize();
    public abstract List<LocHelperEntry> GetLocData();

}
