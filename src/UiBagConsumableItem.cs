/*
 * Shows one consumable or avatar-item reward from a bag. UpdateConsumeableVisuals resets every
 * widget, then fills in either an avatar item, with a Use Now button that equips it, or a quantity
 * reward: cash, gold, energy or a booster. Icons load asynchronously into the target UITexture,
 * which is passed as load user data. The widget is resized from the size entry that matches the
 * reward's category.
 */
using SelneRa;
using SelneRa.Gameplay.Achievements;
using SelneRa.SoccerHeroes.Gameplay.Bag;
using SelneRa.SoccerHeroes.Gameplay.Booster;
using SelneRa.SoccerHeroes.Gameplay.MedalSystem;
using SelneRa.SoccerHeroes.ItemsHistory;
using SelneRa.SoccerHeroes.UI.Bag;
using static SelneRa.SoccerHeroes.XML.Bag.Rewards;
using System.Collections.Generic;
using UnityEngine;

public class UiBagConsumableItem : UIBagRewardItem
{
	public UILabel _Title;
	public UILabel _ItemName;
	public UITexture _ItemTexture;
	public UISprite _ItemSprite;
	public UITexture _ItemRewardedTexture;
	public UISprite _ItemRewardedSprite;
	public UILabel _ItemRewarded;
	public UILabel _ItemRarity;
	public UIButton _UseNowButton;
	public Anim3D _BannerAnim;
	public Anim3D _TemplateAnim;

	/// <summary>
	/// Kept so PostUpdateUseNowButtonStatus can later recheck this reward.
	/// </summary>
	private BagManager.Reward mCurrentReward;
	
	public void UpdateConsumeableVisuals(BagManager.Reward inReward, List<RewardItemsSizeInfo.SizeInfo> inSizeInfo)
	{
		mCurrentReward = inReward;

		bool isBooster = inReward.Type == Item.Type.Booster;
		// Boosters draw from a sprite atlas and everything else uses a texture, so exactly one of
		// the two icon widgets is active.
		_ItemSprite.gameObject.SetActive(isBooster);
		_ItemName.gameObject.SetActive(false);
		_ItemTexture.gameObject.SetActive(!isBooster);
		_ItemRewarded.gameObject.SetActive(false);
		_ItemRarity.gameObject.SetActive(false);
		_ItemRewardedTexture.gameObject.SetActive(false);
		_ItemRewardedSprite.gameObject.SetActive(false);
		_UseNowButton.gameObject.SetActive(false);

		if (inReward.Type == Item.Type.AvatarItem)
		{
			// Apply visuals.
			AbstractArticle avatar_item = CatalogueManager.GetArticleByID(inReward.ID);
			// Ball articles get no icon, rarity or name here, but still get the Use Now button.
			if (avatar_item.type != ArticleType.ball)
				ApplyVisualsForAvatarItems(avatar_item, inReward);

			_UseNowButton.gameObject.SetActive(true);
			// The handler replaces any earlier one on each call and is cleared once clicked, so a
			// reused item only acts on its current avatar reward.
			UIEventListener.Get(_UseNowButton.gameObject).onClick = (go) =>
			{
				OnUseNowClick(avatar_item);
			};

			// Size entries match the article type by name, ignoring case; rewards that are not
			// avatar items use the "none" entry below.
			ApplySizeSettingsFor(inSizeInfo.Find(s => s._Type.ToString().ToLower() == avatar_item.type.ToString().ToLower()));
		}
		else
		{
			// Apply visuals.
			_ItemRewarded.gameObject.SetActive(true);
			_Title.text = inReward.Type.ToString().ToUpper();
			_ItemRewarded.text = inReward.Quantity.ToString();
			_ItemName.gameObject.SetActive(true);
			_ItemName.text = inReward.Type.ToString().ToUpper();

			// Apply usual visuals.
			if (inReward.Type == Item.Type.Cash || inReward.Type == Item.Type.Gold)
			{
				_ItemRewardedSprite.gameObject.SetActive(true);
				_ItemRewardedSprite.spriteName = inReward.Type == Item.Type.Cash ? "CashIcon" : "CoinIcon 1";
				LoadItemIconTexture(inReward.Type, _ItemTexture);
			}
			else if (inReward.Type == Item.Type.Energy)
			{
				_ItemRewardedTexture.gameObject.SetActive(true);
				_ItemRewardedTexture.mainTexture = _ItemTexture.mainTexture = _EnergyIconTexture;
			}
			else if (inReward.Type == Item.Type.Booster)
			{
				_ItemName.gameObject.SetActive(true);
				_ItemRewardedSprite.gameObject.SetActive(true);
				_ItemName.text = Localization.Get(BoosterManager.GetPowerupTypeByID(inReward.ID).ToString()).ToUpper();
				// A booster's reward ID is used directly as its sprite name.
				_ItemRewardedSprite.spriteName = _ItemSprite.spriteName = inReward.ID;
			}
			
			ApplySizeSettingsFor(inSizeInfo.Find(s => s._Type == RewardItemsSizeInfo.SizeInfo.CategoryType.none));
		}
	}

	public void PostUpdateUseNowButtonStatus()
	{
		if (mCurrentReward.Type == Item.Type.AvatarItem)
		{
			AbstractArticle avatar_item = CatalogueManager.GetArticleByID(mCurrentReward.ID);
			AbstractArticle equippedItem = Singleton<Mannequin>.Instance[avatar_item.type];

			// The button reappears only when the slot for this item's type holds a different
			// article.
			if(equippedItem.ID != mCurrentReward.ID)
			{
				_UseNowButton.gameObject.SetActive(true);
			}
		}
	}
	
	// Use now to quip the item.
	private void OnUseNowClick(AbstractArticle inArticle)
	{
		// Removing the handler first stops a second tap from equipping and saving again.
		UIEventListener.Get(_UseNowButton.gameObject).onClick = null;

		// Remove item from banner history.
		CGItemsHistoryManager.RemoveItem(inArticle.ID);

		_UseNowButton.gameObject.SetActive(false);
		Singleton<Mannequin>.Instance[inArticle.type] = inArticle;
		UserData.pInstance.SavePlayerCustomizationByType(inArticle.type, inArticle.ID);
		CGAchievementManager.SetAchievement(AchievementType.CustomizeAvatar, 1);
	}

	private void ApplyVisualsForAvatarItems(AbstractArticle inArticle, BagManager.Reward inReward)
	{
		LoadItemIconTexture(inReward.Type, _ItemTexture, inArticle);
		_ItemName.gameObject.SetActive(true);
		_ItemRarity.gameObject.SetActive(true);
		_ItemRarity.text =  inArticle._RarityType.ToUpper();
		// The article name is used only when the reward has an ID; otherwise the reward type name
		// is shown.
		_ItemName.text = !string.IsNullOrEmpty(inReward.ID) ? inArticle.name.ToUpper() : inReward.Type.ToString();
		_Title.text = inArticle.type.ToString().ToUpper();
	}

	protected override void ApplySizeSettingsFor(RewardItemsSizeInfo.SizeInfo inSizeInfo)
	{
		UIWidget.AspectRatioSource aspectRatioSource = _ItemTexture.keepAspectRatio;
		// The aspect lock is set to Free so width and height apply independently, then the saved
		// setting is restored.
		_ItemTexture.keepAspectRatio = UIWidget.AspectRatioSource.Free;

		_ItemTexture.width = (int)inSizeInfo._Size.x;
		_ItemTexture.height = (int)inSizeInfo._Size.y;
		_ItemTexture.aspectRatio = inSizeInfo._AspectRatio;
		_ItemTexture.keepAspectRatio = aspectRatioSource;
	}

	protected override void LoadItemIconTexture(Item.Type inType, UITexture inTexture, AbstractArticle inArticle = null)
	{
		base.LoadItemIconTexture(inType, inTexture, inArticle);

		if (inType == Item.Type.AvatarItem)
		{
			if (inArticle != null)
				ResourceManager.Load(
					CatalogueManager.GetBundleNameByType(inArticle.type, inArticle.ID),
					OnIconLoaded,
					ResourceManager.ResourceType.Object,
					inTexture);
		}
		else
		{
			// Only gold and cash have fixed icon paths; any other type leaves the path empty and
			// loads nothing.
			string inPath = string.Empty;
			if (inType == Item.Type.Gold)
			{
				inPath = _GoldIconPath;
			}
			else if (inType == Item.Type.Cash)
			{
				inPath = _CashIconPath;
			}

			if (!string.IsNullOrEmpty(inPath))
			{
				ResourceManager.Load(
					inPath,
					OnIconLoaded,
					ResourceManager.ResourceType.Object,
					inTexture);
			}
		}
	}

	private void OnIconLoaded(ResourceEvent inEvent, string inUrl, object inObject, object inUserData)
	{
		if (inEvent == ResourceEvent.COMPLETE)
		{
			// The target widget comes from the user data passed to the load, so one handler serves
			// every icon request.
			UITexture texture = inUserData as UITexture;
			texture.mainTexture = inObject as Texture2D;
		}
		else if (inEvent == ResourceEvent.FAILED)
		{
			CGDebug.LogError("[UIBagRewardItem] -> Failed to apply avatar texture for " + inUrl);
		}
	}
}
