/*
 * Loads shoes that arrive either as a Material for the mannequin's built-in shoe renderer or as a
 * separate skinned model bound to the mannequin's bones. Apply points modifiedComponent at the
 * mannequin's shoe renderer before each load. In the model case the callback hides that renderer
 * and then reassigns modifiedComponent to the model's own SkinnedMeshRenderer. The reassigned
 * renderer is the one StartAttach and LinkBones work on. Unload releases only what the model case
 * creates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SelneRa;

[Serializable]
public class Shoes : ClothingArticle
{
    private Material material;
    /// <summary>
    /// Set only when the bundle held a model; Unload uses it to decide whether anything needs
    /// cleaning up.
    /// </summary>
    private GameObject obj;
    public string _ShoeAssetBundleName = "shoes.unity3d/";

    private Shoes oldShoes = null;

	#region Constructors Start
	public Shoes() : base(string.Empty){}
	public Shoes(string name) : base(name){}
	#endregion Constructors End

    #region Properties Start
    public override ArticleType type
    {
        get
        {
            return ArticleType.shoes;
        }
    }

    bool mLoadedShoes = false;

    public bool pLoadedShoes
    {
        get
        {
            return mLoadedShoes;
        }
    }
    #endregion Properties End

    public Shoes Apply(Shoes oldShoes)
    {
        this.oldShoes = oldShoes;

        if (oldShoes != this)
        {
            this.Apply();
        }

        return this;
    }
    
    public override void Apply()
    {
        // Reset each time so a model-based pair from an earlier load does not stay the target.
        this.modifiedComponent = Mannequin.Instance.shoesRenderer;        
        this.Load();
    }

    public override void Load()
    {
        string lAssetBundleName = _ShoeAssetBundleName;

        if (ArticleCatalogue.IsShippedWithApp(ID, ArticleType.shoes))
        {
            lAssetBundleName = Shoes.mDefaultAvatarItemsBundle;
        }

        ResourceManager.Load(lAssetBundleName + ID, OnShoeLoaded, ResourceManager.ResourceType.Object, null, true, false);
    }

    private void OnShoeLoaded(ResourceEvent inEvent,
                string inURL,
                object inObject,
                object inUserData)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            if (oldShoes != null &&
                oldShoes != this)
            {
                oldShoes.Remove();
                oldShoes = null;
            }

            // The exact runtime type decides the path: a Material is painted onto the built-in
            // renderer, anything else is instantiated as a model.
            if (inObject.GetType() == typeof(Material))
            {
                material = AssetBundleShaderFix.FixShader(inObject as Material);
                if (modifiedComponent != null)
                {
                    modifiedComponent.materials = new Material[] { material };
                    modifiedComponent.enabled = true;
                }
            }
            else
            {
                // The built-in shoe mesh is hidden so it does not show through the separate model.
                modifiedComponent.enabled = false;

                obj = GameObject.Instantiate(inObject as GameObject);
                // Copies the built-in renderer's layer so the model is rendered and culled under
                // the same layer settings.
                obj.layer = modifiedComponent.transform.gameObject.layer;

                if (obj != null)
                {
                    // From here on modifiedComponent is the model's renderer, not the mannequin's.
                    modifiedComponent = obj.GetComponentInChildren<SkinnedMeshRenderer>();

                    if (modifiedComponent != null)
                    {
                        modifiedComponent.updateWhenOffscreen = true;
                        StartAttach();
                    }
                    else
                    {
                        CGDebug.LogWarning("No Skinned Mesh Renderers found. Ignoring article application :: Object has " + obj.GetComponentsInChildren<Transform>().Length + " children.");
                    }
                }
            }

            
            mLoadedShoes = true;
        }
        else if (inEvent == ResourceEvent.ERROR)
        {
            CGDebug.LogException("Failed to load shoes at path " + inURL);
            mLoadedShoes = true;
        }
    }

    public override void Unload()
    {
       // Returns at once when no model was instantiated, so after material-only shoes nothing here
       // is cleared and pLoadedShoes stays true.
       if (obj == null)
            return;

       material = null;

        if (obj != null)
            GameObject.Destroy(obj);

        obj = null;

        oldShoes = null;

        // Releases the shoes bundle by its fixed name, without the shipped-with-app check that
        // Load uses.
        ResourceManager.Unload(_ShoeAssetBundleName);
        mLoadedShoes = false;
    }
        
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
        Transform[] _bones = mannequinRoot.GetComponentsInChildren<Transform>();

        // Mesh bone names with no match on the mannequin add nothing, so the new array holds only
        // matched bones, in mesh order; the model is parented to the last match.
        foreach (string t2 in meshBones)
        {
            foreach (Transform t1 in _bones)
            {
                if (t1.name == t2)
                {
                    _newBones.Add(t1);
                    obj.transform.parent = t1;
                    break;
                }
            }
        }

        modifiedComponent.bones = _newBones.ToArray();
        modifiedComponent.GetComponent<Renderer>().enabled = true;
    }
    
    private void UnlinkBones()
    {
    }
}
