using System;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// An article worn on one of the Mannequin's skinned renderers (shirt, shorts, socks, shoes, skin).
/// </summary>
[Serializable]
public abstract class ClothingArticle : AbstractArticle
{
	protected ClothingArticle() : base(string.Empty)
	{
	}

	protected ClothingArticle(string inName) : base(inName)
	{
	}

	/// <summary>
	/// The renderer this article last dressed.
	/// </summary>
	[JsonIgnore]
	public SkinnedMeshRenderer modifiedComponent { get; set; }

	[JsonIgnore]
	public bool isLoaded { get; set; }

	/// <summary>
	/// The bone root of the player model, for articles that bind a model to its bones.
	/// </summary>
	[JsonIgnore]
	public Transform mannequinRoot
	{
		get
		{
			Mannequin mannequin = Mannequin.Instance;
			return mannequin != null ? mannequin.mannequinRoot : null;
		}
	}

	public SkinnedMeshRenderer GetSkinnedMeshRenderer()
	{
		return modifiedComponent;
	}
}
