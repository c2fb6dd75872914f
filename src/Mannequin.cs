using System;
using System.Collections;
using System.Collections.Generic;
using SelneRa;
using SelneRa.SoccerHeroes.Gameplay.Avatar;
using UnityEngine;

/// <summary>
/// Dresses the local player's model (AvatarManager.pCurrentPlayer): keeps the article worn in each
/// slot and applies new ones. An outfit is loaded through a queue; each outfit's callback comes when
/// its articles have loaded (or failed, or _OutfitLoadTimeout passed). Slots an outfit leaves empty
/// keep what is worn, or take the article saved in UserData ("&lt;Type&gt;Key"), or the catalogue default.
/// </summary>
public class Mannequin : Singleton<Mannequin>
{
	private class QueuedOutfit
	{
		public OutfitData outfit;
		public Action callback;
	}

	/// <summary>
	/// Face before skin: the skin material is picked for the worn face.
	/// </summary>
	private static readonly ArticleType[] mLoadOrder =
	{
		ArticleType.face, ArticleType.skin, ArticleType.hair, ArticleType.shirt,
		ArticleType.shorts, ArticleType.socks, ArticleType.shoes, ArticleType.ball
	};

	public float _OutfitLoadTimeout = 10f;

	/// <summary>
	/// Raised each time a queued outfit has finished loading.
	/// </summary>
	public event Action OnLoadingPlayerOutfitFromDatabase;

	private readonly Dictionary<ArticleType, AbstractArticle> mArticles = new Dictionary<ArticleType, AbstractArticle>();
	private readonly Queue<QueuedOutfit> mQueue = new Queue<QueuedOutfit>();
	private bool mIsLoadingOutfit = false;
	private Transform mPlayer;
	private AvatarView mView;

	#region Dirty flags (slots previewed but not saved; RestoreOldParts puts the saved article back)
	public bool pShirtDirty { get; set; }
	public bool pShortsDirty { get; set; }
	public bool pSocksDirty { get; set; }
	public bool pShoesDirty { get; set; }
	public bool pHairDirty { get; set; }
	public bool pSkinDirty { get; set; }
	public bool pBallDirty { get; set; }
	#endregion

	private void Awake()
	{
		RegisterSingleton(this);
	}

	#region Model parts

	public Transform player
	{
		get { return mPlayer; }
	}

	public Transform mannequinRoot
	{
		get
		{
			if (mView != null && mView._Root != null)
			{
				return mView._Root;
			}
			return mPlayer;
		}
	}

	public SkinnedMeshRenderer shirtRenderer
	{
		get { return mView != null ? mView._ShirtRenderer : FindRenderer<SkinnedMeshRenderer>("Shirt"); }
	}

	public SkinnedMeshRenderer shortsRenderer
	{
		get { return mView != null ? mView._ShortsRenderer : FindRenderer<SkinnedMeshRenderer>("Shorts"); }
	}

	public SkinnedMeshRenderer socksRenderer
	{
		get { return mView != null ? mView._SocksRenderer : FindRenderer<SkinnedMeshRenderer>("Socks"); }
	}

	public SkinnedMeshRenderer shoesRenderer
	{
		get { return mView != null ? mView._ShoesRenderer : FindRenderer<SkinnedMeshRenderer>("Shoes"); }
	}

	public SkinnedMeshRenderer skinRenderer
	{
		get { return mView != null ? mView._SkinRenderer : FindRenderer<SkinnedMeshRenderer>("Skin"); }
	}

	public MeshRenderer ballRenderer
	{
		get { return mView != null ? mView._BallRenderer : FindRenderer<MeshRenderer>("Ball"); }
	}

	private T FindRenderer<T>(string inName) where T : Renderer
	{
		if (mPlayer == null)
		{
			return null;
		}
		foreach (T renderer in mPlayer.GetComponentsInChildren<T>(true))
		{
			if (renderer.name.IndexOf(inName, StringComparison.OrdinalIgnoreCase) >= 0)
			{
				return renderer;
			}
		}
		return null;
	}

	/// <summary>
	/// Binds to the model AvatarManager shows now. After a gender swap the worn articles move to the new model.
	/// </summary>
	public void Init()
	{
		PrototypePlayer current = AvatarManager.Instance != null ? AvatarManager.pCurrentPlayer : null;
		if (current == null)
		{
			CGDebug.LogWarning("[Mannequin] No player model to dress");
			return;
		}

		bool modelChanged = mPlayer != null && mPlayer != current.transform;
		mPlayer = current.transform;
		mView = current.GetComponentInChildren<AvatarView>(true);

		if (modelChanged)
		{
			foreach (ArticleType type in mLoadOrder)
			{
				AbstractArticle article;
				if (mArticles.TryGetValue(type, out article) && article != null)
				{
					try
					{
						article.Remove();
						article.Apply();
					}
					catch (Exception e)
					{
						CGDebug.LogException(e);
					}
				}
			}
		}
	}

	#endregion

	#region Worn articles

	/// <summary>
	/// The article worn in a slot (null when none). Setting one puts it on and takes the old one off;
	/// it does not save the choice (callers save through UserData.SavePlayerCustomizationByType).
	/// </summary>
	public AbstractArticle this[ArticleType inType]
	{
		get
		{
			AbstractArticle article;
			mArticles.TryGetValue(inType, out article);
			return article;
		}
		set
		{
			Equip(inType, value);
		}
	}

	public Shirt shirt
	{
		get { return this[ArticleType.shirt] as Shirt; }
	}

	public Shoes shoes
	{
		get { return this[ArticleType.shoes] as Shoes; }
	}

	public Hair hair
	{
		get { return this[ArticleType.hair] as Hair; }
	}

	public Skin skin
	{
		get { return this[ArticleType.skin] as Skin; }
	}

	public BallData ball
	{
		get { return this[ArticleType.ball] as BallData; }
	}

	public void ApplyCategory(ArticleType inType, AbstractArticle inArticle)
	{
		Equip(inType, inArticle);
	}

	public bool IsEquippedItem(AbstractArticle inArticle)
	{
		if (inArticle == null)
		{
			return false;
		}
		AbstractArticle worn = this[inArticle.type];
		return worn != null && worn.ID == inArticle.ID;
	}

	public AbstractArticle GetCurrentFacialBlend()
	{
		return this[ArticleType.face];
	}

	public List<AbstractArticle> GetArticleList()
	{
		List<AbstractArticle> list = new List<AbstractArticle>();
		foreach (ArticleType type in mLoadOrder)
		{
			AbstractArticle article = this[type];
			if (article != null)
			{
				list.Add(article);
			}
		}
		return list;
	}

	/// <summary>
	/// A new OutfitData of what the player wears, each empty slot filled from the saved customization.
	/// </summary>
	public OutfitData GetOutfitData()
	{
		OutfitData data = new OutfitData();
		data.locked = false;
		data._Gender = AvatarManager.GetCurrentGender();
		data.shirt = WornOrSaved(ArticleType.shirt) as Shirt;
		data.shorts = WornOrSaved(ArticleType.shorts) as Shorts;
		data.socks = WornOrSaved(ArticleType.socks) as Socks;
		data.shoes = WornOrSaved(ArticleType.shoes) as Shoes;
		data.hair = WornOrSaved(ArticleType.hair) as Hair;
		data.skin = WornOrSaved(ArticleType.skin) as Skin;
		data.Ball = WornOrSaved(ArticleType.ball) as BallData;
		data.Face = WornOrSaved(ArticleType.face) as Face;
		return data;
	}

	private AbstractArticle WornOrSaved(ArticleType inType)
	{
		return this[inType] ?? GetSavedArticle(inType);
	}

	/// <summary>
	/// The article saved for the slot in UserData, matched to the current gender; the catalogue default when none is saved.
	/// </summary>
	public AbstractArticle GetSavedArticle(ArticleType inType)
	{
		if (LockerRoomLogic.articleCat == null || LockerRoomLogic.articleCat[inType].Length == 0)
		{
			return null;
		}

		AbstractArticle fallback = CatalogueManager.GetDefaultArticleByType(inType);
		string id = UserData.pInstance.GetCustomizationName(UserData.GetCustomizationKey(inType)) as string;
		if (string.IsNullOrEmpty(id))
		{
			id = fallback.ID;
		}
		AbstractArticle saved = CatalogueManager.GetResolvedArticle(inType, id, AvatarManager.GetCurrentGender());
		return (saved != null && saved.type == inType) ? saved : fallback;
	}

	private void Equip(ArticleType inType, AbstractArticle inArticle)
	{
		AbstractArticle old = this[inType];
		if (ReferenceEquals(old, inArticle))
		{
			return;
		}

		if (inArticle == null)
		{
			mArticles.Remove(inType);
			Run(old.Remove);
			return;
		}

		mArticles[inType] = inArticle;
		Run(() => ApplyArticle(inArticle, old));

		Skin wornSkin = skin;
		if (inType == ArticleType.face && wornSkin != null)
		{
			Run(wornSkin.Apply);
		}
	}

	private static void ApplyArticle(AbstractArticle inArticle, AbstractArticle inOld)
	{
		if (inArticle is Shirt)
		{
			((Shirt)inArticle).Apply(inOld as Shirt);
		}
		else if (inArticle is Shorts)
		{
			((Shorts)inArticle).Apply(inOld as Shorts);
		}
		else if (inArticle is Socks)
		{
			((Socks)inArticle).Apply(inOld as Socks);
		}
		else if (inArticle is Shoes)
		{
			((Shoes)inArticle).Apply(inOld as Shoes);
		}
		else if (inArticle is Hair)
		{
			((Hair)inArticle).Apply(inOld as Hair);
		}
		else if (inArticle is Skin)
		{
			((Skin)inArticle).Apply(inOld as Skin);
		}
		else
		{
			if (inOld != null)
			{
				inOld.Remove();
			}
			inArticle.Apply();
		}
	}

	private static bool IsLoaded(AbstractArticle inArticle)
	{
		if (inArticle is Shirt)
		{
			return ((Shirt)inArticle).pLoadedShirt;
		}
		if (inArticle is Shorts)
		{
			return ((Shorts)inArticle).pLoadedShorts;
		}
		if (inArticle is Socks)
		{
			return ((Socks)inArticle).pLoadedSocks;
		}
		if (inArticle is Shoes)
		{
			return ((Shoes)inArticle).pLoadedShoes;
		}
		if (inArticle is Hair)
		{
			return ((Hair)inArticle).pLoadedHair && !((Hair)inArticle).pIsLoadingHair;
		}
		if (inArticle is Skin)
		{
			return ((Skin)inArticle).pLoadedSkin;
		}
		if (inArticle is BallData)
		{
			return ((BallData)inArticle).pLoadedBall;
		}
		return true;
	}

	/// <summary>
	/// A failing article (missing art, a missing scene helper) is logged and does not stop the rest.
	/// </summary>
	private static void Run(Action inAction)
	{
		try
		{
			inAction();
		}
		catch (Exception e)
		{
			CGDebug.LogException(e);
		}
	}

	#endregion

	#region Outfits

	/// <summary>
	/// Puts the outfit on after any outfit already loading, then calls inCallback.
	/// </summary>
	public void LoadQueuedOutfit(OutfitData inOutfit, Action inCallback)
	{
		mQueue.Enqueue(new QueuedOutfit { outfit = inOutfit, callback = inCallback });
		if (!mIsLoadingOutfit)
		{
			StartCoroutine(ProcessQueue());
		}
	}

	private IEnumerator ProcessQueue()
	{
		mIsLoadingOutfit = true;
		while (mQueue.Count > 0)
		{
			QueuedOutfit queued = mQueue.Dequeue();
			List<AbstractArticle> applied = WearOutfit(queued.outfit);

			float waited = 0f;
			while (!applied.TrueForAll(IsLoaded))
			{
				if (waited >= _OutfitLoadTimeout)
				{
					CGDebug.LogWarning("[Mannequin] Outfit articles still loading after " + _OutfitLoadTimeout + " s");
					break;
				}
				yield return null;
				waited += Time.unscaledDeltaTime;
			}

			// The saved custom jersey (UserData.SetJersyInfo) goes on each shirt put on.
			if (applied.Exists(article => article is Shirt))
			{
				Run(() => JerseyManager.SetJerseyTextureWithData(shirt, UserData.pInstance.JerseyName, UserData.pInstance.JerseyNumber, UserData.pInstance.JerseyColor));
			}

			if (OnLoadingPlayerOutfitFromDatabase != null)
			{
				Run(OnLoadingPlayerOutfitFromDatabase);
			}
			if (queued.callback != null)
			{
				Run(queued.callback);
			}
		}
		mIsLoadingOutfit = false;
	}

	private List<AbstractArticle> WearOutfit(OutfitData inOutfit)
	{
		List<AbstractArticle> applied = new List<AbstractArticle>();
		foreach (ArticleType type in mLoadOrder)
		{
			AbstractArticle article = inOutfit != null ? GetOutfitArticle(inOutfit, type) : null;
			if (article == null || string.IsNullOrEmpty(article.ID))
			{
				article = this[type] ?? GetSavedArticle(type);
			}
			else if (LockerRoomLogic.articleCat != null)
			{
				article = CatalogueManager.GetArticleByID(type, article.ID) ?? article;
			}

			AbstractArticle worn = this[type];
			if (article != null && (worn == null || worn.ID != article.ID))
			{
				Equip(type, article);
				applied.Add(article);
			}
		}
		return applied;
	}

	private static AbstractArticle GetOutfitArticle(OutfitData inOutfit, ArticleType inType)
	{
		switch (inType)
		{
			case ArticleType.shirt:
				return inOutfit.shirt;
			case ArticleType.shorts:
				return inOutfit.shorts;
			case ArticleType.socks:
				return inOutfit.socks;
			case ArticleType.shoes:
				return inOutfit.shoes;
			case ArticleType.hair:
				return inOutfit.hair;
			case ArticleType.skin:
				return inOutfit.skin;
			case ArticleType.face:
				return inOutfit.Face;
			case ArticleType.ball:
				return inOutfit.Ball;
		}
		return null;
	}

	/// <summary>
	/// Takes off every worn article; the next outfit starts from bare slots.
	/// </summary>
	public void UnloadCurrentOutFit()
	{
		foreach (ArticleType type in mLoadOrder)
		{
			AbstractArticle article = this[type];
			if (article != null)
			{
				Run(article.Remove);
			}
		}
		mArticles.Clear();
	}

	/// <summary>
	/// Puts the saved article back in every dirty slot (a preview that was not bought or kept).
	/// </summary>
	public void RestoreOldParts()
	{
		OutfitData saved = new OutfitData();
		saved.shirt = pShirtDirty ? GetSavedArticle(ArticleType.shirt) as Shirt : null;
		saved.shorts = pShortsDirty ? GetSavedArticle(ArticleType.shorts) as Shorts : null;
		saved.socks = pSocksDirty ? GetSavedArticle(ArticleType.socks) as Socks : null;
		saved.shoes = pShoesDirty ? GetSavedArticle(ArticleType.shoes) as Shoes : null;
		saved.hair = pHairDirty ? GetSavedArticle(ArticleType.hair) as Hair : null;
		saved.skin = pSkinDirty ? GetSavedArticle(ArticleType.skin) as Skin : null;
		saved.Ball = pBallDirty ? GetSavedArticle(ArticleType.ball) as BallData : null;
		pShirtDirty = pShortsDirty = pSocksDirty = pShoesDirty = pHairDirty = pSkinDirty = pBallDirty = false;
		LoadQueuedOutfit(saved, null);
	}

	#endregion
}
