/*
 * Picks and stores a reward bag for each tier and game mode of a stage-selection panel. Game types
 * are first mapped through mResolveData, so listed modes share the tier data and bag of their
 * target mode. GetBagFor returns the stored bag. When none is set, it calls UpdateBag, which draws
 * one by chance from the multiplayer drop table, stores it on the tier and saves the user data.
 */
using SelneRa.SoccerHeroes.Gameplay.Bag;
using static SelneRa.SoccerHeroes.XML.Bag.BagDrop.Multiplayer;
using System.Collections.Generic;
using SelneRa;

public class UiStageSelectionBase : GuiPanel 
{
    #region Data Members

    /// <summary>
    /// OneVsThree resolves to OneVsOne, so both read and write the same tier entry. Types not
    /// listed resolve to themselves.
    /// </summary>
    private Dictionary<GameType, GameType> mResolveData = new Dictionary<GameType, GameType>()
    {
        { GameType.OneVsThree, GameType.OneVsOne }
    };
    #endregion

    #region Local Events

    protected SelneRa.SoccerHeroes.XML.Bag.BagDrop.Multiplayer.Drop.Bag GetBagFor(int tier, GameType gameType)
    {
        UserData.GameMode.Tier tierInfo = UserData.pInstance.GetTierInfoForMode(tier, GetResolvedGameType(gameType));

        if (tierInfo != null)
        {
            if (tierInfo._Bag == null)
            {
                UpdateBag(tier, gameType);
            }

            // The lookup here uses the resolved mode, the same one UpdateBag writes to.
            return tierInfo._Bag;
        }
        else
        {
            // The message names the game type as passed in, before resolving.
            LogError("No tier info present for tier " + tier + " and game mode " + gameType.ToString());
            return null;
        }
    }

    public void UpdateBag(int tier, GameType game_type)
    {
        game_type = GetResolvedGameType(game_type);

        UserData.GameMode.Tier tierInfo = UserData.pInstance.GetTierInfoForMode(tier, game_type);

        // A bag already chosen is kept; a new one is drawn only when the tier has none.
        if (tierInfo._Bag == null)
        {
            Drop drop = BagManager.GetMultiplayerDrop(game_type.ToString(), tier);
            SelneRa.SoccerHeroes.XML.Bag.BagDrop.Multiplayer.Drop.Bag bag = drop.GetBagByChance();
            // If the drop yields no bag, the tier stays empty and nothing is saved, so the next
            // GetBagFor tries again.
            if (bag == null)
            {
                LogError("Check xml, bags missing for drop: " + drop.ToString());
                return;
            }

            tierInfo.SetBag(bag);
            UserData.Save();
            Log("Chose bag " + tierInfo._Bag.ID + ", for tier " + tier + " and game mode " + game_type.ToString());
        }
        else
        {
            Log("A bag is already chosen for tier " + tier + " and game mode " + game_type.ToString() + " as " + tierInfo._Bag.ID);
        }
    }

    private GameType GetResolvedGameType(GameType type)
    {
        GameType resolvedGameType = type;

        if (mResolveData.ContainsKey(type))
        {
            resolvedGameType = mResolveData[type];
        }

        return resolvedGameType;
    }

    private void Log(string inMessage)
    {
        // Both helpers prefix messages with the class name; only Log passes the Gameplay mask.
        SelneRa.CGDebug.Log("[UiStageSelectionBase] Log: " + inMessage, SelneRa.CGDebug.Mask.Gameplay);
    }

    private void LogError(string inMessage)
    {
        SelneRa.CGDebug.LogError("[UiStageSelectionBase] Log: " + inMessage);
    }

    #endregion
}
