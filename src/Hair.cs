/*
 * Loads a hair model from an asset bundle, instantiates it, and rebinds its skinned mesh to the
 * mannequin's skeleton by bone name. Apply(Hair) remembers the previous hair and calls Load only
 * when the new hair is a different object. Load sends at most one request at a time, guarded by
 * mIsLoadingHair. OnHairLoaded removes the old hair only after the new one has arrived, so the
 * avatar never shows a gap between them. pLoadedHair turns true on both success and error, so it
 * means the request has finished, not that it succeeded.
 */
using UnityEngine;
using System.Collections.Generic;
using SelneRa;
using System;

[Serializable]
public class Hair : AbstractArticle
{
    #region Data Type Definition Start
    private GameObject obj;
    private SkinnedMeshRenderer modifiedComponent;
    public string _HairAssetBundleName = "hair.unity3d/";

    /// <summary>
    /// Previous hair, removed by OnHairLoaded once this one finishes loading; it is kept only until
    /// then.
    /// </summary>
    private Hair oldHair;
    bool mIsLoadingHair = false;
    #endregion Data Type Definition End

	#region Constructors Start
	public Hair() : base(string.Empty){}
	public Hair(string name) : base(name){}
	#endregion Constructors End

    #region Properties Start

    public override ArticleType type
    {
        get
        {
            return ArticleType.hair;
        }
    }

    public bool pIsLoadingHair
    {
        get { return mIsLoadingHair; }
    }

    bool mLoadedHair = false;

    public bool pLoadedHair
    {
        get
        {
            return mLoadedHair;
        }
    }

    #endregion Properties End

    /// <summary>
    /// Passing this same instance skips the load, so reapplying the current hair does nothing.
    /// </summary>
    public Hair Apply(Hair oldHair)
    {        
        this.oldHair = oldHair;

        if(oldHair != this)
        {
            this.Apply();
        }

        return this;
    }

    public override void Apply()
    {
        Load();
    }

    public override void Remove()
    {
        UnlinkBones();
        Unload();
    }

    public override void Load()
    {
        // The request path is bundle plus ID, for example "hair.unity3d/" followed by ID, or the
        // default bundle for items that ship with the app.
        string lAssetBundleName = _HairAssetBundleName;

        if (ArticleCatalogue.IsShippedWithApp(ID, ArticleType.hair))
        {
            lAssetBundleName = Hair.mDefaultAvatarItemsBundle;
        }

        // A second call while a request is pending is ignored, so only one callback arrives for
        // the pending request.
        if (!mIsLoadingHair)
        {
            mIsLoadingHair = true;
            ResourceManager.Load(lAssetBundleName + ID, OnHairLoaded, ResourceManager.ResourceType.Object, null, true, false);
        }
    }

    private void OnHairLoaded(ResourceEvent inEvent,
                string inURL,
                object inObject,
                object inUserData)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            mIsLoadingHair = false;

            if (oldHair != null &&
                oldHair != this)
            {
                oldHair.Remove();
                oldHair = null;
            }

            // Each completed load makes a new instance; Unload destroys it through obj.
            obj = GameObject.Instantiate(inObject as GameObject);
            modifiedComponent = obj.GetComponentInChildren<SkinnedMeshRenderer>();

            if (modifiedComponent != null)
            {
                // Skinned meshes are culled using bounds from their bind pose; updating bounds
                // offscreen keeps the hair visible once it is moved onto the mannequin's bones.
                modifiedComponent.updateWhenOffscreen = true;
                StartAttach();
            }
            else
            {
                CGDebug.LogWarning("No Skinned Mesh Renderers found. Ignoring article application :: Object has " + obj.GetComponentsInChildren<Transform>().Length + " children.");
            }

            
            mLoadedHair = true;
        }
        else if (inEvent == ResourceEvent.ERROR)
        {
            mIsLoadingHair = false;
            CGDebug.LogException("Failed to load hair at path " + inURL);
            mLoadedHair = true;
        }
    }

    /// <summary>
    /// Resets the renderer reference before destroying the object so UnlinkBones never touches a
    /// destroyed renderer.
    /// </summary>
    public override void Unload()
    {        
        modifiedComponent = null;

        if (obj != null)
            GameObject.Destroy(obj);

        obj = null;


        // Uses the same bundle choice as Load so that the bundle that was loaded is the one
        // released.
        string lAssetBundleName = _HairAssetBundleName;

        if (ArticleCatalogue.IsShippedWithApp(ID, ArticleType.hair))
        {
            lAssetBundleName = Hair.mDefaultAvatarItemsBundle;
        }

        ResourceManager.Unload(lAssetBundleName);
        mLoadedHair = false;
    }
    
    /// <summary>
    /// Collects the mesh's bone names in their original order, which LinkBones needs to keep skin
    /// weights valid.
    /// </summary>
    private void StartAttach()
    {
        List<string> _meshBones = new List<string>();
        foreach (Transform t in modifiedComponent.bones)
        {
            _meshBones.Add(t.name);
        }

        LinkBones(_meshBones);
    }

    private void LinkBones(List<string> meshBones)
    {
        List<Transform> _newBones = new List<Transform>();
        Transform[] _bones = Mannequin.Instance.mannequinRoot.GetComponentsInChildren<Transform>();
        Transform[] _meshBoneTransforms = modifiedComponent.bones;

        // Bone order must follow the mesh's original order, since skin weights refer to bones by
        // index; a name with no match on the mannequin keeps the model's own bone.
        foreach (string t2 in meshBones)
        {
            // _newBones.Count equals the index of the current name, since exactly one bone is
            // added per iteration.
            Transform match = _meshBoneTransforms[_newBones.Count];
            foreach (Transform t1 in _bones)
            {
                if (t1.name == t2)
                {
                    match = t1;
                    // Each match reparents the model and resets the root bone, so the last matched
                    // name wins; for mesh bones [A, B] where only B exists on the mannequin, the
                    // result is [own A, mannequin B], with parent and rootBone both B.
                    obj.transform.parent =t1;
                    modifiedComponent.rootBone = t1;
                    break;
                }
            }
            _newBones.Add(match);
        }

        modifiedComponent.bones = _newBones.ToArray();
        modifiedComponent.GetComponent<Renderer>().enabled = true;
    }

    private void UnlinkBones()
    {
        // Remove can run before a load has completed, when there is no renderer yet.
        if (modifiedComponent == null)
            return;

        modifiedComponent.bones = null;
        modifiedComponent.GetComponent<Renderer>().enabled = false;
    }
}
