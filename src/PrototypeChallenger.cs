/*
 * Dresses a challenger model, plays its body and facial animations for each position mode, and
 * keeps a blob shadow under its spine. LoadOutfit compares each article ID with the last applied
 * _OutfitData. It starts a ResourceManager load for each article that differs and counts these in
 * mPlayerOutfitCount. Each load callback lowers the count on COMPLETE, and Update raises
 * OnChallengerOutfitReady once it reaches zero. The Face chosen in LoadOutfit is kept in
 * mCurrentFace, which PlayFirstMatchingFaceAnim uses either to pick a facial clip for a body
 * animation or to restore that face's blend weights. Awake fills the renderers, the child
 * transform list and the startup materials that the later methods rely on.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SelneRa;

public class PrototypeChallenger : MonoBehaviour, IAligner
{
    //Do not call from awake do from start when trying to access this.
    public GameObject pGameObject
    {
        get{ return gameObject; }
    }
    public Animation pAnimation
    {
        // Returns the inspector-assigned Animation field, so it is null until _Animation is set.
        get{return _Animation;}
    }
    public string mChallengerID;
    //Do not rename these, they are mapped in ContentLoader
    public SkinnedMeshRenderer shirtRenderer;
    public SkinnedMeshRenderer shortsRenderer;
    public SkinnedMeshRenderer socksRenderer;
    public SkinnedMeshRenderer shoesRenderer;
    public SkinnedMeshRenderer hairRenderer;
    public SkinnedMeshRenderer skinRenderer;
    public MeshRenderer ballRenderer;
    /// <summary>
    /// Holds the instantiated shoe prefab when shoes arrive as a GameObject rather than a Material.
    /// While it is set, shoesRenderer points into this object instead of the Shoe_Geo child.
    /// </summary>
    private GameObject shoesObj;
    /// <summary>
    /// Instantiated hair prefab. It is parented under a matching bone of this model when one of its
    /// bone names is found.
    /// </summary>
    private GameObject hairObj;
    public ArticleType[] articleTypes
    {
        get{
            // Builds a new array of every ArticleType value on each read.
            return (ArticleType[])Enum.GetValues(typeof(ArticleType));
        }
    }

    public Transform _SpineCenter;
    public Transform _BlobShadow;
    public Vector3 _BlobShadowOffset = Vector3.zero;    
    /// <summary>
    /// Snapshot of the active transforms under this object, itself included, taken once in Awake.
    /// Hair and shoe bones are rebound by name against this list, so children added later are not
    /// in it.
    /// </summary>
    private Transform[] mChildTransforms;
    private bool mShowBlobShadow;
    /// <summary>
    /// The skin renderer's materials as they were before any outfit was applied. ResetOutfit puts
    /// them back on every clothing renderer and the ball.
    /// </summary>
    private Material[] startupMaterials;
    /// <summary>
    /// Set by LoadOutfit when the face or skin changes. It is null when the face ID does not
    /// resolve to a Face, and then PlayFirstMatchingFaceAnim does nothing.
    /// </summary>
    private Face mCurrentFace;
    public Transform challengerModelPosRef;

    private void Awake()
    {
        // GetComponentsInChildren without includeInactive skips inactive children, so bones under
        // an inactive child can never be matched later.
        mChildTransforms = GetComponentsInChildren<Transform>();

        // A renderer not assigned in the inspector is looked up by a fixed direct-child name. A
        // missing child makes Find return null and GetComponent throw. A renderer of another type
        // becomes null through the as cast. hairRenderer and ballRenderer have no such fallback.
        if(shirtRenderer == null)
        {
            shirtRenderer = transform.Find("Shirt_Geo").GetComponent<Renderer>() as SkinnedMeshRenderer;
        }
        if(shortsRenderer == null)
        {
            shortsRenderer = transform.Find("Pants_Geo").GetComponent<Renderer>() as SkinnedMeshRenderer;
        }
        if(socksRenderer == null)
        {
            socksRenderer = transform.Find("Socks_Geo").GetComponent<Renderer>() as SkinnedMeshRenderer;
        }
        if(shoesRenderer == null)
        {
            shoesRenderer = transform.Find("Shoe_Geo").GetComponent<Renderer>() as SkinnedMeshRenderer;
        }
        if(skinRenderer == null)
        {
            skinRenderer = transform.Find("Player_Geo").GetComponent<Renderer>() as SkinnedMeshRenderer;
        }

        // Captured last, after skinRenderer is resolved, because skinRenderer may only come from
        // the Player_Geo lookup above.
        startupMaterials = skinRenderer.materials;
    }

    public void SetChallengerInfo()
    {

    }

    /// <summary>
    /// Number of article loads started by the latest LoadOutfit that have not yet reported
    /// COMPLETE.
    /// </summary>
    private int mPlayerOutfitCount;
    private bool mIsLoadingOutfit;
    public Action<PrototypeChallenger> OnChallengerOutfitReady;
    [HideInInspector]
    public OutfitData _OutfitData;
    public bool pIsOutfitReady = false;

    /// <summary>
    /// Removes instantiated shoe and hair objects and points shoesRenderer back at the built-in
    /// Shoe_Geo child, so the Material path for shoes works again.
    /// </summary>
    private void Unload()
    {
        if(shoesObj != null)
        {
            Destroy(shoesObj);
            shoesObj = null;
            shoesRenderer = transform.Find("Shoe_Geo").GetComponent<Renderer>() as SkinnedMeshRenderer;
        }
        if(hairObj != null)
        {
            Destroy(hairObj);
            hairObj = null;
        }

        // Destroys hairRenderer's whole GameObject, whether it came from hairObj or was assigned
        // in the inspector.
        if(hairRenderer != null)
        {
            Destroy(hairRenderer.gameObject);
            hairRenderer = null;
        }

        // Lets Unity release assets that nothing references any more. This call only starts an
        // asynchronous operation.
        Resources.UnloadUnusedAssets();
    }

    public void ResetOutfit()
    {
        Unload();
        // Forgets the applied outfit, so the next LoadOutfit loads every piece again.
        _OutfitData = new OutfitData { shirt = new Shirt(), shorts = new Shorts(), hair = new Hair(), socks = new Socks(), shoes = new Shoes(), skin = new Skin(), Face = new Face() };

        // Every renderer gets the skin's startup materials. ballRenderer has no Awake fallback, so
        // it must be assigned in the inspector before this runs.
        skinRenderer.materials = startupMaterials;
        shirtRenderer.materials = startupMaterials;
        shoesRenderer.materials = startupMaterials;
        shortsRenderer.materials = startupMaterials;
        socksRenderer.materials = startupMaterials;
        ballRenderer.materials = startupMaterials;
    }

    void Update()
    {
        // Readiness is polled here rather than raised from the last callback. If LoadOutfit
        // started no loads because all IDs matched, the count is already 0 and the event fires on
        // the next Update. A load that never reports COMPLETE keeps the event from firing.
        if(mIsLoadingOutfit && mPlayerOutfitCount == 0)
        {
            if(OnChallengerOutfitReady != null)
            {
                OnChallengerOutfitReady(this);
            }
            mIsLoadingOutfit = false;
            pIsOutfitReady = true;
        }

        if(mShowBlobShadow && _BlobShadow != null && _SpineCenter != null)
        {
            // Projects the spine onto the y = 0 plane and then adds the offset. For example, a
            // spine at (1, 0.9, 2) with offset (0, 0.01, 0) puts the shadow at (1, 0.01, 2).
            Vector3 pos = _SpineCenter.position;
            pos.y = 0;
            _BlobShadow.position = pos + _BlobShadowOffset;
        }
    }

    public void ShowBlobShadow(bool inShowShadow=true)
    {
        mShowBlobShadow = inShowShadow;
        // Unlike Update, this does not check _BlobShadow for null, so it must be assigned before
        // the call.
        _BlobShadow.gameObject.SetActive(mShowBlobShadow);
    }

    public void LoadOutfit(OutfitData inOutfitdata)
    {
        // Resetting here makes the counter and flags describe only the loads this call starts.
        pIsOutfitReady = false;
        mIsLoadingOutfit = true;
        mPlayerOutfitCount = 0;

        // The outfit is resolved through the catalogue first, so every comparison below uses the
        // resolved IDs.
        inOutfitdata = CatalogueManager.GetResolveOutfit(inOutfitdata);

        // Reads the article fields of _OutfitData, so _OutfitData and its articles must be set
        // before the first call, for example by ResetOutfit. Only articles whose ID differs are
        // loaded and counted. Each load key is the bundle name followed directly by the ID.
        if(_OutfitData.shirt.ID != inOutfitdata.shirt.ID)
        {
            ResourceManager.Load(ArticleCatalogue.GetBundleNameByArticleType(ArticleType.shirt, inOutfitdata.shirt.ID) + inOutfitdata.shirt.ID, OnShirtLoaded, ResourceManager.ResourceType.Object);
            mPlayerOutfitCount++;
        }

        if(_OutfitData.shorts.ID != inOutfitdata.shorts.ID)
        {
            ResourceManager.Load(ArticleCatalogue.GetBundleNameByArticleType(ArticleType.shorts, inOutfitdata.shorts.ID) + inOutfitdata.shorts.ID, OnShortLoaded, ResourceManager.ResourceType.Object);
            mPlayerOutfitCount++;
        }

        if( _OutfitData.hair.ID != inOutfitdata.hair.ID)
        {
            ResourceManager.Load(ArticleCatalogue.GetBundleNameByArticleType(ArticleType.hair, inOutfitdata.hair.ID) + inOutfitdata.hair.ID, OnHairLoaded, ResourceManager.ResourceType.Object);
            mPlayerOutfitCount++;
        }
        if( _OutfitData.socks.ID != inOutfitdata.socks.ID)
        {
            ResourceManager.Load(ArticleCatalogue.GetBundleNameByArticleType(ArticleType.socks, inOutfitdata.socks.ID) + inOutfitdata.socks.ID, OnSocksLoaded, ResourceManager.ResourceType.Object);
            mPlayerOutfitCount++;
        }
        if(_OutfitData.shoes.ID != inOutfitdata.shoes.ID)
        {
            ResourceManager.Load(ArticleCatalogue.GetBundleNameByArticleType(ArticleType.shoes, inOutfitdata.shoes.ID) + inOutfitdata.shoes.ID, OnShoesLoaded, ResourceManager.ResourceType.Object);
            mPlayerOutfitCount++;
        }
        // The ball is optional. A null ball in the new outfit skips it, and a null ball in the
        // previous outfit forces a load.
        if(inOutfitdata.Ball != null)
        {
            if(_OutfitData.Ball == null || _OutfitData.Ball.ID != inOutfitdata.Ball.ID)
            {
                ResourceManager.Load(ArticleCatalogue.GetBundleNameByArticleType(ArticleType.ball, inOutfitdata.Ball.ID) + inOutfitdata.Ball.ID, OnBallLoaded, ResourceManager.ResourceType.Object);
                mPlayerOutfitCount++;
            }
        }

        
        // Medium is the starting value. Both switches below replace it, and an ID they don't know
        // picks a random SkinType cast from an integer from 0 to 3.
        SkinType skintype = SkinType.MediumSkin;
        string skinID = inOutfitdata.skin.ID;

        // An empty skin ID is resolved through the catalogue's default skin article for the skin
        // type only. inOutfitdata.skin.ID itself stays empty and is stored that way in
        // _OutfitData.
        if(string.IsNullOrEmpty(skinID))
        {
            //Skin wasn't previously unlocked so we make it so
            AbstractArticle skin = CatalogueManager.GetDefaultArticleByType(ArticleType.skin);
            switch(skin.ID) 
            {
                case "skinLight":
                    skintype = SkinType.LightSkin;
                    break;
                case "skinMedium":
                    skintype = SkinType.MediumSkin;
                    break;
                case "skinDark":
                    skintype = SkinType.DarkSkin;
                    break;
                default:
                    skintype = (SkinType)UnityEngine.Random.Range(0,4);
                    break;
            }
        }
        else
        {
            switch(skinID) 
            {
            case "skinLight":
                skintype = SkinType.LightSkin;
                break;
            case "skinMedium":
                skintype = SkinType.MediumSkin;
                break;
            case "skinDark":
                skintype = SkinType.DarkSkin;
                break;
            default:
                skintype = (SkinType)UnityEngine.Random.Range(0, 4);
                break;
            }
        }

        // Face blend weights and skin materials are only re-applied when the face or skin ID
        // changes.
        if(inOutfitdata.Face.ID != _OutfitData.Face.ID || inOutfitdata.skin.ID != _OutfitData.skin.ID)
        {
            // The as cast yields null when the ID maps to an article that is not a Face.
            Face face = CatalogueManager.GetArticleByID(inOutfitdata.Face.ID) as Face;
            mCurrentFace = face;
            if(face != null)
            {
                // The face holds parallel name and weight lists, and the inner loop is bounded by
                // _BlendWeights.Count, so _BlendNames needs at least that many entries. If mesh
                // shape 3 is named "Smile" and the face lists "Smile" at index 1 with weight 40,
                // the loop calls SetBlendShapeWeight(3, 40). Shapes the face does not name keep
                // their current weights.
                for(int i = 0; i < skinRenderer.sharedMesh.blendShapeCount; i++)
                {
                    for(int j = 0; j < face._BlendWeights.Count; j++)
                    {
                        if(skinRenderer.sharedMesh.GetBlendShapeName(i) == face._BlendNames[j])
                        {
                            skinRenderer.SetBlendShapeWeight(i, face._BlendWeights[j]);
                        }
                    }
                }
                // Skin materials depend on both the face ID and the skin type, which is why a skin
                // change alone also reaches this block.
                skinRenderer.materials = ContentLoader.skinLoader.GetPlayerSkin(face.ID, skintype);
            }
            else
            {
                skinRenderer.materials = ContentLoader.skinLoader.GetPlayerSkin();
            }
        }
        
        // Stored straight away, while loads may still be pending, so the next call compares
        // against this outfit and does not load the same pieces again.
        _OutfitData = inOutfitdata;
    }

    private void OnShirtLoaded(ResourceEvent inEvent, string inURL, System.Object inObject, System.Object inUserData)
    {
        // Only COMPLETE lowers the count. Any other event leaves it raised, so Update never
        // reports the outfit ready.
        if(inEvent == ResourceEvent.COMPLETE)
        {
            if(shirtRenderer != null)
            {
                Material updMat = AssetBundleShaderFix.FixShader(inObject as Material);
                // Replaces every material slot with the single loaded material after
                // AssetBundleShaderFix processes it.
                shirtRenderer.materials = new Material[] { updMat };
            }
            mPlayerOutfitCount--;
        }
    }
    private void OnShortLoaded(ResourceEvent inEvent, string inURL, System.Object inObject, System.Object inUserData)
    {
        if(inEvent == ResourceEvent.COMPLETE)
        {
            if(shortsRenderer != null)
            {
                Material updMat = AssetBundleShaderFix.FixShader(inObject as Material);
                shortsRenderer.materials = new Material[] { updMat };
            }
            mPlayerOutfitCount--;
        }
    }
    private void OnHairLoaded(ResourceEvent inEvent, string inURL, System.Object inObject, System.Object inUserData)
    {
        if(inEvent == ResourceEvent.COMPLETE)
        {
            // The previous hair renderer is hidden here, and a previously instantiated hair object
            // is destroyed.
            if(hairRenderer != null)
            {
                // The old renderer is only disabled here. If it belonged to hairObj it is
                // destroyed along with hairObj below; otherwise it stays hidden.
                hairRenderer.enabled = false;
            }
            if(hairObj != null)
            {
                Destroy(hairObj);
                hairObj = null;
            }

            // The loaded asset is used as a prefab template and an instance of it is created.
            hairObj = GameObject.Instantiate(inObject as GameObject) as GameObject;
            if(hairObj != null)
            {
                hairRenderer = hairObj.GetComponentInChildren<SkinnedMeshRenderer>();
                if(hairRenderer != null)
                {
                    hairRenderer.updateWhenOffscreen = true;
                    List<string> hairBoneNames = new List<string>();
                    foreach(Transform t in hairRenderer.bones)
                    {
                        hairBoneNames.Add(t.name);
                    }

                    List<Transform> validHairBones = new List<Transform>();
                    Transform[] hairBones = hairRenderer.bones;
                    // validHairBones.Count equals the current index, so the default match is the
                    // asset's own bone at the same position. Every matched name reparents hairObj
                    // again, so it ends up under the last matched bone.
                    foreach(string boneName in hairBoneNames) {
                        Transform match = hairBones[validHairBones.Count];
                        foreach(Transform child in mChildTransforms) {
                            if(child.name == boneName) {
                                match = child;

                                hairObj.transform.parent = child;
                                break;
                            }
                        }
                        validHairBones.Add(match);
                    }

                    // Bones are rebound by name to this model's own transforms, and names with no
                    // match keep the asset's own bone, so the array keeps its length.
                    hairRenderer.bones = validHairBones.ToArray();

                    // GetComponent<Renderer> on hairRenderer returns that same renderer, which is
                    // switched on again after the bone swap.
                    hairRenderer.GetComponent<Renderer>().enabled = true;
                }
            }

            mPlayerOutfitCount--;
        }
    }
    private void OnSocksLoaded(ResourceEvent inEvent, string inURL, System.Object inObject, System.Object inUserData)
    {
        if(inEvent == ResourceEvent.COMPLETE)
        {
            if(socksRenderer != null)
            {
                Material updMat = AssetBundleShaderFix.FixShader(inObject as Material);
                socksRenderer.materials = new Material[] { updMat };
            }
            mPlayerOutfitCount--;
        }
    }
    private void OnShoesLoaded(ResourceEvent inEvent, string inURL, System.Object inObject, System.Object inUserData)
    {
        // Shoes can arrive in two forms. A Material is applied to the built-in Shoe_Geo renderer.
        // A prefab is instantiated with its bones rebound to this model and Shoe_Geo hidden.
        if (inEvent == ResourceEvent.COMPLETE)
        {
            if (gameObject != null)
            {
                // Clears any earlier shoe prefab and returns to Shoe_Geo before the new form is
                // chosen, so a Material always lands on the built-in mesh.
                if (shoesObj != null)
                {
                    Destroy(shoesObj);
                    shoesObj = null;
                    shoesRenderer = transform.Find("Shoe_Geo").GetComponent<Renderer>() as SkinnedMeshRenderer;
                }
                // This is an exact type test, so only a plain Material takes this branch and
                // anything else is treated as a prefab.
                if (inObject.GetType() == typeof(Material))
                {
                    Material updMat = AssetBundleShaderFix.FixShader(inObject as Material);
                    shoesRenderer.materials = new Material[] { updMat };
                    shoesRenderer.enabled = true;
                }
                else
                {
                    // Hides the built-in shoe mesh before shoesRenderer is pointed at the prefab's
                    // renderer.
                    shoesRenderer.enabled = false;
                    shoesObj = GameObject.Instantiate(inObject as GameObject) as GameObject;
                    if (shoesObj != null)
                    {
                        shoesRenderer = shoesObj.GetComponentInChildren<SkinnedMeshRenderer>();
                        if (shoesRenderer != null)
                        {
                            shoesRenderer.updateWhenOffscreen = true;
                            List<string> shoeBoneNames = new List<string>();
                            foreach (Transform t in shoesRenderer.bones) {
                                shoeBoneNames.Add(t.name);
                            }

                            List<Transform> validShoeBones = new List<Transform>();
                            // Unlike hair, names with no match are dropped rather than kept. The
                            // resulting array holds only matched bones and can be shorter than the
                            // asset's own.
                            foreach (string boneName in shoeBoneNames) {
                                foreach (Transform child in mChildTransforms) {
                                    if (child.name == boneName) {
                                        validShoeBones.Add (child);

                                        shoesObj.transform.parent = child;
                                        break;
                                    }
                                }
                            }

                            shoesRenderer.bones = validShoeBones.ToArray();

                            shoesRenderer.GetComponent<Renderer>().enabled = true;
                        }
                    }
                }
            }

            mPlayerOutfitCount--;
        }
    }
    private void OnBallLoaded(ResourceEvent inEvent, string inURL, System.Object inObject, System.Object inUserData)
    {
        if(inEvent == ResourceEvent.COMPLETE)
        {
            if(ballRenderer != null)
            {
                Material updMat = AssetBundleShaderFix.FixShader(inObject as Material);
                ballRenderer.materials = new Material[] { updMat };
            }
            mPlayerOutfitCount--;
        }
    }

    private void OnDestroy()
    {
        // hairObj is destroyed explicitly because it only sits under this model when one of its
        // bone names matched.
        if(hairObj != null)
        {
            Destroy(hairObj);
        }
    }

    PositionMode _curPositionMode;
    public PositionMode pCurrentPositionMode
    {
        get { return _curPositionMode; }
        // Only stores the mode. SetPositionMode is what also plays animations and toggles the
        // object.
        set
        { 
            _curPositionMode = value;
        }
    }

    public void SetPositionMode(PositionMode positionMode)
    {
        _curPositionMode = positionMode;

        // Enabling the Animation component comes first because every branch except the default one
        // plays clips on it.
        _Animation.enabled = true;

        mIsLockerWarmUp = false;
        switch(positionMode)
        {
            case PositionMode.ChallengeAcceptedFromLeft:
                gameObject.SetActive(true);
                PlayerInFromLeftSide();
                break;

            case PositionMode.PostChallenge:
                gameObject.SetActive(true);
                // _WinAnims needs at least one entry; with an empty array the index is 0 and the
                // lookup throws. A chosen name "X" plays once, and then "X_Loop" loops.
                mWinAnim = _WinAnims[UnityEngine.Random.Range(0, _WinAnims.Length)];
                StartCoroutine(StartAnimLoop(_curPositionMode, mWinAnim + "_Loop", mWinAnim));
                mIsIdle = false;
                mIsWarmingUp = true;
                break;

            // Losing leaves mIsIdle and mIsWarmingUp as they were, unlike the win and home
            // branches.
            case PositionMode.FailChallenge:
                gameObject.SetActive(true);
                mLoseAnim = _LostAnims[UnityEngine.Random.Range(0, _LostAnims.Length)];
                StartCoroutine(StartAnimLoop(_curPositionMode, mLoseAnim + "_Loop", mLoseAnim));
                break;

            case PositionMode.Home:
                gameObject.SetActive(true);
                PlayNextIdle();
                mIsIdle = true;
                mIsWarmingUp = false;
                break;

            case PositionMode.ChallengeAcceptedFromRight:
                gameObject.SetActive(true);
                PlayerInFromRightSide();
                break;

            default:
                // Any other mode resets the local pose and deactivates the object. A coroutine
                // started from an earlier mode stops when the object is deactivated.
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
                gameObject.SetActive(false);
                break;
        }
    }

    const float eventDelay = .1f;

    /// <summary>
    /// PlayAnim checks these flags in this order, so idle wins over warming up, and warming up wins
    /// over the locker room.
    /// </summary>
    bool mIsIdle = false;
    bool mIsWarmingUp = false;
    bool mIsLockerWarmUp = false;

    /// <summary>
    /// Picks the next clip from the mode flags. When none of them is set, nothing is played.
    /// </summary>
    void PlayAnim()
    {
        if (mIsIdle)
        {
            PlayNextIdle();
        }
        else if (mIsWarmingUp)
        {
            PlayWarmingUp ();
        }
        else if (mIsLockerWarmUp)
        {
            PlayLockerRoomWarmUp ();
        }
    }

    public Animation _Animation;
    public string[] _WinAnims;
    public string[] _LostAnims;
    private string mWinAnim;
    private string mLoseAnim;

    void PlayWarmingUp()
    {
        string nextAnim;
        float rand = UnityEngine.Random.value;

        // Random.value lies in 0 to 1, so the knee warm-up is chosen about 70% of the time and the
        // plain warm-up otherwise.
        if (rand > 0.3f)
        {
            nextAnim = "Warmup_Knee";
        }
        else
        {
            nextAnim = "Warmup";
        }
        // The facial clip is chosen before the body restarts. "Warmup_Knee" is looked up as
        // category "Warmup" and type "Knee".
        PlayFirstMatchingFaceAnim(nextAnim);

        _Animation.Stop();
        _Animation.Play(nextAnim);
    }

    public void PlayLockerRoomWarmUp()
    {
        string nextAnim = "Warmup";

        PlayFirstMatchingFaceAnim(nextAnim);

        _Animation.Stop();
        _Animation.Play(nextAnim);
    }


    public void PlayNextIdle ()
    {
        string nextAnim;
        float rand = UnityEngine.Random.value;

        if(rand > .9f)
        {
            nextAnim = "Warmup_Knee";
        }
        else if(rand > .7f)
        {
            nextAnim = "Warmup";
        }

        nextAnim = "Idle1";

        // "Idle1" has no underscore, so the facial lookup finds no clip and falls back to the
        // face's default weights.
        PlayFirstMatchingFaceAnim(nextAnim);

        _Animation.Stop();
        _Animation.Play(nextAnim);
    }


    public void PlayerInFromLeftSide()
    {
        if(_Animation != null)
        {
            _Animation.Stop();
            PlayFirstMatchingFaceAnim(string.Empty);
            // An empty name resets the face first. "Idle1" is queued to start after "LeftIn"
            // finishes.
            _Animation.Play("LeftIn");
            _Animation.PlayQueued("Idle1");
        }
    }

    public void PlayerOutToLeftSide()
    {
        if(_Animation != null)
        {
            _Animation.Stop();
            // Leaving does not touch the facial animation, so any running facial clip keeps
            // playing.
            _Animation.Play("LeftOut");
        }
    }

    public void PlayerInFromRightSide()
    {
        if(_Animation != null)
        {
            _Animation.Stop();
            PlayFirstMatchingFaceAnim(string.Empty);
            _Animation.Play("RightIn");
            _Animation.PlayQueued("Idle1");
        }
    }

    public void PlayerOutToRightSide()
    {
        if(_Animation != null)
        {
            _Animation.Stop();
            _Animation.Play("RightOut");
        }
    }

    private void AddAnimEvent(string clipName, string functionName, float time)
    {
        AnimationEvent evt = new AnimationEvent();
        evt.functionName = functionName;
        evt.time = time;
        // Adds an event that calls functionName on this GameObject at time seconds into the clip.
        // GetClip returns null for an unknown clip name, and then this line throws.
        _Animation.GetClip(clipName).AddEvent(evt);
    }

    private void OnInitialWinAnimEnds()
    {
        _Animation.Stop();
        // Switches from the one-shot win clip to its loop without replaying the one-shot.
        _Animation.Play(mWinAnim + "_Loop");
    }

    private void OnInitialLoseAnimEnds()
    {
        // Restarts the whole lose sequence, the one-shot followed by its loop, rather than only
        // the loop.
        StartCoroutine(StartAnimLoop(_curPositionMode, mLoseAnim + "_Loop", mLoseAnim));
    }

    private IEnumerator StartAnimLoop(PositionMode curPostionMode, string loopName, string oneName)
    {
        // The body clip starts without stopping the previous clip first. Its facial clip uses the
        // "_OneShot" suffix, so "Win" is looked up as category "Win" and type "OneShot".
        _Animation.Play(oneName);
        PlayFirstMatchingFaceAnim(oneName+"_OneShot");
        yield return new WaitForSeconds(_Animation[oneName].length);
        // The loop only starts if the mode is still the one this coroutine was started for. A mode
        // change during the one-shot therefore cancels the loop.
        if(_curPositionMode == curPostionMode)
        {
            PlayFirstMatchingFaceAnim(loopName);
            _Animation.Play(loopName);
        }
    }

    [Serializable]
    public class PositionModeFaceLink
    {
        public AnimationClip faceAnimation;
        public string animationName;
    }
    /// <summary>
    /// Each entry is checked against mCurrentFace.ID by substring. The first entry that yields a
    /// clip decides what plays.
    /// </summary>
    public List<FacialBlendBehaviour> faceAnimations;
    /// <summary>
    /// A separate Animation component that plays the facial clips, independent of the body's
    /// _Animation.
    /// </summary>
    public Animation playerGeoAnimation;
    
    private void PlayFirstMatchingFaceAnim(string animName)
    {
        // With no current face, any facial clip already playing is neither stopped nor reset.
        if(mCurrentFace == null)
        {
            return;
        }

        // An empty name skips the search and goes straight to the reset below, which is how the
        // body-only animation calls clear the face.
        if(!string.IsNullOrEmpty(animName))
        {
            // Go through all emotions/faceanimations that are serialized
            foreach(FacialBlendBehaviour faceAnim in faceAnimations)
            {
                // If the current face matches any of them and if that emotion in the codebase has any values serialized in the editor
                if(mCurrentFace.ID.Contains(faceAnim._BlendID) && faceAnim._BlendAnimationInfo != null && faceAnim._BlendAnimationInfo.Count > 0)
                {
                    // Play the animation if it's part of the serialized blend shape animations
                    
                    // e.g. The passed in string is "Enter_Left", we need to split it as the editor info is just Enter and Left
                    string[] anim_name = animName.Split(new char[] { '_' });
                    
                    // Retrieve information of the animation type and name by the animation category e.g. Enter exists?
                    FacialBlendBehaviour.BlendAnimationInfo animationInfo = faceAnim._BlendAnimationInfo.Find((p) => anim_name[0].Contains(p.animationCategory));
                    
                    // The category matches when the first name part contains it. The type must
                    // then equal the second part exactly, so a name without '_' never finds a
                    // clip.
                    if(animationInfo != null)
                    {
                        // Pull down the actual structure of blend clip info based on the animation type e.g. Left
                        FacialBlendBehaviour.BlendAnimationInfo.BlendClipInfo blendClipInfo = animationInfo._BlendClipInfo.Find((FacialBlendBehaviour.BlendAnimationInfo.BlendClipInfo clip) => anim_name.Length > 1 && clip.animationType == anim_name[1]);
                        
                        // Now that we have the blend animation info, we need to check for a gender
                        if(blendClipInfo != null)
                        {
                            // Based on the tag of this game object, determine gender
                            FacialBlendBehaviour.BlendAnimationInfo.BlendClipInfo.GenderInfo sexInformation = blendClipInfo._Gender.Find((FacialBlendBehaviour.BlendAnimationInfo.BlendClipInfo.GenderInfo p) => p._Gender == this.gameObject.tag);
                            
                            // Pull in the anim clip that maps to this face based on the animation information and return anim clip
                            if(sexInformation != null && sexInformation.faceAnimation != null)
                            {
                                CGDebug.Log("Now playing facial blend animation " + animName + " and clip" + sexInformation.faceAnimation.name, CGDebug.Mask.None, CGDebug.Priority.Low);

                                // A clip already registered under that name becomes the default
                                // clip. Otherwise it is added under its own name, so the Play call
                                // by name below works in both cases.
                                if(playerGeoAnimation.GetClip(sexInformation.faceAnimation.name) != null)
                                {
                                    playerGeoAnimation.clip = sexInformation.faceAnimation;
                                }
                                else
                                {
                                    playerGeoAnimation.AddClip(sexInformation.faceAnimation, sexInformation.faceAnimation.name);
                                }
                                
                                playerGeoAnimation.Play(sexInformation.faceAnimation.name);
                                
								// Returning here stops the reset below from overwriting the facial
								// clip that just started.
								return;
                            }
                            else
                            {
                                // A face entry can match and still have no clip for this tag. The
                                // loop then moves on to the next entry before falling back to the
                                // reset.
                                CGDebug.Log("Clip not found for animation " + animName + ", and for gender " + this.gameObject.tag, CGDebug.Mask.None, CGDebug.Priority.Low);
                            }
                        }
                    }
                }
            }
        }
        
        //if we didn't find a matching anim with a valid face, then stop a previous facial and set the face to its default
        playerGeoAnimation.Stop();
        // Clearing the default clip keeps a later bare Play call on this component from restarting
        // the old facial clip.
        playerGeoAnimation.clip = null;

        if(mCurrentFace != null)
        {
            // Reapplies the same name-to-weight mapping that LoadOutfit uses, so the face returns
            // to the weights it was given when the outfit was applied.
            for(int i = 0; i < skinRenderer.sharedMesh.blendShapeCount; i++)
            {
                for(int j = 0; j < mCurrentFace._BlendWeights.Count; j++)
                {
                    if(skinRenderer.sharedMesh.GetBlendShapeName(i) == mCurrentFace._BlendNames[j])
                    {
                        skinRenderer.SetBlendShapeWeight(i, mCurrentFace._BlendWeights[j]);
                    }
                }
            }
        }
    }

    public void PlayAnimation(string inAnimName)
    {
        // A null or empty name is ignored. This call changes none of the mode flags.
        if(_Animation != null && !string.IsNullOrEmpty(inAnimName))
        {
            _Animation.Stop();
            PlayFirstMatchingFaceAnim (string.Empty);
            _Animation.Play(inAnimName);
        }
    }


    public void PlayIdleAnimation()
    {
        if(_Animation != null)
        {
            // Clearing mIsIdle means a later PlayAnim call will not choose the next idle clip.
            mIsIdle = false;
            _Animation.Stop();
            PlayFirstMatchingFaceAnim (string.Empty);
            _Animation.Play("Idle1");
        }
    }

    public void StopAnimation()
    {
        if(_Animation != null)
        {
            // Only the body stops. The facial clip on playerGeoAnimation is left running.
            _Animation.Stop();
        }
    }
}
