/*
 * Applies a socks texture to the mannequin's socks renderer. The bundle supplies a Material,
 * chosen from the default bundle when the item ships with the app. The callback removes the
 * previous socks, then assigns the material. Unload empties the renderer and releases the same
 * bundle that Load used.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SelneRa;

[Serializable]
public class Socks : ClothingArticle
{
    private Material material;

    public string _SocksAssetBundleName = "socks.unity3d/";

    private Socks oldSocks = null;

	#region Constructors Start
	public Socks() : base(string.Empty){}
	public Socks(string name) : base(name){}
	#endregion Constructors End

    #region Properties Start
    public override ArticleType type
    {
        get
        {
            return ArticleType.socks;
        }
    }

    bool mLoadedSocks = false;

    public bool pLoadedSocks
    {
        get
        {
            return mLoadedSocks;
        }
    }
    #endregion Properties End
	
    public Socks Apply(Socks oldSocks)
    {
        this.oldSocks = oldSocks;

        // Passing this same instance skips the reload.
        if (oldSocks != this)
        {
            this.Apply();
        }

        return this;
    }
    
    public override void Apply()
    {
        this.modifiedComponent = Mannequin.Instance.socksRenderer;        
        this.Load();
    }

    public override void Load()
    {
        string lAssetBundleName = _SocksAssetBundleName;

        if (ArticleCatalogue.IsShippedWithApp(ID, ArticleType.socks))
        {
            lAssetBundleName = Socks.mDefaultAvatarItemsBundle;
        }

        ResourceManager.Load(lAssetBundleName + ID, PnSocksLoaded, ResourceManager.ResourceType.Object, null,true,false);
    }

    private void PnSocksLoaded(ResourceEvent inEvent,
                string inURL,
                object inObject,
                object inUserData)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            // The old socks are removed only once the new material is available.
            if (oldSocks != null &&
                oldSocks != this)
            {
                oldSocks.Remove();
                oldSocks = null;
            }

            material = AssetBundleShaderFix.FixShader(inObject as Material);
            if (modifiedComponent != null)
            {
                modifiedComponent.materials = new Material[] { material };
            }
            mLoadedSocks = true;
        }
        else if (inEvent == ResourceEvent.ERROR)
        {
            CGDebug.LogException("Failed to load socks at path " + inURL);
            // Marked loaded on error too, so pLoadedSocks signals completion rather than success.
            mLoadedSocks = true;
        }
    }

    public override void Unload()
    {
        if (modifiedComponent != null)
        {
            modifiedComponent.materials = new Material[0];
        }
        material = null;

        // Mirrors the choice in Load so the bundle actually loaded is the one released.
        string lAssetBundleName = _SocksAssetBundleName;

        if (ArticleCatalogue.IsShippedWithApp(ID, ArticleType.socks))
        {
            lAssetBundleName = Socks.mDefaultAvatarItemsBundle;
        }

        ResourceManager.Unload(lAssetBundleName);
        mLoadedSocks = false;
    }
}
