/*
 * Applies a shorts texture to the mannequin's shorts renderer. The bundle entry is a Material, not
 * a model. Apply targets the renderer and starts the asynchronous load. The callback removes the
 * previous shorts, then replaces the renderer's materials with the new one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SelneRa;

[Serializable]
public class Shorts : ClothingArticle
{
    private Material material;

    public string _ShortsAssetBundleName = "shorts.unity3d/";

    private Shorts oldShorts = null;


	#region Constructors Start
	public Shorts() : base(string.Empty){}
	public Shorts(string name) : base(name){}
	#endregion Constructors End

    #region Properties Start
    public override ArticleType type
    {
        get
        {
            return ArticleType.shorts;
        }
    }

    bool mLoadedShorts = false;

    public bool pLoadedShorts
    {
        get
        {
            return mLoadedShorts;
        }
    }

    #endregion Properties End

    public Shorts Apply(Shorts oldShorts)
    {
        // Passing this same instance skips the reload.
        this.oldShorts = oldShorts;

        if (oldShorts != this)
        {
            this.Apply();
        }            

        return this;
    }

    public override void Apply()
    {
        this.modifiedComponent = Mannequin.Instance.shortsRenderer;        
        this.Load();
    }

    public override void Load()
    {
        string lAssetBundleName = _ShortsAssetBundleName;

        if (ArticleCatalogue.IsShippedWithApp(ID, ArticleType.shorts))
        {
            lAssetBundleName = Shorts.mDefaultAvatarItemsBundle;
        }

        ResourceManager.Load(lAssetBundleName + ID, OnShortLoaded, ResourceManager.ResourceType.Object, null, true, false);
    }

    private void OnShortLoaded(ResourceEvent inEvent,
                string inURL,
                object inObject,
                object inUserData)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            // Removing the old shorts only after the new material has arrived avoids a moment with
            // no material on the renderer.
            if (oldShorts != null &&
                oldShorts != this)
            {
                oldShorts.Remove();
                oldShorts = null;
            }

            
            // An asset that is not a Material gives null through the as-cast, which is then passed
            // to FixShader.
            material = AssetBundleShaderFix.FixShader(inObject as Material);
            if (modifiedComponent != null)
            {
                modifiedComponent.materials = new Material[] { material };
            }
            
            mLoadedShorts = true;
        }
        else if (inEvent == ResourceEvent.ERROR)
        {
            CGDebug.LogException("Failed to load shorts at path " + inURL);
            // Marked loaded on error too, so pLoadedShorts means the request has finished.
            mLoadedShorts = true;
        }
    }

    /// <summary>
    /// Clears only the renderer and local state; no bundle is released here.
    /// </summary>
    public override void Unload()
    {
        oldShorts = null;
        if (modifiedComponent != null)
        {
            modifiedComponent.materials = new Material[0];
        }
        material = null;
        
        mLoadedShorts = false;

    }
}
