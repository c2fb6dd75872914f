using System;
using Newtonsoft.Json;

/// <summary>
/// One item of the avatar catalogue (shirt, hair, ball...). The data fields are what the catalogue
/// asset holds; Apply/Load/Unload put the item on or take it off the Mannequin.
/// </summary>
[Serializable]
public abstract class AbstractArticle
{
	public enum Gender
	{
		Male,
		Female,
		Unisex,
		Generic
	}

	/// <summary>
	/// Bundle holding the items that ship with the app (isShippedWithApp), instead of the per-type bundle.
	/// </summary>
	public static string mDefaultAvatarItemsBundle = "defaultavataritems.unity3d/";

	public string ID = string.Empty;
	public string name = string.Empty;
	public string info = string.Empty;
	public string _RarityType = "Common";
	public Gender _Gender = Gender.Generic;
	public CurrencyType _CurrencyType = CurrencyType.SoftCurrency;
	public int cost;
	public bool locked;
	public bool isSale;
	public bool purchaseable = true;
	public bool isShippedWithApp;
	public bool outfitItem;
	public bool storeLockOverride;
	public bool defaultItem;

	protected AbstractArticle() : this(string.Empty)
	{
	}

	protected AbstractArticle(string inName)
	{
		name = inName ?? string.Empty;
	}

	[JsonIgnore]
	public abstract ArticleType type { get; }

	public virtual void Apply()
	{
	}

	public virtual void Load()
	{
	}

	public virtual void Unload()
	{
	}

	public virtual void Remove()
	{
		Unload();
	}

	/// <summary>
	/// Lets callers test an article as a condition, as they test engine objects.
	/// </summary>
	public static implicit operator bool(AbstractArticle inArticle)
	{
		return !ReferenceEquals(inArticle, null);
	}

	public override string ToString()
	{
		return type + " " + ID;
	}
}
