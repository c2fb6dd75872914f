/*
 * Clones a light prefab, by default on Start. In play mode the clone is parented to the main
 * camera at its local origin, and OnDestroy destroys the clone.
 */
using UnityEngine;
using SelneRa;

public class MainCameraLightMaker : MonoBehaviour
{

    /// <summary>
    ///     oh hey! can you put an ugly light for me? i would love that.
    /// </summary>
    public GameObject sourceLight;

    GameObject lightInstance;
    public bool applyLightOnStart = true;


    void Start()
    {
        if (applyLightOnStart)
        {
            ApplyLight();
        }
    }

    void OnDestroy()
    {
        DestroyLight();
    }
    
    public void ApplyLight()
    {
        if (sourceLight == null)
        {
            CGDebug.LogError("Can't apply light. sourceLight is not defined.");
            return;
        }
        lightInstance = Instantiate(sourceLight);

        // Outside play mode the clone has no parent, so the zeroed position and rotation apply in
        // world space.
        if (Application.isPlaying)
        {
            lightInstance.transform.parent = Camera.main.transform;
        }

        lightInstance.transform.localPosition = Vector3.zero;
        lightInstance.transform.localRotation = Quaternion.identity;
    }
    
    public void DestroyLight()
    {
        if (lightInstance != null)
        {
            // Each ApplyLight call overwrites lightInstance, so only the latest clone is destroyed
            // here.
            DestroyImmediate(lightInstance);
        }
        else
        {
            CGDebug.LogWarning("No light instance to destroy.");
        }
    }



}
