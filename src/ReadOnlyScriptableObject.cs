/*
 * Keeps a lazily built value of type T, made by passing this asset through ToJson and then
 * FromJson<T>; RefreshReadOnlyObject rebuilds it on demand.
 */
using UnityEngine;
using Dalvaren.Loc;

public abstract class ReadOnlyScriptableObject<T> : ScriptableObject {

    T readOnlyCopy;

    public virtual T ReadOnlyCopy
    {
        get
        {
            if (readOnlyCopy == null)
            {
                RefreshReadOnlyObject();
            }

            return readOnlyCopy;
        }
    }

    public void RefreshReadOnlyObject()
    {
        readOnlyCopy = ((ReadOnlyScriptableObject<T>)this).ToJson().FromJson<T>();
    }
}
