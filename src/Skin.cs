/*
 * Changes skin tone by asking the skin loader for materials that match the current facial blend,
 * with no bundle request. Load runs synchronously: it removes the previous skin, maps ID to a
 * SkinType, and assigns the resulting materials to the mannequin's skin renderer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SelneRa;

[Serializable]
public class Skin : ClothingArticle
{
    bool mLoadedSkin = false;
    private Skin oldSkin = null;

    private SkinnedMeshRenderer _skinRenderer { get { return Mannequin.Instance.skinRenderer; } }

	#region Constructors Start
	public Skin() : base(string.Empty){}
    public Skin(string name) : base(name){}
	#endregion Constructors End

    #region Properties Start
    public override ArticleType type
    {
        get
        {
            return ArticleType.skin;
        }
    }

    public bool pLoadedSkin
    {
        get
        {
            return mLoadedSkin;
        }
    }
    #endregion Properties End

    /// <summary>
    /// Unlike the other articles, this always reloads, even when oldSkin is this instance.
    /// </summary>
    public Skin Apply(Skin oldSkin)
    {
        this.oldSkin = oldSkin;
        Load();

        return this;
    }

    public override void Apply()
    {
        // Uses the skin currently on the mannequin as the one to replace.
        Apply(Mannequin.Instance.skin);
    }

    public override void Load()
    {
        // Set first because the work is synchronous; it is true even if no materials end up
        // assigned.
        mLoadedSkin = true;

        if (oldSkin != null &&
            oldSkin != this)
        {
            oldSkin.Remove();
            oldSkin = null;
        }
        
        CGDebug.Log( "Loading file: Skin/" + ID);

        SkinType lSkinType = SkinType.BlueAlienSkin ;
        
        switch( ID )
        {
            case "skinLight" : lSkinType = SkinType.LightSkin ; break ;
            case "skinMedium" : lSkinType = SkinType.MediumSkin ; break ;
            case "skinDark" : lSkinType = SkinType.DarkSkin ; break ;
            default:
                // Any other ID picks one of the four enum values 0 to 3 at random, since the
                // integer Range excludes its upper bound.
                lSkinType = (SkinType)UnityEngine.Random.Range(0,4);
                break;
        }

        AbstractArticle _blendSkin = Mannequin.Instance.GetCurrentFacialBlend();

        // With no facial blend the renderer is left unchanged.
        if (_blendSkin != null)
        {
            string _blendType = _blendSkin.ID;
            _skinRenderer.materials = ContentLoader.skinLoader.GetPlayerSkin(_blendType, lSkinType, true);
        }

    }

    public override void Unload()
    {
        CGDebug.LogWarning("Not Implemented");
    }
}
