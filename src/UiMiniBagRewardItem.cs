/*
 * Compact reward entry with a sprite, a texture and a count label. Avatar icons load
 * asynchronously from the article's bundle, and the target UITexture is handed back through the
 * load's user data. The texture can be resized from a size entry.
 */
using SelneRa.SoccerHeroes.Gameplay.Bag;
using SelneRa.SoccerHeroes.UI.Bag;
using static SelneRa.SoccerHeroes.XML.Bag.Rewards;
using System.Collections.Generic;
using UnityEngine;
using SelneRa;

public class UiMiniBagRewardItem : MonoBehaviour
{
	public UISprite _MiniItemRewardSprite;
	public UITexture _MiniItemRewardTexture;
	public UILabel _NumberOfRewardItems;
	public Texture2D _EnergyIconTexture;

	public void UpdateMiniRewardItem(BagManager.Reward inReward, List<RewardItemsSizeInfo.SizeInfo> inSizeInfo)
	{
	}

	private void LoadItemIconTexture(AbstractArticle inArticle, UITexture inTexture)
	{
		ResourceManager.Load(
			CatalogueManager.GetBundleNameByType(inArticle.type, inArticle.ID),
			OnAvatarIconTextureLoaded,
			ResourceManager.ResourceType.Object,
			inTexture);
	}

	private void OnAvatarIconTextureLoaded(ResourceEvent inEvent, string inUrl, System.Object inObject, System.Object inUserData)
	{
		if (inEvent == ResourceEvent.COMPLETE)
		{
			UITexture texture = inUserData as UITexture;
			texture.mainTexture = inObject as Texture2D;
		}
		else if (inEvent == ResourceEvent.FAILED)
		{
			CGDebug.LogError("[UiMiniBagRewardItem] -> Failed to apply avatar texture for " + inUrl);
		}
	}

	private void ApplySizeInfoForTextures(RewardItemsSizeInfo.SizeInfo inSizeInfo)
	{
		// The current aspect setting is saved so it can be restored after resizing.
		UIWidget.AspectRatioSource aspectRatioSource = _MiniItemRewardTexture.keepAspectRatio;

		// Have to create this for resizing texutres
		_MiniItemRewardTexture.keepAspectRatio = UIWidget.AspectRatioSource.Free;
		// With the aspect lock set to Free, width and height are applied exactly as given, and the
		// entry's aspect ratio is stored before the lock is restored.
		_MiniItemRewardTexture.width = (int)inSizeInfo._Size.x;
		_MiniItemRewardTexture.height = (int)inSizeInfo._Size.y;
		_MiniItemRewardTexture.aspectRatio = inSizeInfo._AspectRatio;
		_MiniItemRewardTexture.keepAspectRatio = aspectRatioSource;
	}
}
