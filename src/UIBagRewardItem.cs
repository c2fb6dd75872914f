/*
 * Base for one reward entry inside an opened bag. It holds the consumable and ball-card child
 * views and hides both on Awake. The Update methods forward a reward and its size settings to
 * whichever child view is given. Subclasses override the empty virtual hooks to load icons and
 * apply sizes.
 */
using SelneRa.SoccerHeroes.Gameplay.Bag;
using SelneRa.SoccerHeroes.UI.Bag;
using static SelneRa.SoccerHeroes.XML.Bag.Rewards;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIBagRewardItem : MonoBehaviour
{
	public UiBagConsumableItem _ConsumableItems;
	public UiBagBallsRewardItem _BallRewardItems;

	public Texture2D _EnergyIconTexture;

	public const string _CashIconPath = "storeicons.unity3d/CashMini";
	public const string _GoldIconPath = "storeicons.unity3d/GoldPack1";

	public float _FinishTicksInSeconds = 2.5f;

	protected virtual void Awake()
	{
		if (_ConsumableItems != null)
			_ConsumableItems.gameObject.SetActive(false);
		if (_BallRewardItems != null)
			_BallRewardItems.gameObject.SetActive(false);
	}

	protected virtual void LoadItemIconTexture(UITexture inTexture, AbstractArticle inArticle)
	{}

	protected virtual void ApplySizeSettingsFor(RewardItemsSizeInfo.SizeInfo inSizeInfo)
	{ }

	protected virtual void LoadItemIconTexture(Item.Type inType, UITexture inTexture, AbstractArticle inArticle = null)
	{ }

	public void UpdateConsumableRewardItem(BagManager.Reward inReward, List<RewardItemsSizeInfo.SizeInfo> inSizeInfo, UiBagConsumableItem inConsumableInfo)
	{
		inConsumableInfo._EnergyIconTexture = this._EnergyIconTexture;
		inConsumableInfo.UpdateConsumeableVisuals(inReward, inSizeInfo);
	}

	public void UpdateBallCardRewardItem(BagManager.Reward inReward, List<RewardItemsSizeInfo.SizeInfo> inSizeInfo, UiBagBallsRewardItem inBallRewardInfo, int inDuplicateItemQuantity = 0)
	{
		inBallRewardInfo.UpdateBallRewardVisuals(inReward, inSizeInfo, inDuplicateItemQuantity);
	}

	/// <summary>
	/// After 0.3 s, counts up by inFinalTick at inFinalTick / _FinishTicksInSeconds per second.
	/// From 10 with 50 and 2.5 s, that is 20 per second, reaching 60 in about 2.5 s. The clamp's
	/// lower bound equals the value, so it only caps the label at the total.
	/// </summary>
	IEnumerator UpdateItemCountByTicks(BagManager.Reward inReward, float inCurrentTick, float inFinalTick)
	{
		yield return new WaitForSeconds(0.3f);
		float total = inCurrentTick + inFinalTick;
		while (inCurrentTick < total)
		{
			inCurrentTick += (inFinalTick / _FinishTicksInSeconds) * Time.deltaTime;
			_BallRewardItems._ItemStatus.text = ((int)Mathf.Clamp(inCurrentTick, inCurrentTick, total)).ToString();
			yield return null;
		}
	}

	public string GetFormattedTitle(Item.Type inType)
	{
		string title = string.Empty;
		// Only BallCard has a title; every other type yields an empty string.
		if (inType == Item.Type.BallCard)
			title = "Ball Card";

		return title;
	}
}
