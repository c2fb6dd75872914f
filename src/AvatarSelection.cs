/*
 * Shows a player-select panel when the config flag allows, and sets up two challenger mannequins
 * tagged "Male" and "Female" with different outfits. The panel appears only after both outfits
 * report ready, and then the two challengers loop their warm-up animations until a choice is made.
 * Choosing one swaps the owned and saved outfit items, picks the player by gender, and loads the
 * chosen outfit onto the main mannequin. When that load finishes, the challengers are removed,
 * OnAvatarSelectionHide fires and the panel hides. If the panel is disabled, fails to load or
 * throws while being set up, a player is picked with no gender argument and the event fires at
 * once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SelneRa;

public class AvatarSelection : GuiPanel
{
    /// <summary>
    /// Raised on every exit path (selection done, load error, setup exception), so subscribers can
    /// continue whether or not the panel was ever shown.
    /// </summary>
    public static System.Action OnAvatarSelectionHide;

    public Transform _MaleAvatarMarker;
    public Transform _FemaleAvatarMarker;

    OutfitData mChosenOutfit;

    /// <summary>
    /// Counts outfit callbacks still pending; it starts at 2 for the two challengers, and the panel
    /// is shown only when it reaches 0.
    /// </summary>
    int mTotalAvatarsToLoad = 2;

    /// <summary>
    /// Set after the first pick so a second button press is ignored.
    /// </summary>
    bool mSelectedAvatar = false;

    public static void ShowPanel()
    {
        // The flag defaults to true, so the panel is shown when the key is absent.
        if(SelneRa.GameDataConfig.GetBool("ShowAvatarSelection", true))
        {
            SelneRa.CGAnalyticsManager.SendFunnelEvent(SelneRa.CGAnalyticEventsData.pInstance._GameProgressFunnel, "load_avatar_selection_ui");
            SelneRa.ResourceManager.Load("playerselect.unity3d/Panel - PlayerSelect", OnPanelLoad, SelneRa.ResourceManager.ResourceType.Object);
        }
        else
        {
            // Reuses the error branch; with a null URL the log line carries no path.
            OnPanelLoad(SelneRa.ResourceEvent.ERROR, null, null, null);
        }
    }

	public void OnSelectingMaleAvatar()
	{
        OnSelectingPlayer(true);
    }

    public void OnSelectingFemaleAvatar()
    {
        OnSelectingPlayer(false);
    }

    protected override void OnShown()
    {
        base.OnShown();
        Singleton<TutorialManager>.Instance.StartTutorial("TutorialPickPlayer", false);
    }

    void OnHiding(GuiPanel panel)
    {
        panel.OnDidHide -= OnHiding;

        if (OnAvatarSelectionHide != null)
        {
            OnAvatarSelectionHide();
        }
    }

    static void OnPanelLoad(SelneRa.ResourceEvent inEvent, string inURL, object inObject, object inData)
    {
        if (inEvent == SelneRa.ResourceEvent.COMPLETE)
		{
            SelneRa.CGAnalyticsManager.SendFunnelEvent(SelneRa.CGAnalyticEventsData.pInstance._GameProgressFunnel, "avatar_selection_ui_loaded");

            // The catch covers both instantiation and LoadPlayers, so a failure in either falls
            // back to the default pick.
            try
            {
                AvatarSelection avatarSelection = Utilities.Instantiate<AvatarSelection>(inObject, "Panel - PlayerSelect", Singleton<GuiManager>.Instance._Root.transform);
                avatarSelection.LoadPlayers();
            }
            catch
            {
                SelneRa.CGDebug.LogException("An exception occured while trying to instantiate \"Panel - PlayerSelect\", proceeding with male avatar");
                Singleton<SelneRa.SoccerHeroes.Gameplay.Avatar.AvatarManager>.Instance.PickPlayerWithGender();
                Singleton<PlayerModelAligner>.Instance.SetPositionMode(PositionMode.FTUE);
                Singleton<PlayerModelAligner>.Instance.PlayWarmingUpForFTUE();

                if (OnAvatarSelectionHide != null)
                {
                    OnAvatarSelectionHide();
                }
            }
        }
        else if (inEvent == SelneRa.ResourceEvent.ERROR)
        {
            SelneRa.CGDebug.LogError("Failed to load panel at path " + inURL);
            Singleton<SelneRa.SoccerHeroes.Gameplay.Avatar.AvatarManager>.Instance.PickPlayerWithGender();
            Singleton<PlayerModelAligner>.Instance.SetPositionMode(PositionMode.FTUE);
            Singleton<PlayerModelAligner>.Instance.PlayWarmingUpForFTUE();

            if (OnAvatarSelectionHide != null)
            {
                OnAvatarSelectionHide();
            }
        }
    }

    void LoadPlayers()
    {
        // load male and female challenger
        Singleton<ChallengerMannequin>.Instance.CreateNewChallenger("Male", "Male");
        Singleton<ChallengerMannequin>.Instance.CreateNewChallenger("Female", "Female");
        // place mannequins on marker
        Singleton<ChallengerMannequin>.Instance.PlaceChallengerOnMarker(_MaleAvatarMarker, "Male", "Male");
        Singleton<ChallengerMannequin>.Instance.PlaceChallengerOnMarker(_FemaleAvatarMarker, "Female", "Female");

        // Male and Female outfit
        OutfitData outfitData = Singleton<Mannequin>.Instance.GetOutfitData();
        // The main mannequin's current outfit becomes the male challenger's outfit, with its
        // gender forced to "Male".
        outfitData._Gender = "Male";

        Singleton<ChallengerMannequin>.Instance.LoadChallengerOutfit(
            "Male",
            outfitData,
            OnOutFitReady);
        Singleton<ChallengerMannequin>.Instance.LoadChallengerOutfit(
            "Female",
            GetNextUniqueOutfit(outfitData.shirt.ID, "Female"),
            OnOutFitReady);
    }

    OutfitData GetNextUniqueOutfit(string inExcludeID, string inGender)
    {
        OutfitData lCompiledOutfit = new OutfitData();
        // Both the given ID and "Event_Shirt_01" are excluded from the random set.
        List<string> lDefaultID = CatalogueManager.GetRandomAvatarSet(inGender == "Male" ? true : false, new string[] { inExcludeID, "Event_Shirt_01" });

        for (int i = 0; i < lDefaultID.Count; i++)
        {
            AbstractArticle lArticle = CatalogueManager.GetArticleByID(lDefaultID[i]);
            if (lArticle == null)
            {
                SelneRa.CGDebug.LogError("No default article found for " + lDefaultID[i]);
                continue;
            }
            // Articles of other types are ignored; if two IDs share a type, the later one wins.
            if (lArticle is Shirt)
            {
                lCompiledOutfit.shirt = lArticle as Shirt;
            }
            else if (lArticle is Shorts)
            {
                lCompiledOutfit.shorts = lArticle as Shorts;
            }
            else if (lArticle is Socks)
            {
                lCompiledOutfit.socks = lArticle as Socks;
            }
            else if (lArticle is Hair)
            {
                lCompiledOutfit.hair = lArticle as Hair;
            }
            else if (lArticle is Shoes)
            {
                lCompiledOutfit.shoes = lArticle as Shoes;
            }
        }

        // Face, skin and ball always come from the type defaults, not from the random set.
        lCompiledOutfit.Face = CatalogueManager.GetDefaultArticleByType(ArticleType.face) as Face;
        lCompiledOutfit.skin = CatalogueManager.GetDefaultArticleByType(ArticleType.skin) as Skin;
        lCompiledOutfit.Ball = CatalogueManager.GetDefaultArticleByType(ArticleType.ball) as BallData;
        lCompiledOutfit._Gender = inGender;
        return lCompiledOutfit;
    }

    void OnOutFitReady(PrototypeChallenger inChallenger)
    {
        // The first outfit ready gets "Warmup" and the second gets "Warmup_Knee". Trace: 2 →
        // "Warmup", then 1; next call 1 → "Warmup_Knee", then 0, which shows the panel.
        if(mTotalAvatarsToLoad == 2)
        {
            inChallenger.PlayAnimation("Warmup");
        }
        else if(mTotalAvatarsToLoad == 1)
        {
            inChallenger.PlayAnimation("Warmup_Knee");
        }

        mTotalAvatarsToLoad--;
        if (mTotalAvatarsToLoad == 0)
        {
            Show(true);
            //Warm ups
            StartCoroutine(PlayNextWarmup("Warmup", Singleton<ChallengerMannequin>.Instance.GetChallenger(inChallenger.tag == "Male" ? "Female" : "Male")._Animation));
            StartCoroutine(PlayNextWarmup("Warmup_Knee", inChallenger._Animation));
        }
    }

    IEnumerator PlayNextWarmup(string inAnim, Animation inAnimComponent)
    {
        // Waits until the current clip's normalized time reaches 1, then plays the other clip and
        // recurses. The alternation goes on until StopAllCoroutines in OnLoadingComplete ends it.
        yield return new WaitUntil(() => { return inAnimComponent[inAnim].normalizedTime >= 1.0f; });
        string anim_name = inAnim == "Warmup" ? "Warmup_Knee" : "Warmup";
        inAnimComponent.Play(anim_name);
        yield return new WaitForEndOfFrame();
        yield return StartCoroutine(PlayNextWarmup(anim_name, inAnimComponent));
    }

    void OnSelectingPlayer(bool isMale)
    {
        if(mSelectedAvatar)
        {
            return;
        }

        // The chosen outfit is whichever the challenger holds, so this needs LoadPlayers to have
        // finished.
        mChosenOutfit = Singleton<ChallengerMannequin>.Instance.GetChallenger(isMale ? "Male" : "Female")._OutfitData;

        OutfitData lCurrentOutfit = Singleton<Mannequin>.Instance.GetOutfitData();
        // Ownership and saved customization change only when the shirt differs; with the same
        // shirt, the rest of the flow still runs.
        if (mChosenOutfit.shirt.ID != lCurrentOutfit.shirt.ID)
        {
            // Each current clothing item is removed from owned items before the chosen set is
            // added and saved per article type.
            if (UserData.pInstance.IsItemOwned(lCurrentOutfit.shirt.ID))
                UserData.pInstance.PlayerOwnedItems.Remove(lCurrentOutfit.shirt.ID);
            if (UserData.pInstance.IsItemOwned(lCurrentOutfit.shorts.ID))
                UserData.pInstance.PlayerOwnedItems.Remove(lCurrentOutfit.shorts.ID);
            if (UserData.pInstance.IsItemOwned(lCurrentOutfit.socks.ID))
                UserData.pInstance.PlayerOwnedItems.Remove(lCurrentOutfit.socks.ID);
            if (UserData.pInstance.IsItemOwned(lCurrentOutfit.shoes.ID))
                UserData.pInstance.PlayerOwnedItems.Remove(lCurrentOutfit.shoes.ID);

            UserData.pInstance.AddToOwnedItems(mChosenOutfit.shirt.ID, 1);
            UserData.pInstance.SavePlayerCustomizationByType(ArticleType.shirt, mChosenOutfit.shirt.ID);

            UserData.pInstance.AddToOwnedItems(mChosenOutfit.shorts.ID, 1);
            UserData.pInstance.SavePlayerCustomizationByType(ArticleType.shorts, mChosenOutfit.shorts.ID);

            UserData.pInstance.AddToOwnedItems(mChosenOutfit.socks.ID, 1);
            UserData.pInstance.SavePlayerCustomizationByType(ArticleType.socks, mChosenOutfit.socks.ID);

            UserData.pInstance.AddToOwnedItems(mChosenOutfit.shoes.ID, 1);
            UserData.pInstance.SavePlayerCustomizationByType(ArticleType.shoes, mChosenOutfit.shoes.ID);

            // The face is added and saved only if not already owned, so an owned face keeps the
            // saved face customization unchanged.
            if (!UserData.pInstance.IsItemOwned(mChosenOutfit.Face.ID))
            {
                UserData.pInstance.AddToOwnedItems(mChosenOutfit.Face.ID, 1);
                UserData.pInstance.SavePlayerCustomizationByType(ArticleType.face, mChosenOutfit.Face.ID);
            }
        }

        Singleton<TutorialManager>.Instance.FinishTutorial();
        Singleton<Mannequin>.Instance.UnloadCurrentOutFit();
        // The player is picked and positioned before the chosen outfit is queued on the main
        // mannequin.
        Singleton<SelneRa.SoccerHeroes.Gameplay.Avatar.AvatarManager>.Instance.PickPlayerWithGender(isMale);
        Singleton<PlayerModelAligner>.Instance.SetPositionMode(PositionMode.FTUE);
        Singleton<PlayerModelAligner>.Instance.PlayWarmingUpForFTUE();
        // OnLoadingComplete runs when this load finishes and closes the panel.
        Singleton<Mannequin>.Instance.LoadQueuedOutfit(mChosenOutfit, OnLoadingComplete);

        RecordAvatarSelectionEvent(isMale);

        // Set last, after all the work above has been started.
        mSelectedAvatar = true;
    }

    void OnLoadingComplete()
    {
        // Stops the endless warm-up loops before the challengers they animate are removed.
        StopAllCoroutines();

        Singleton<ChallengerMannequin>.Instance.RemoveChallenger("Male");
        Singleton<ChallengerMannequin>.Instance.RemoveChallenger("Female");

        // The event fires before Hide, so subscribers run while the panel is still up.
        if (OnAvatarSelectionHide != null)
        {
            OnAvatarSelectionHide();
        }
        Hide(true);
    }

    void RecordAvatarSelectionEvent(bool isMale)
    {
        Dictionary<string, object> avatarSelectionEvent = new Dictionary<string, object>();
        // The placement is always "AppLaunch"; only the avatar type varies.
        avatarSelectionEvent.Add("avatarSelectionPlacement", "AppLaunch");
        avatarSelectionEvent.Add("avatarType", isMale ? "Male" : "Female");
        SelneRa.CGAnalyticsManager.SendCustomEvent("avatarSelection", avatarSelectionEvent);
    }
}
