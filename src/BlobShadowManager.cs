/*
 * Creates one blob shadow object per target transform, sized by shadow type, and destroys it when
 * asked. The static RequestShadow and RevokeShadow forward to the singleton instance that Awake
 * registers. That instance owns a per-type size table and a map from transform to shadow. A
 * transform must be requested before it is revoked, and it can hold only one shadow at a time.
 * RevokeShadow does nothing when no instance exists, so it can be called during teardown.
 */
using UnityEngine;
using System.Collections.Generic;
using SelneRa;

public class BlobShadowManager : Singleton<BlobShadowManager>
{
    public enum BlobShadowType
    {
        Player,
        Ball,
        LargeObject,
    }

    public Dictionary<BlobShadowType, Vector3> shadowSizes;
    public GameObject BlobShadowPrefab;
    public Dictionary<Transform, BlobShadow> registeredShadows;

    /// <summary>
    /// Counts requests minus revokes and is used only by the assert in _RevokeShadow.
    /// </summary>
    private int shadowCount = 0;

    void Awake()
    {
        RegisterSingleton(this);

        registeredShadows = new Dictionary<Transform, BlobShadow>();

        shadowSizes = new Dictionary<BlobShadowType, Vector3>();
        shadowSizes.Add(BlobShadowType.Ball, new Vector3(0.645f, 0.645f, 0.645f));
        shadowSizes.Add(BlobShadowType.LargeObject, new Vector3(2.5f, 2.5f, 2.5f));
        shadowSizes.Add(BlobShadowType.Player, new Vector3(1.655f, 1.655f, 1.655f));
    }

    public static void RequestShadow(BlobShadowType type, Transform target, bool useInitialPosition, float manualGroundHeight = 0.015f)
    {
        Instance._RequestShadow(type, target, useInitialPosition, manualGroundHeight);
    }

    public void _RequestShadow(BlobShadowType type, Transform target, bool useInitialPosition, float manualGroundHeight)
    {
        shadowCount++;
        GameObject shadowPrefab = Instantiate(BlobShadowPrefab);
        BlobShadow shadow = shadowPrefab.GetComponent<BlobShadow>();
        // The indexer throws KeyNotFoundException for a type with no size entry; Awake fills one
        // size for each of the three enum values.
        shadow.Initialize(shadowSizes[type], target, useInitialPosition, manualGroundHeight);
        shadow.transform.parent = ContentLoader.Instance.contentParent;

        // Dictionary.Add throws if the target already has a shadow, and by then the new shadow
        // object has already been instantiated and parented.
        registeredShadows.Add(target, shadow);
    }

    public static void RevokeShadow(Transform target)
    {
        if (HasInstance())
        {
            Instance._RevokeShadow(target);
        }
    }

    private void _RevokeShadow(Transform t)
    {
        if (t == null)
        {
            SelneRa.CGDebug.LogError("_RevokeShadow transform is null");
            return;
        }

        // The counter drops before the lookup, so revoking a transform that was never registered
        // still lowers it.
        shadowCount--;
        SelneRa.CGDebug.Assert(shadowCount >= 0);

        BlobShadow shadow;
        bool foundShadow = registeredShadows.TryGetValue(t, out shadow);
        SelneRa.CGDebug.Assert(foundShadow, t.name + " does not have a shadow");
        SelneRa.CGDebug.Assert(shadow != null, t.name + " shadow is null");

        if (foundShadow)
        {
            registeredShadows.Remove(t);
        }

        // The shadow object is destroyed only in play mode; outside play mode only the map entry
        // is removed.
        if (Application.isPlaying && shadow != null)
        {
            Destroy(shadow.gameObject);
        }
    }
}
