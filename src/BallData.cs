using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SelneRa;
using UnityEngine;

/// <summary>
/// A ball of the catalogue: its kick stats, the cards needed to unlock it and the prices of round
/// packs. Applying it puts its material on the Mannequin's ball.
/// </summary>
[Serializable]
public class BallData : AbstractArticle
{
	[Serializable]
	public class CostDetails
	{
		[Serializable]
		public class Details
		{
			public int _Rounds;
			public int _Cost;
			public CurrencyType _CurrencyType = CurrencyType.SoftCurrency;
		}

		public List<Details> _Details = new List<Details>();
	}

	public int _CurlAmount;
	public int _SpeedFactor;
	public int _Accuracy;
	public int _RequiredCards;
	/// <summary>
	/// Rounds granted when the ball unlocks; below 0 means unlimited use.
	/// </summary>
	public int _DefaultNumberOfRoundsOnUnlock;
	public CostDetails _CostDetails = new CostDetails();

	[NonSerialized]
	private Material mMaterial;
	[NonSerialized]
	private bool mLoadedBall;

	public BallData() : base(string.Empty)
	{
	}

	public override ArticleType type
	{
		get { return ArticleType.ball; }
	}

	[JsonIgnore]
	public bool pLoadedBall
	{
		get { return mLoadedBall; }
	}

	public override void Apply()
	{
		Load();
	}

	public override void Load()
	{
		mLoadedBall = false;
		ResourceManager.Load(ArticleCatalogue.GetBundleNameByArticleType(ArticleType.ball, ID) + ID, OnBallLoaded, ResourceManager.ResourceType.Object, null, true, false);
	}

	private void OnBallLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
	{
		if (inEvent == ResourceEvent.COMPLETE)
		{
			mMaterial = AssetBundleShaderFix.FixShader(inObject as Material);
			Mannequin mannequin = Mannequin.Instance;
			if (mMaterial != null && mannequin != null && mannequin.ballRenderer != null)
			{
				mannequin.ballRenderer.materials = new Material[] { mMaterial };
			}
		}
		else
		{
			CGDebug.LogWarning("Failed to load ball at path " + inURL);
		}
		mLoadedBall = true;
	}

	public override void Unload()
	{
		mMaterial = null;
		mLoadedBall = false;
	}
}
