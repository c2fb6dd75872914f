/*
 * Dresses a cut-scene character from OutfitData and keeps its blob shadow under the spine bone.
 * Initialize picks one of two paths. A non-defender with a shirt gets the full outfit through
 * LoadOutfit, which sets facial blend shapes and skin materials at once and requests clothing,
 * hair and ball asynchronously. Otherwise only hair is requested, and only for defenders. Each
 * ResourceManager.Load callback applies its asset when it arrives, so pieces can appear in any
 * order. The hair callback matches bones against mChildTransforms and Update relies on
 * mBipSpineCenter, and Initialize sets both, so it must run first.
 */
using UnityEngine;
using System.Collections.Generic;
using SelneRa;

public class CutSceneAvatar : MonoBehaviour {

	/**********************************/
	//public variables
	public SkinnedMeshRenderer skinRenderer;
	public SkinnedMeshRenderer shirtRenderer;
	public SkinnedMeshRenderer shortsRenderer;
	public SkinnedMeshRenderer shoesRenderer;
	public SkinnedMeshRenderer socksRenderer;
	public SkinnedMeshRenderer hairRenderer;
	public MeshRenderer ballRenderer;

	/// <summary>
	/// Decides the path Initialize takes: true limits dressing to hair, false allows the full
	/// outfit, hair and ball.
	/// </summary>
	public bool _IsDefender = true;
	public Animation _Animation;
	public string[] _StartAnims;
	
	public Vector3 _ShadowOffset = Vector3.zero;
	public Transform _RootBone;
	public Transform _BlobShadow;
	
	/**********************************/
	//private variables
	private GameObject hairObj;
	/// <summary>
	/// Every transform under this avatar, captured in Initialize; the hair callback searches it by
	/// name for bones to bind to.
	/// </summary>
	private Transform[] mChildTransforms;
	/// <summary>
	/// Child named Bip001 of _RootBone; Update places the shadow under it and does nothing while it
	/// is null.
	/// </summary>
	private Transform mBipSpineCenter;

	/**********************************/
	//Functions

	public virtual void Initialize (OutfitData outfitData) {
		if (outfitData != null) {
			mChildTransforms = GetComponentsInChildren<Transform>();
		
			// A non-defender with a shirt takes the full outfit path; a defender, or an outfit
			// with no shirt, falls through to hair only, and LoadHair then does nothing unless
			// _IsDefender is set.
			if (outfitData.shirt != null && !_IsDefender) {
				LoadOutfit(outfitData);
			} else if (outfitData.hair != null) {
				LoadHair(outfitData.hair);
			}
		}
		if (_RootBone != null) {
			mBipSpineCenter = _RootBone.Find("Bip001");
		}
	
		if (_BlobShadow != null) {
			_BlobShadow.gameObject.SetActive(true);
		}
	}

	public void EquipNewBall(string ID) {
		// The load key is the ball type's bundle name with the ID appended; OnBallLoaded applies
		// the result later.
		SelneRa.ResourceManager.Load(ArticleCatalogue.GetBundleNameByArticleType(ArticleType.ball, ID) + ID, 
			OnBallLoaded, 
			SelneRa.ResourceManager.ResourceType.Object, null, true, false);
	}

	public void PlayWalkAnim () {
		// Random.Range with ints excludes the upper bound, so any index from 0 to Length - 1 can
		// be picked; _StartAnims must hold at least one name.
		_Animation.Play(_StartAnims[Random.Range(0, _StartAnims.Length)]);
	}

	//Load outfit
	private void LoadOutfit (OutfitData data) {
		// The four clothing requests share one callback and pass their ArticleType as user data,
		// which OnOutfitBundleLoaded switches on to pick the renderer.
		SelneRa.ResourceManager.Load(
			ArticleCatalogue.GetBundleNameByArticleType(ArticleType.shirt, data.shirt.ID) + data.shirt.ID, 
			OnOutfitBundleLoaded, 
			SelneRa.ResourceManager.ResourceType.Object, ArticleType.shirt, true, false);
		
		SelneRa.ResourceManager.Load(
			ArticleCatalogue.GetBundleNameByArticleType(ArticleType.shorts, data.shorts.ID) + data.shorts.ID, 
			OnOutfitBundleLoaded, 
			SelneRa.ResourceManager.ResourceType.Object, ArticleType.shorts, true, false);
		
		SelneRa.ResourceManager.Load(
			ArticleCatalogue.GetBundleNameByArticleType(ArticleType.socks, data.socks.ID) + data.socks.ID, 
			OnOutfitBundleLoaded, 
			SelneRa.ResourceManager.ResourceType.Object, ArticleType.socks, true, false);
		
		SelneRa.ResourceManager.Load(
			ArticleCatalogue.GetBundleNameByArticleType(ArticleType.shoes, data.shoes.ID) + data.shoes.ID, 
			OnOutfitBundleLoaded, 
			SelneRa.ResourceManager.ResourceType.Object, ArticleType.shoes, true, false);
		
		// Blend shapes and skin materials are applied at once, before any requested clothing has
		// arrived.
		if (data.skin != null) {
			ApplyFacialBlends(data.Face, data.skin, data._Gender);
		}
		if (!_IsDefender) {
			if (data.hair != null) {
				SelneRa.ResourceManager.Load(
					ArticleCatalogue.GetBundleNameByArticleType(ArticleType.hair, data.hair.ID) + data.hair.ID, 
					OnHairLoaded, 
					SelneRa.ResourceManager.ResourceType.Object, null, true, false);
			}

			if (data.Ball != null) {
				SelneRa.ResourceManager.Load(
					ArticleCatalogue.GetBundleNameByArticleType(ArticleType.ball, data.Ball.ID) + data.Ball.ID, 
					OnBallLoaded, 
					SelneRa.ResourceManager.ResourceType.Object, null, true, false);
			}
		}
	}

	//load hair
	private void LoadHair (Hair hair) {
		if (_IsDefender) {
			SelneRa.ResourceManager.Load(ArticleCatalogue.GetBundleNameByArticleType(ArticleType.hair, hair.ID) + hair.ID, 
				OnHairLoaded, 
				SelneRa.ResourceManager.ResourceType.Object, null, true, false);
		}
	}
	
	//Apply face blends
	private void ApplyFacialBlends (Face inFace, Skin inSkin, string inGender) {
		// Matches by name: each mesh blend shape is compared with every entry of _BlendNames, and
		// a match gets the weight at the same index in _BlendWeights, so the two lists are read as
		// parallel.
		for (int i = 0; i < skinRenderer.sharedMesh.blendShapeCount; i++) {
			for (int j = 0; j < inFace._BlendWeights.Count; j++) {
				if (skinRenderer.sharedMesh.GetBlendShapeName(i) == inFace._BlendNames[j]) {
					skinRenderer.SetBlendShapeWeight(i, inFace._BlendWeights[j]);
				}
			}
		}
		// Medium is the fallback: an ID that matches no case logs an error and keeps this value.
		SkinType skinType = SkinType.MediumSkin;
		// An empty skin ID is replaced by the catalogue's default skin article, so both branches
		// map IDs through the same table.
		if (string.IsNullOrEmpty(inSkin.ID)) {
			AbstractArticle AbsSkin = CatalogueManager.GetDefaultArticleByType(ArticleType.skin);
			switch (AbsSkin.ID)
			{
			case "skinLight": skinType = SkinType.LightSkin; break;
			case "skinMedium": skinType = SkinType.MediumSkin; break;
			case "skinDark": skinType = SkinType.DarkSkin; break;
			case "skinDark_02": skinType = SkinType.DarkerSkin; break;
			case "skinAlien": skinType = SkinType.BlueAlienSkin; break;
			case "skinAlien_02": skinType = SkinType.ZombieSkin; break;
			case "skinAlien_03": skinType = SkinType.GreenAlienSkin; break;
			case "skinAlien_04": skinType = SkinType.PinkAlienSkin; break;
			case "skinAlien_05": skinType = SkinType.RedAlienSkin; break;
			default: SelneRa.CGDebug.LogError("Skin Error"); break;
			}
		} else {
			switch (inSkin.ID)
			{
			case "skinLight": skinType = SkinType.LightSkin; break;
			case "skinMedium": skinType = SkinType.MediumSkin; break;
			case "skinDark": skinType = SkinType.DarkSkin; break;
			case "skinDark_02": skinType = SkinType.DarkerSkin; break;
			case "skinAlien": skinType = SkinType.BlueAlienSkin; break;
			case "skinAlien_02": skinType = SkinType.ZombieSkin; break;
			case "skinAlien_03": skinType = SkinType.GreenAlienSkin; break;
			case "skinAlien_04": skinType = SkinType.PinkAlienSkin; break;
			case "skinAlien_05": skinType = SkinType.RedAlienSkin; break;
			default: SelneRa.CGDebug.LogError("Skin Error"); break;
			}
		}
		// The face ID and resolved skin type together choose the whole material array for the skin
		// renderer.
		skinRenderer.materials = ContentLoader.skinLoader.GetPlayerSkin(inFace.ID, skinType, false);
	
	}

	/**********************************/
	//call back functions

	//Outfit loaded
	private void OnOutfitBundleLoaded(SelneRa.ResourceEvent inEvent, string inURL, object inObject, object inUserData) {
		// Unity treats a destroyed component as equal to null, so a load that finishes after this
		// avatar is gone is dropped.
		if (this == null) {
			return;
		}

		if (inEvent == SelneRa.ResourceEvent.COMPLETE) {
			switch((ArticleType)inUserData) {
			case ArticleType.shirt:
				Material mat = AssetBundleShaderFix.FixShader((Material)inObject);
				shirtRenderer.materials = new Material[] { mat }; 
				break;
			case ArticleType.shorts:
				mat = AssetBundleShaderFix.FixShader((Material)inObject);
				shortsRenderer.materials = new Material[] { mat }; 
				break;
			case ArticleType.socks:
				mat = AssetBundleShaderFix.FixShader((Material)inObject);
				socksRenderer.materials = new Material[] { mat }; 
				break;
			case ArticleType.shoes:
				// Shoes arrive either as a material for the existing shoe renderer or as a prefab
				// with its own skinned mesh that must be bound to this skeleton.
				if (inObject.GetType() == typeof(Material)) {
					mat = AssetBundleShaderFix.FixShader((Material)inObject);
					shoesRenderer.materials = new Material[] { mat }; 
				}else {
					GameObject goPair = Instantiate(inObject as GameObject) as GameObject;
					if (goPair != null) {
						SkinnedMeshRenderer shoeRenderer = goPair.GetComponentInChildren<SkinnedMeshRenderer>();
						
						if (shoeRenderer != null) {
							// Keeps the skinned mesh updating even when Unity judges it to be off
							// screen.
							shoeRenderer.updateWhenOffscreen = true;
							List<string> shoeBonesNames = new List<string>();
							foreach (Transform shoeBone in shoeRenderer.bones) {
								shoeBonesNames.Add(shoeBone.name);
							}
							
							// Each shoe bone is replaced by the first transform under _RootBone
							// with the same name; names with no match are dropped, so the final
							// array can be shorter than the original.
							List<Transform> finalBonesList = new List<Transform>();
							Transform[] playerBones = _RootBone.GetComponentsInChildren<Transform>();
							foreach (string name in shoeBonesNames) {
								foreach (Transform bone in playerBones) {
									if (bone.name != name) {
										continue;
									}
									
									finalBonesList.Add(bone);
									// The shoe object is reparented to each matched bone in turn
									// and ends up under the last one.
									goPair.transform.parent = bone;
									break;
								}
							}
							shoeRenderer.bones = finalBonesList.ToArray();
							shoeRenderer.GetComponent<Renderer>().enabled = true;
						}
					}
				}
				break;
			}
		}else if (inEvent == SelneRa.ResourceEvent.WARNING) {
			Debug.Log("Failed to load the cut scene avatar item" + inURL);
		}
	}

	//Hair loaded
	private void OnHairLoaded(SelneRa.ResourceEvent inEvent, string inURL, object inObject, object inUserData) {
		if (inEvent == SelneRa.ResourceEvent.COMPLETE) {
			//set the default hair to the nonvisible
			if (hairRenderer != null) {
				hairRenderer.enabled = false;
			}

			hairObj = Instantiate(inObject as GameObject) as GameObject;
			if (hairObj != null) {
				// From here hairRenderer points at the instantiated hair, so a later hair load
				// hides this one rather than the built-in hair.
				hairRenderer = hairObj.GetComponentInChildren<SkinnedMeshRenderer>();
	
				if (hairRenderer != null) {
					hairRenderer.updateWhenOffscreen = true;
					List<string> headBonesNames = new List<string>();
					foreach (Transform hairBone in hairRenderer.bones) {
						headBonesNames.Add(hairBone.name);
					}
					
					List<Transform> finalBonesList = new List<Transform>();
					Transform[] hairBones = hairRenderer.bones;
					foreach (string name in headBonesNames) {
						// Unlike the shoes, a hair bone with no match keeps its original transform
						// at the same index, so the array keeps its length and order.
						Transform match = hairBones[finalBonesList.Count];
						foreach (Transform bone in mChildTransforms) {
							if (bone.name != name) {
								continue;
							}
							
							match = bone;
							hairObj.transform.parent = bone;
							break;
						}
						finalBonesList.Add(match);
					}
					hairRenderer.bones = finalBonesList.ToArray();
					hairRenderer.GetComponent<Renderer>().enabled = true;
				}	
				// Whatever bone the loop parented it to, the hair object ends up as a direct child
				// of this avatar.
				hairObj.transform.parent = this.gameObject.transform;
			}
		}
	}

	//Ball loaded
	private void OnBallLoaded(SelneRa.ResourceEvent inEvent, string inURL, object inObject, object inUserData) {
		if (inEvent == SelneRa.ResourceEvent.COMPLETE) {
			// The ball asset is cast to Material; an unassigned ballRenderer is skipped.
			Material mat = AssetBundleShaderFix.FixShader((Material)inObject);
			if (ballRenderer != null) {
				ballRenderer.materials = new Material[] { mat }; 
			}
		}
	}

	void Update() {
		if (_BlobShadow != null) {
			if (mBipSpineCenter != null) {
				// The shadow follows the spine horizontally but sits at y = 0 plus the offset: a
				// spine at (2, 1.1, 5) with offset (0, 0.01, 0) puts it at (2, 0.01, 5).
				Vector3 pos = mBipSpineCenter.position;
				pos.y = 0.0f;
				_BlobShadow.position = pos + _ShadowOffset;
			}
		}
	}

	/**********************************/
	
	//on Destroy
	protected virtual void OnDestroy () {
	}

	/**********************************/
}
