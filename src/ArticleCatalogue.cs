using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SelneRa;
using UnityEngine;

/// <summary>
/// Every avatar article, one list per type, shipped as a ScriptableObject in catalogue.unity3d.
/// LoadCatalogues reads that bundle into LockerRoomLogic.articleCat and LockerRoomLogic.outfitCat.
/// </summary>
public class ArticleCatalogue : ReadOnlyScriptableObject<ArticleCatalogue>
{
	public List<Shirt> shirts = new List<Shirt>();
	public List<Shorts> shorts = new List<Shorts>();
	public List<Socks> socks = new List<Socks>();
	public List<Shoes> shoes = new List<Shoes>();
	public List<Hair> hair = new List<Hair>();
	public List<Skin> skins = new List<Skin>();
	public List<Face> facialStyles = new List<Face>();
	public List<BallData> balls = new List<BallData>();

	private static bool mIsReady = false;

	/// <summary>
	/// True once the catalogue bundle has been read (whether or not it held the catalogues).
	/// </summary>
	public static bool pIsReady
	{
		get { return mIsReady; }
	}

	[JsonIgnore]
	public override ArticleCatalogue ReadOnlyCopy
	{
		get { return base.ReadOnlyCopy; }
	}

	/// <summary>
	/// The articles of one type, in catalogue order.
	/// </summary>
	public AbstractArticle[] this[ArticleType inType]
	{
		get
		{
			switch (inType)
			{
				case ArticleType.shirt:
					return shirts.ToArray();
				case ArticleType.shorts:
					return shorts.ToArray();
				case ArticleType.socks:
					return socks.ToArray();
				case ArticleType.shoes:
					return shoes.ToArray();
				case ArticleType.hair:
					return hair.ToArray();
				case ArticleType.skin:
					return skins.ToArray();
				case ArticleType.face:
					return facialStyles.ToArray();
				case ArticleType.ball:
					return balls.ToArray();
			}
			return new AbstractArticle[0];
		}
	}

	public AbstractArticle GetArticle(ArticleType inType, string inID)
	{
		if (string.IsNullOrEmpty(inID))
		{
			return null;
		}
		return Array.Find(this[inType], article => article != null && article.ID == inID);
	}

	/// <summary>
	/// Index of the type's default article (the first one marked defaultItem), 0 when none is marked.
	/// </summary>
	public int GetDefaultItem(ArticleType inType)
	{
		int index = Array.FindIndex(this[inType], article => article != null && article.defaultItem);
		return index < 0 ? 0 : index;
	}

	public static void LoadCatalogues(string inBundleName)
	{
		ResourceManager.Load(inBundleName, OnCatalogueBundleLoaded, ResourceManager.ResourceType.AssetBundle, null, true, true);
	}

	private static void OnCatalogueBundleLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
	{
		AssetBundle bundle = inObject as AssetBundle;
		if (inEvent == ResourceEvent.COMPLETE && bundle != null)
		{
			ArticleCatalogue[] articles = bundle.LoadAllAssets<ArticleCatalogue>();
			OutfitCatalogue[] outfits = bundle.LoadAllAssets<OutfitCatalogue>();
			if (articles.Length > 0)
			{
				LockerRoomLogic.articleCat = articles[0];
				// Built now, before any article is worn, so the copy holds catalogue data only.
				articles[0].RefreshReadOnlyObject();
			}
			if (outfits.Length > 0)
			{
				LockerRoomLogic.outfitCat = outfits[0];
			}
		}

		if (LockerRoomLogic.articleCat == null || LockerRoomLogic.outfitCat == null)
		{
			CGDebug.LogError("ArticleCatalogue: " + inURL + " holds no article or outfit catalogue", CGDebug.Mask.None, CGDebug.Priority.High);
		}
		mIsReady = true;
	}

	/// <summary>
	/// The bundle prefix the article's asset loads from, e.g. "shirt.unity3d/", or the shipped-items bundle.
	/// </summary>
	public static string GetBundleNameByArticleType(ArticleType inType, string inID)
	{
		if (IsShippedWithApp(inID, inType))
		{
			return AbstractArticle.mDefaultAvatarItemsBundle;
		}
		return inType.ToString() + ResourceManager.BUNDLE_EXTENSION + "/";
	}

	public static bool IsShippedWithApp(string inID, ArticleType inType)
	{
		if (LockerRoomLogic.articleCat == null)
		{
			return false;
		}
		AbstractArticle article = LockerRoomLogic.articleCat.GetArticle(inType, inID);
		return article != null && article.isShippedWithApp;
	}
}
