/*
 * Dresses the goalkeeper's model and keeps its shadow placed. UpdateOutfit requests five article
 * bundles. OnOutfitBundleLoaded applies each result according to the article type passed as user
 * data, either replacing a material slot or attaching hair to the rig. Child transforms are
 * collected in Awake so hair bones can be matched by name, and Update keeps the blob shadow on the
 * ground under the spine while it is active.
 */
using SelneRa;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoalieBody : BaseBehaviour
{
    public Transform head;
    public Animator animator;
    public Transform CenterMass;
    public GoalieHandControler handController;
    public SkinnedMeshRenderer shirt, shorts, skin, socks, shoes;
    public CollisionAnnouncer[] colliders;
    public Camera cam;
    public GameObject _BlobShadow;
    public Vector3 _BlobShadowOffset = Vector3.zero;
    public Transform SpineCenter;
    /// <summary>
    /// Every transform under this object, with this object itself first; used to rebind hair bones
    /// by name.
    /// </summary>
    private Transform[] mChildTransforms;
	public SkinnedMeshRenderer hairRenderer;

    void Awake()
    {
        mChildTransforms = GetComponentsInChildren<Transform>();
    }


    public void UpdateOutfit(OutfitData outfitData)
    {        
        // Each request carries its article type as user data, so the shared handler knows which
        // renderer the result belongs to.
        ResourceManager.Load(ArticleCatalogue.GetBundleNameByArticleType(ArticleType.shirt, outfitData.shirt.ID) + outfitData.shirt.ID, OnOutfitBundleLoaded, ResourceManager.ResourceType.Object, ArticleType.shirt, true, false);
        ResourceManager.Load(ArticleCatalogue.GetBundleNameByArticleType(ArticleType.shorts, outfitData.shorts.ID) + outfitData.shorts.ID, OnOutfitBundleLoaded, ResourceManager.ResourceType.Object, ArticleType.shorts, true, false);
        ResourceManager.Load(ArticleCatalogue.GetBundleNameByArticleType(ArticleType.socks, outfitData.socks.ID) + outfitData.socks.ID, OnOutfitBundleLoaded, ResourceManager.ResourceType.Object, ArticleType.socks, true, false);
        ResourceManager.Load(ArticleCatalogue.GetBundleNameByArticleType(ArticleType.shoes, outfitData.shoes.ID) + outfitData.shoes.ID, OnOutfitBundleLoaded, ResourceManager.ResourceType.Object, ArticleType.shoes, true, false);
        ResourceManager.Load(ArticleCatalogue.GetBundleNameByArticleType(ArticleType.hair, outfitData.hair.ID) + outfitData.hair.ID, OnOutfitBundleLoaded, ResourceManager.ResourceType.Object, ArticleType.hair, true, false);
    }

    private void OnOutfitBundleLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
    {
        if (inEvent == ResourceEvent.COMPLETE)
        {
            // The user data is the ArticleType passed to Load.
            switch ((ArticleType)inUserData)
            {
                case ArticleType.shirt:
                    if (shirt != null)
                    {
                        Material mat = AssetBundleShaderFix.FixShader((Material)inObject);
                        // Only slot 0 of the shirt is replaced and slot 1 keeps its material, so
                        // this renderer needs two material slots.
                        shirt.materials = new Material[2] { mat, shirt.materials[1] };
                    }
                    break;
                case ArticleType.shorts:
                    if (shorts != null)
                    {
                        Material mat = AssetBundleShaderFix.FixShader((Material)inObject);
                        shorts.materials = new Material[1] { mat };
                    }
                    break;
                case ArticleType.socks:
                    if (socks != null)
                    {
                        Material mat = AssetBundleShaderFix.FixShader((Material)inObject);
                        socks.materials = new Material[1] { mat };
                    }
                    break;
                case ArticleType.shoes:
                    if (shoes != null)
                    {
                        Material mat = AssetBundleShaderFix.FixShader((Material)inObject);
                        shoes.materials = new Material[1] { mat };
                    }
                    break;
                case ArticleType.hair:
                    // Hair needs the rig transforms gathered in Awake to bind to.
                    if (mChildTransforms != null && mChildTransforms[0] != null)
                    {
                        OnHairLoaded(inObject);
                    }
                    break;
                // Skin replaces slot 1 and keeps slot 0; UpdateOutfit does not request skin.
                case ArticleType.skin:
                    if (skin != null)
                    {
                        Material mat = AssetBundleShaderFix.FixShader((Material)inObject);
                        skin.materials = new Material[2] { skin.materials[0], mat };
                    }
                    break;
            }
        }
        else if (inEvent == ResourceEvent.ERROR)
        {
            // A failed load is only logged, so the renderer keeps its previous material.
            UnityEngine.Debug.LogError("Failed to load the Goalie item : " + inURL);
        }
    }

	/// <summary>
	/// Hides the previous hair, then binds the new instance's skinned mesh to this rig's bones by
	/// name. Bones with no matching name keep the instance's own bone, so the array keeps its length.
	/// </summary>
	private void OnHairLoaded(object inObject)
	{
		if (hairRenderer != null)
		{
			hairRenderer.enabled = false;
		}

		// Instantiates the loaded prefab; the previous hair is only disabled above, not destroyed.
		GameObject tmp = (GameObject)Instantiate(inObject as GameObject);
		if (tmp != null) 
		{
			hairRenderer = tmp.GetComponentInChildren<SkinnedMeshRenderer>();
			if (hairRenderer != null)
			{
				// start fix for hair model so it would update offscreen
				hairRenderer.updateWhenOffscreen = true;

				// start fix of the skeleton structure
				List<string> boneNames = new List<string> ();
				foreach (Transform b in hairRenderer.bones) 
				{
					boneNames.Add (b.name);
				}

				//end fix skeleton
				//replace the bones for new to original ones.
				List<Transform> newBones = new List<Transform>();
				Transform[] oldBones = hairRenderer.bones;

				foreach (string boneName in boneNames) 
				{
					// Defaults to the instance's bone at the same index, so the new array lines up
					// with the mesh's bone indices.
					Transform match = oldBones[newBones.Count];
					foreach (Transform newBone in mChildTransforms) 
					{
						if (newBone.name == boneName) 
						{
							match = newBone;

							// The hair object is reparented under each matched bone in turn, so it
							// ends up under the last match.
							tmp.transform.parent = newBone;

							break;
						}
					}
					newBones.Add(match);
				}

				// assigne the new hair object boens with origianl ones..
				hairRenderer.bones = newBones.ToArray();

				hairRenderer.GetComponent<Renderer> ().enabled = true;
			}
		}
	}
		
    /// <summary>
    /// Turns the shadow on; Update only moves it while it is active.
    /// </summary>
    public void SetBlobShadow()
    {
        _BlobShadow.gameObject.SetActive(true);
    }

    void Update()
    {
        // Projects the spine centre onto the ground plane (y = 0) and adds the offset.
        if (_BlobShadow != null && SpineCenter != null && _BlobShadow.activeInHierarchy)
        {
            Vector3 _shadowCenterPos = SpineCenter.position;
            _shadowCenterPos.y = 0;
            _BlobShadow.transform.position = _shadowCenterPos + _BlobShadowOffset;
        }
    }
}
