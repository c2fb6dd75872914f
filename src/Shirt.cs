/*
 * Applies a shirt texture to the mannequin's existing shirt renderer: the bundle supplies a
 * Material rather than a model. A second material slot already on the renderer is captured once
 * into the static mNameMaterial and carried over to every later shirt. Apply resets isLoaded,
 * points modifiedComponent at the mannequin's shirt renderer, and starts the asynchronous load.
 * OnShirtLoaded then swaps in the material.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SelneRa;

[Serializable]
public class Shirt : ClothingArticle
{
    private Material _material;
    public Material material
    {
        get { return _material; }
    }

    /// <summary>
    /// Static, so the captured second-slot material is shared by all shirts and survives Unload.
    /// </summary>
    public static Material mNameMaterial = null;

    public string _ShirtAssetBundleName = "shirt.unity3d/";

    private Shirt oldShirt = null;


	#region Constructors Start
	public Shirt() : base(string.Empty){}
	public Shirt(string name) : base(name){}
	#endregion Constructors End

    #region Properties Start
    public override ArticleType type
    {
        get
        {
            return ArticleType.shirt;
        }
    }

    bool mLoadedShirt = false;
    public bool pLoadedShirt
    {
        get
        {
            return mLoadedShirt;
        }
    }

    #endregion Properties End

    public Shirt Apply(Shirt oldShirt)
    {
        this.oldShirt = oldShirt;

        if (oldShirt != this)
        {
            this.Apply();
        }

        return this;
    }

    public override void Apply()
    {
        this.isLoaded = false;		
		// This replaces any value set by Apply(Shirt), so the check in OnShirtLoaded finds
		// oldShirt equal to this and skips Remove.
		this.oldShirt = this;
        this.modifiedComponent = Mannequin.Instance.shirtRenderer;
        this.Load();
    }

    public override void Load()
    {
        string lAssetBundleName = _ShirtAssetBundleName;

        if (ArticleCatalogue.IsShippedWithApp(ID, ArticleType.shirt))
        {
            lAssetBundleName = Shirt.mDefaultAvatarItemsBundle;
        }

        ResourceManager.Load(lAssetBundleName + ID, OnShirtLoaded, ResourceManager.ResourceType.Object, null, true, false);
    }

    private void OnShirtLoaded(ResourceEvent inEvent,
                string inURL,
                object inObject,
                object inUserData)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            if (oldShirt != null &&
                oldShirt != this)
            {
                oldShirt.Remove();
                oldShirt = null;
            }

            _material = AssetBundleShaderFix.FixShader(inObject as Material);

            if (modifiedComponent != null)
            {
                if (modifiedComponent.materials != null && modifiedComponent.materials.Length > 1)
                {
                    // Captured before the array is overwritten; for a renderer holding [old shirt,
                    // name], the name material is saved here.
                    mNameMaterial = modifiedComponent.materials[1];
                }

                // Assigning Renderer.materials replaces the whole array; the next step rebuilds it
                // with the preserved slot, giving [new shirt, name].
                modifiedComponent.materials = new Material[]{_material};

                // Once captured, the name material is added even when the renderer currently has
                // just one slot, for example after Unload emptied it.
                if (mNameMaterial != null)
                {
                    modifiedComponent.materials = new[] { _material, mNameMaterial };
                }
                
            }

            this.isLoaded = true;
            
            mLoadedShirt = true;
        }
        else if (inEvent == ResourceEvent.ERROR)
        {
            CGDebug.LogException("Failed to load shirt at path " + inURL);
            // Set on error too, so callers waiting on pLoadedShirt stop waiting; isLoaded stays
            // false here.
            mLoadedShirt = true;
        }
    }

    public override void Unload()
    {
        oldShirt = null ;
        if (modifiedComponent != null)
        {
            // The empty array also drops the name slot from the renderer; mNameMaterial keeps it
            // for the next shirt.
            modifiedComponent.materials = new Material[0];
        }
        _material = null;
        
        string lAssetBundleName = _ShirtAssetBundleName;

        if (ArticleCatalogue.IsShippedWithApp(ID, ArticleType.shirt))
        {
            lAssetBundleName = Shirt.mDefaultAvatarItemsBundle;
        }

        ResourceManager.Unload(lAssetBundleName);
        this.isLoaded = false;
        mLoadedShirt = false;
    }
}
