/*
 * Keeps at most one spawned instance per resource path under contentParent, using a dictionary
 * from path to object so content can be unloaded by that same path. By default, loading destroys
 * everything already loaded first. The registered instance's serialized SkinLoader is also exposed
 * through a static accessor.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SelneRa;

public class ContentLoader : Singleton<ContentLoader>
{

    public Transform contentParent;

    private Dictionary<string, GameObject> content = new Dictionary<string, GameObject>();
    [SerializeField] private SkinLoader _skinLoader;

     void Awake()
    {
        RegisterSingleton(this);
    }

    /// <summary>
    /// Reads through the registered instance, so Awake must already have run.
    /// </summary>
    public static SkinLoader skinLoader
    {
        get
        {
            return Singleton<ContentLoader>.Instance._skinLoader;
        }
    }

    public void LoadContent(string contentPath)
    {
        LoadContent(contentPath, true);
    }

    public void LoadContent(string contentPath, bool unloadOtherContent)
    {
        // A path that is already loaded only logs a warning: nothing is instantiated, and other
        // content stays loaded even when unloadOtherContent is true.
        if (!content.ContainsKey(contentPath))
        {
            if (unloadOtherContent)
            {
                UnloadAllContent();
            }
            GameObject gameObject = GameObject.Instantiate(ResourceManager.LoadFromResources(contentPath)) as GameObject;
            content.Add(contentPath, gameObject);
            // Assigning parent this way keeps the object's world position, not its local offset.
            gameObject.transform.parent = contentParent;
        }
        else
        {
            CGDebug.LogWarning("Content already instantiated", CGDebug.Mask.None, CGDebug.Priority.Mid);
        }
    }

    public void UnloadContent(string contentPath)
    {
        if (content.ContainsKey(contentPath))
        {
            GameObject.Destroy(content[contentPath]);
            content.Remove(contentPath);
        }
        else
        {
            CGDebug.LogWarning("Trying to unload content that has not been loaded yet", CGDebug.Mask.None, CGDebug.Priority.Mid);
        }
    }

    public void UnloadAllContent()
    {

        foreach (KeyValuePair<string, GameObject> prefab in content)
        {
            GameObject.Destroy(prefab.Value);
        }
        // Unity defers Destroy to the end of the frame, so the objects can linger briefly after
        // the dictionary is replaced.
        content = new Dictionary<string, GameObject>();
    }
}
