/*
 * resolves clothing articles from the shared locker-room catalogue (LockerRoomLogic.articleCat) by
 * id, type and gender, and falls back to a type's default article when nothing matches. gender
 * matching works on ids: GetFormattedKey rewrites an id into the requested gender's form,
 * FindArticleForGender looks that id up in a typed list, and TryResolveArticle or
 * ResolveOutfitArticle then choose between the match, the default and the original article. the
 * other static helpers use the same catalogue to build random avatar sets, asset-bundle paths and
 * lists of force-unlocked items. the component itself only guards against a second instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelneRa;
using UnityEngine;

public class CatalogueManager : Singleton<CatalogueManager>
{
	public VaultCatalogue vaultCatalogue;

	/// <summary>
	/// the first instance registers itself as the singleton; any later copy destroys its whole
	/// GameObject, so only one stays alive.
	/// </summary>
	private void Awake()
	{
		if (!Singleton<CatalogueManager>.HasInstance())
		{
			RegisterSingleton(this);
		}
		else
		{
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// adds or strips the female prefix of an article id so that it matches the requested gender.
	/// unisex articles keep their id.
	/// </summary>
	private static string GetFormattedKey(string ID, string gender)
	{
		// an id that is not found in the catalogue is treated as gendered (Male), not unisex, so
		// its prefix still gets rewritten.
		AbstractArticle article = GetArticleByID(ID);
		AbstractArticle.Gender articleGender = AbstractArticle.Gender.Male;
		if (article != null)
		{
			articleGender = article._Gender;
		}

		if (articleGender == AbstractArticle.Gender.Unisex)
		{
			return ID;
		}

		// e.g. ("Female_hairDapper", "Male") becomes "hairDapper", and ("hairDapper", "Female")
		// becomes "Female_hairDapper"; ids already in the right form pass through unchanged.
		string femalePrefix = "Female_";
		if (gender == "Male" && ID.StartsWith(femalePrefix))
		{
			ID = ID.Replace(femalePrefix, string.Empty);
		}
		else if (gender == "Female" && !ID.StartsWith(femalePrefix))
		{
			// only the exact string "Female" adds the prefix; any other gender value leaves an
			// unprefixed id as it is.
			ID = gender + "_" + ID;
		}

		return ID;
	}

	/// <summary>
	/// an article matches when its id equals the formatted id and either its gender name equals the
	/// gender string or it is unisex; the first such article is returned, or null.
	/// </summary>
	private static T FindArticleForGender<T>(List<T> articles, string formattedId, string gender) where T : AbstractArticle
	{
		return articles.Find(article => (article._Gender.ToString() == gender || article._Gender == AbstractArticle.Gender.Unisex) && article.ID == formattedId);
	}

	/// <summary>
	/// returns true when resolved should be used: either no gendered match exists, so resolved
	/// becomes the type's default, or the match has a different id than the one asked for. false
	/// means the requested id is already right for the gender, and the caller looks it up itself.
	/// </summary>
	private static bool TryResolveArticle<T>(List<T> articles, ArticleType type, string id, string formattedId, string gender, out AbstractArticle resolved) where T : AbstractArticle
	{
		T match = FindArticleForGender(articles, formattedId, gender);
		if (match == null)
		{
			// the as T cast gives null if the default article is not of type T.
			resolved = GetDefaultArticleByType(type) as T;
			return true;
		}

		resolved = match;
		return match.ID != id;
	}

	/// <summary>
	/// makes the same choice as TryResolveArticle, but for an article object already in an outfit:
	/// keep current when the match has the same id, return the match when the id differs, or return
	/// the default when nothing fits.
	/// </summary>
	private static T ResolveOutfitArticle<T>(List<T> articles, ArticleType type, T current, string gender) where T : AbstractArticle
	{
		string formattedId = GetFormattedKey(current.ID, gender);
		T match = FindArticleForGender(articles, formattedId, gender);
		if (match == null)
		{
			return GetDefaultArticleByType(type) as T;
		}

		return match.ID != current.ID ? match : current;
	}

	/// <summary>
	/// a missing gender counts as Male. types with no case in the switch, such as ball or skin,
	/// leave isResolved false, so the article is found by its raw id through GetArticleByID.
	/// </summary>
	private static AbstractArticle GetResolveArticle(ArticleType inType, string id, string inGender)
	{
		string gender = "Male";
		if (!string.IsNullOrEmpty(inGender))
		{
			gender = inGender;
		}

		string currentId = GetFormattedKey(id, gender);

		AbstractArticle resolved = null;
		bool isResolved = false;

		switch (inType)
		{
			case ArticleType.hair:
				isResolved = TryResolveArticle(LockerRoomLogic.articleCat.hair, inType, id, currentId, gender, out resolved);
				break;
			case ArticleType.shirt:
				isResolved = TryResolveArticle(LockerRoomLogic.articleCat.shirts, inType, id, currentId, gender, out resolved);
				break;
			case ArticleType.shorts:
				isResolved = TryResolveArticle(LockerRoomLogic.articleCat.shorts, inType, id, currentId, gender, out resolved);
				break;
			case ArticleType.socks:
				isResolved = TryResolveArticle(LockerRoomLogic.articleCat.socks, inType, id, currentId, gender, out resolved);
				break;
			case ArticleType.shoes:
				isResolved = TryResolveArticle(LockerRoomLogic.articleCat.shoes, inType, id, currentId, gender, out resolved);
				break;
			case ArticleType.face:
				isResolved = TryResolveArticle(LockerRoomLogic.articleCat.facialStyles, inType, id, currentId, gender, out resolved);
				break;
		}

		return isResolved ? resolved : GetArticleByID(id);
	}

	/// <summary>
	/// a null or empty id returns the type's default article instead of doing a lookup.
	/// </summary>
	public static AbstractArticle GetArticleByID(ArticleType type, string articleID)
	{
		if (string.IsNullOrEmpty(articleID))
		{
			return GetDefaultArticleByType(type);
		}

		return LockerRoomLogic.articleCat.ReadOnlyCopy.GetArticle(type, articleID);
	}

	/// <summary>
	/// tries every ArticleType in enum order and returns the first hit, or null. because the typed
	/// overload returns a default for an empty id, an empty idString yields the default of
	/// whichever type comes first in the enum.
	/// </summary>
	public static AbstractArticle GetArticleByID(string idString)
	{
		foreach (ArticleType type in Enum.GetValues(typeof(ArticleType)))
		{
			AbstractArticle article = GetArticleByID(type, idString);
			if (article != null)
			{
				return article;
			}
		}

		return null;
	}

	public static AbstractArticle GetResolvedArticle(ArticleType inType, string id, string inGender)
	{
		return GetResolveArticle(inType, id, inGender);
	}

	/// <summary>
	/// swaps every article of the outfit for the variant matching the outfit's gender, or the default article if none exists.
	/// </summary>
	public static OutfitData GetResolveOutfit(OutfitData inOutfitdata)
	{
		if (inOutfitdata == null)
		{
			return null;
		}

		// the outfit object is changed in place and the same instance is returned; a missing
		// outfit gender counts as Male.
		string gender = "Male";
		if (!string.IsNullOrEmpty(inOutfitdata._Gender))
		{
			gender = inOutfitdata._Gender;
		}

		inOutfitdata.hair = ResolveOutfitArticle(LockerRoomLogic.articleCat.hair, ArticleType.hair, inOutfitdata.hair, gender);
		inOutfitdata.shirt = ResolveOutfitArticle(LockerRoomLogic.articleCat.shirts, ArticleType.shirt, inOutfitdata.shirt, gender);
		inOutfitdata.shorts = ResolveOutfitArticle(LockerRoomLogic.articleCat.shorts, ArticleType.shorts, inOutfitdata.shorts, gender);
		inOutfitdata.socks = ResolveOutfitArticle(LockerRoomLogic.articleCat.socks, ArticleType.socks, inOutfitdata.socks, gender);
		inOutfitdata.shoes = ResolveOutfitArticle(LockerRoomLogic.articleCat.shoes, ArticleType.shoes, inOutfitdata.shoes, gender);
		inOutfitdata.Face = ResolveOutfitArticle(LockerRoomLogic.articleCat.facialStyles, ArticleType.face, inOutfitdata.Face, gender);

		return inOutfitdata;
	}

	/// <summary>
	/// GetDefaultItem gives an index into that type's list in the read-only copy, so the index must
	/// lie within that list.
	/// </summary>
	public static AbstractArticle GetDefaultArticleByType(ArticleType type)
	{
		int defaultIndex = LockerRoomLogic.articleCat.GetDefaultItem(type);
		CGDebug.Log("Loading default item with index " + defaultIndex, CGDebug.Mask.None, CGDebug.Priority.Low);
		return LockerRoomLogic.articleCat.ReadOnlyCopy[type][defaultIndex];
	}

	/// <summary>
	/// picks one shipped, non-excluded shirt at random (the int Random.Range leaves out the upper
	/// bound). matching shorts, socks and shoes ids come from replacing "Shirt" in its id, so an id
	/// such as "ShirtHome" gives "ShortsHome". at least one shirt must qualify, because the list is
	/// indexed directly. hair is fixed per gender.
	/// </summary>
	public static List<string> GetRandomAvatarSet(bool isMale, params string[] excludeSets)
	{
		List<string> excludeList = new List<string>(excludeSets);
		List<Shirt> candidates = LockerRoomLogic.articleCat.shirts.FindAll(shirt => shirt.isShippedWithApp && !excludeList.Contains(shirt.ID));

		string shirtId = candidates[UnityEngine.Random.Range(0, candidates.Count)].ID;

		List<string> avatarSet = new List<string>();
		avatarSet.Add(shirtId);
		avatarSet.Add(shirtId.Replace("Shirt", "Shorts"));
		avatarSet.Add(shirtId.Replace("Shirt", "Socks"));
		avatarSet.Add(shirtId.Replace("Shirt", "Shoes"));
		avatarSet.Add(isMale ? "hairDapper" : "Female_hairDapper");

		return avatarSet;
	}

	/// <summary>
	/// assets with a WC_ prefix go to the flags bundle under their second underscore-separated
	/// part, whatever the type, e.g. "WC_ABC_icon" maps to "lockerroomflags.unity3d/ABC". other
	/// assets get a per-type icon bundle prefix; a type with no case leaves the prefix null, so the
	/// bare asset name is returned.
	/// </summary>
	public static string GetBundleNameByType(ArticleType type, string assetName)
	{
		if (assetName.StartsWith("WC_"))
		{
			string[] parts = assetName.Split('_');
			return "lockerroomflags.unity3d/" + parts[1];
		}

		string bundlePrefix = null;
		switch (type)
		{
			case ArticleType.shirt:
				bundlePrefix = "shirticons.unity3d/";
				break;
			case ArticleType.shorts:
				bundlePrefix = "shortsicons.unity3d/";
				break;
			case ArticleType.shoes:
				bundlePrefix = "shoesicons.unity3d/";
				break;
			case ArticleType.socks:
				bundlePrefix = "socksicons.unity3d/";
				break;
			case ArticleType.hair:
				bundlePrefix = "hairicons.unity3d/";
				break;
			case ArticleType.ball:
				bundlePrefix = "ballicons.unity3d/";
				break;
			case ArticleType.skin:
				bundlePrefix = "skinicons.unity3d/";
				break;
			case ArticleType.face:
				bundlePrefix = "faceicons.unity3d/";
				break;
		}

		return bundlePrefix + assetName;
	}

	/// <summary>
	/// appends the matching items of a typed list to a shared result list, so one list can collect
	/// several article types.
	/// </summary>
	private static void AddMatchingArticles<T>(List<T> source, Predicate<T> match, List<AbstractArticle> result) where T : AbstractArticle
	{
		foreach (T article in source)
		{
			if (match(article))
			{
				result.Add(article);
			}
		}
	}

	/// <summary>
	/// collects articles with storeLockOverride set from every catalogue list; balls also count
	/// when they need zero cards. a missing catalogue gives an empty list.
	/// </summary>
	public static List<AbstractArticle> GetForceUnlockedItems()
	{
		List<AbstractArticle> forceUnlockedItems = new List<AbstractArticle>();

		if (LockerRoomLogic.articleCat != null)
		{
			AddMatchingArticles(LockerRoomLogic.articleCat.shirts, s => s != null && s.storeLockOverride, forceUnlockedItems);
			AddMatchingArticles(LockerRoomLogic.articleCat.socks, s => s != null && s.storeLockOverride, forceUnlockedItems);
			AddMatchingArticles(LockerRoomLogic.articleCat.shoes, s => s != null && s.storeLockOverride, forceUnlockedItems);
			AddMatchingArticles(LockerRoomLogic.articleCat.shorts, s => s != null && s.storeLockOverride, forceUnlockedItems);
			AddMatchingArticles(LockerRoomLogic.articleCat.hair, s => s != null && s.storeLockOverride, forceUnlockedItems);
			AddMatchingArticles(LockerRoomLogic.articleCat.skins, s => s != null && s.storeLockOverride, forceUnlockedItems);
			AddMatchingArticles(LockerRoomLogic.articleCat.balls, s => s != null && (s.storeLockOverride || s._RequiredCards == 0), forceUnlockedItems);
			AddMatchingArticles(LockerRoomLogic.articleCat.facialStyles, s => s != null && s.storeLockOverride, forceUnlockedItems);
		}

		return forceUnlockedItems;
	}

	/// <summary>
	/// uses the same filters for one type, except that balls here also include those flagged
	/// defaultItem, which the all-types overload does not check. a type with no case returns an
	/// empty list.
	/// </summary>
	public static List<AbstractArticle> GetForceUnlockedItems(ArticleType type)
	{
		List<AbstractArticle> forceUnlockedItems = new List<AbstractArticle>();

		if (LockerRoomLogic.articleCat != null)
		{
			switch (type)
			{
				case ArticleType.shirt:
					AddMatchingArticles(LockerRoomLogic.articleCat.shirts, s => s != null && s.storeLockOverride, forceUnlockedItems);
					break;
				case ArticleType.socks:
					AddMatchingArticles(LockerRoomLogic.articleCat.socks, s => s != null && s.storeLockOverride, forceUnlockedItems);
					break;
				case ArticleType.shoes:
					AddMatchingArticles(LockerRoomLogic.articleCat.shoes, s => s != null && s.storeLockOverride, forceUnlockedItems);
					break;
				case ArticleType.shorts:
					AddMatchingArticles(LockerRoomLogic.articleCat.shorts, s => s != null && s.storeLockOverride, forceUnlockedItems);
					break;
				case ArticleType.hair:
					AddMatchingArticles(LockerRoomLogic.articleCat.hair, s => s != null && s.storeLockOverride, forceUnlockedItems);
					break;
				case ArticleType.skin:
					AddMatchingArticles(LockerRoomLogic.articleCat.skins, s => s != null && s.storeLockOverride, forceUnlockedItems);
					break;
				case ArticleType.ball:
					AddMatchingArticles(LockerRoomLogic.articleCat.balls, s => s != null && (s.defaultItem || s.storeLockOverride || s._RequiredCards == 0), forceUnlockedItems);
					break;
				case ArticleType.face:
					AddMatchingArticles(LockerRoomLogic.articleCat.facialStyles, s => s != null && s.storeLockOverride, forceUnlockedItems);
					break;
			}
		}

		return forceUnlockedItems;
	}

	/// <summary>
	/// copies the catalogue list for the type into a new list of the base article type.
	/// </summary>
	public static List<AbstractArticle> GetArticleList(ArticleType type)
	{
		return LockerRoomLogic.articleCat[type].ToList<AbstractArticle>();
	}
}
