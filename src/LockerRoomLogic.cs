using System.Collections.Generic;
using SelneRa;
using SelneRa.SoccerHeroes.Gameplay.Avatar;
using SelneRa.UI.Locker.Customisation;
using UnityEngine;

/// <summary>
/// The "Locker Room" state: shows LockerRoomPanel and answers its events. Choosing an owned article
/// or outfit puts it on and saves it; choosing one not owned previews it until it is bought or the
/// state is left (then the saved article comes back). Also holds the catalogues read at startup.
/// </summary>
public class LockerRoomLogic : StateBase
{
	public static ArticleCatalogue articleCat;
	public static OutfitCatalogue outfitCat;

	/// <summary>
	/// The panel in the scene; when none is set or found, it is loaded from _LockerRoomPanelPath.
	/// </summary>
	public LockerRoomPanel _LockerRoomPanel;
	public string _LockerRoomPanelPath = "lockerroom.unity3d/Panel - LockerRoom";
	public string _ExitState = "MainMenu";

	private bool mIsLoadingPanel = false;
	private readonly List<ArticleType> mPreviewed = new List<ArticleType>();

	protected override void Init()
	{
		base.Init();
		OwnForceUnlockedItems();

		if (_LockerRoomPanel == null)
		{
			_LockerRoomPanel = GuiSingleton<LockerRoomPanel>.Instance;
		}

		if (_LockerRoomPanel != null)
		{
			ShowPanel();
		}
		else if (!mIsLoadingPanel)
		{
			mIsLoadingPanel = true;
			UiLoadingCursor.Show(true);
			ResourceManager.Load(_LockerRoomPanelPath, OnPanelLoaded, ResourceManager.ResourceType.Object, null, true, false);
		}
	}

	protected override void DeInit()
	{
		RestorePreviews();
		if (_LockerRoomPanel != null)
		{
			Unsubscribe(_LockerRoomPanel);
			RemovePanel(_LockerRoomPanel, true);
		}
		base.DeInit();
	}

	/// <summary>
	/// The articles the store lock overrides (the default kit, free skins) are owned, as
	/// BallSystemManager.RefreshRounds owns the force-unlocked balls with their rounds.
	/// </summary>
	private static void OwnForceUnlockedItems()
	{
		foreach (AbstractArticle article in CatalogueManager.GetForceUnlockedItems())
		{
			if (article.type != ArticleType.ball && !UserData.pInstance.IsItemOwned(article.ID))
			{
				UserData.pInstance.AddToOwnedItems(article.ID, 1, true);
			}
		}
	}

	private void OnPanelLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
	{
		mIsLoadingPanel = false;
		UiLoadingCursor.Show(false);

		GameObject panelObject = (inEvent == ResourceEvent.COMPLETE && inObject is GameObject) ? Object.Instantiate((GameObject)inObject) : null;
		LockerRoomPanel panel = panelObject != null ? panelObject.GetComponent<LockerRoomPanel>() : null;
		if (panel == null)
		{
			if (panelObject != null)
			{
				Destroy(panelObject);
			}
			CGDebug.LogError("Failed to load the locker room panel at path " + inURL);
			if (isRunning)
			{
				fsm.ChangeState(_ExitState);
			}
			return;
		}

		GameObject parent = GameObject.Find("[UI]/Anchor/StatePanels");
		if (parent != null)
		{
			panelObject.transform.parent = parent.transform;
		}
		panelObject.transform.localPosition = Vector3.zero;
		panelObject.transform.localScale = Vector3.one;
		_LockerRoomPanel = panel;

		if (isRunning)
		{
			ShowPanel();
		}
	}

	private void ShowPanel()
	{
		_LockerRoomPanel._LockerLogic = this;
		Unsubscribe(_LockerRoomPanel);
		_LockerRoomPanel.OnSelectOk += HandleOnSelectOk;
		_LockerRoomPanel.OnSelectingArticleTab += HandleOnArticleTab;
		_LockerRoomPanel.OnSelectingOutfitsTab += HandleOnOutfitsTab;
		_LockerRoomPanel.OnArticleSelect += HandleOnArticleSelect;
		_LockerRoomPanel.OnOutfitSelect += HandleOnOutfitSelect;
		_LockerRoomPanel.OnGenderChange += HandleOnGenderChange;
		AddPanel(_LockerRoomPanel, true);
	}

	private void Unsubscribe(LockerRoomPanel inPanel)
	{
		inPanel.OnSelectOk -= HandleOnSelectOk;
		inPanel.OnSelectingArticleTab -= HandleOnArticleTab;
		inPanel.OnSelectingOutfitsTab -= HandleOnOutfitsTab;
		inPanel.OnArticleSelect -= HandleOnArticleSelect;
		inPanel.OnOutfitSelect -= HandleOnOutfitSelect;
		inPanel.OnGenderChange -= HandleOnGenderChange;
	}

	private void HandleOnSelectOk()
	{
		fsm.ChangeState(_ExitState);
	}

	private void HandleOnArticleTab(ArticleType inType)
	{
		_LockerRoomPanel.SetOptionMode(inType);
	}

	/// <summary>
	/// Lists the active outfits of the current gender (or of no gender) and selects inOutfit when given.
	/// </summary>
	private void HandleOnOutfitsTab(OutfitData inOutfit)
	{
		List<OutfitData> outfits = new List<OutfitData>();
		if (outfitCat != null)
		{
			string gender = AvatarManager.GetCurrentGender();
			foreach (OutfitData outfit in outfitCat.outfits)
			{
				if (outfit != null && outfit.isActive && (string.IsNullOrEmpty(outfit._Gender) || outfit._Gender == gender))
				{
					outfit.Initialise();
					outfits.Add(outfit);
				}
			}
		}
		_LockerRoomPanel.SetOutfitMode(outfits.ToArray(), true);
		if (inOutfit != null)
		{
			_LockerRoomPanel.itemPanel.SelectItemWithID(inOutfit.ID);
		}
	}

	private void HandleOnArticleSelect(ItemSlot inSlot)
	{
		AbstractArticle article = inSlot.article;
		if (article == null)
		{
			return;
		}

		Mannequin.Instance[article.type] = article;
		if (inSlot.IsOwned)
		{
			Keep(article);
			_LockerRoomPanel.itemPanel.UpdatePreviousItemEquippedStatus(inSlot);
		}
		else
		{
			Preview(inSlot, article.type);
		}
	}

	private void HandleOnOutfitSelect(ItemSlot inSlot)
	{
		OutfitData outfit = inSlot.outfit;
		if (outfit == null)
		{
			return;
		}

		Mannequin.Instance.LoadQueuedOutfit(outfit, null);
		List<AbstractArticle> articles = GetArticles(outfit);
		if (inSlot.IsOwned)
		{
			articles.ForEach(Keep);
			_LockerRoomPanel.itemPanel.UpdatePreviousItemEquippedStatus(inSlot);
		}
		else
		{
			articles.ForEach(article => Preview(inSlot, article.type));
		}
	}

	/// <summary>
	/// Shows the other model and dresses it in the matching gender's versions of the worn articles.
	/// </summary>
	private void HandleOnGenderChange(bool inIsMale)
	{
		RestorePreviews();
		AvatarManager.Instance.PickPlayerWithGender(inIsMale, true);

		Mannequin mannequin = Mannequin.Instance;
		OutfitData outfit = mannequin.GetOutfitData();
		outfit._Gender = AvatarManager.GetCurrentGender();
		try
		{
			outfit = CatalogueManager.GetResolveOutfit(outfit);
		}
		catch (System.NullReferenceException)
		{
			CGDebug.LogWarning("[LockerRoomLogic] Outfit has empty slots; gender variants not resolved");
		}

		mannequin.LoadQueuedOutfit(outfit, () =>
		{
			if (isRunning && _LockerRoomPanel != null)
			{
				_LockerRoomPanel.RefreshGenderTabStatus();
				_LockerRoomPanel.SetOptionMode(_LockerRoomPanel._CurrentArticleType);
			}
		});
	}

	/// <summary>
	/// Pays for the previewed article or outfit; without enough currency the store opens instead.
	/// </summary>
	private void HandleOnBuyClicked(ItemSlot inSlot)
	{
		if (!UserData.pInstance.SubtractCurrency(inSlot.CurrencyType, inSlot.cost))
		{
			UiShop.LoadStoreWithType(inSlot.CurrencyType, true);
			return;
		}

		List<AbstractArticle> articles = inSlot.isOutfit ? GetArticles(inSlot.outfit) : new List<AbstractArticle> { inSlot.article };
		foreach (AbstractArticle article in articles)
		{
			UserData.pInstance.AddToOwnedItems(article.ID, 1, false);
			Keep(article);
		}
		if (inSlot.isOutfit)
		{
			inSlot.outfit.Initialise();
		}

		inSlot.IsEquipped = true;
		inSlot.UpdateBuyButtonStatus(false);
		_LockerRoomPanel.itemPanel.UpdatePreviousItemEquippedStatus(inSlot);
	}

	private void Keep(AbstractArticle inArticle)
	{
		UserData.pInstance.SavePlayerCustomizationByType(inArticle.type, inArticle.ID);
		mPreviewed.Remove(inArticle.type);
	}

	private void Preview(ItemSlot inSlot, ArticleType inType)
	{
		if (!mPreviewed.Contains(inType))
		{
			mPreviewed.Add(inType);
		}
		inSlot.OnBuyClicked -= HandleOnBuyClicked;
		inSlot.OnBuyClicked += HandleOnBuyClicked;
	}

	/// <summary>
	/// Puts the saved article back on every slot that shows a preview.
	/// </summary>
	private void RestorePreviews()
	{
		Mannequin mannequin = Mannequin.Instance;
		if (mannequin == null)
		{
			mPreviewed.Clear();
			return;
		}

		foreach (ArticleType type in mPreviewed)
		{
			AbstractArticle saved = mannequin.GetSavedArticle(type);
			if (saved != null)
			{
				mannequin[type] = saved;
			}
		}
		mPreviewed.Clear();
	}

	private static List<AbstractArticle> GetArticles(OutfitData inOutfit)
	{
		List<AbstractArticle> list = new List<AbstractArticle>();
		AbstractArticle[] all = { inOutfit.shirt, inOutfit.shorts, inOutfit.socks, inOutfit.shoes, inOutfit.hair, inOutfit.skin, inOutfit.Ball, inOutfit.Face };
		foreach (AbstractArticle article in all)
		{
			if (article != null && !string.IsNullOrEmpty(article.ID))
			{
				list.Add(article);
			}
		}
		return list;
	}
}
