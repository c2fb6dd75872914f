/*
 * Chooses the player component for each network instance: KOTournamentPlayer for a human and
 * KOTournamentBotPlayer for a bot, each initialised and listed by the base manager.
 */
#region References

using UnityEngine;

#endregion

namespace SelneRa.SoccerHeroes.Gameplay
{
    public class SHPlayerManager : SelneRa.Gameplay.PlayerManager
    {
        protected override void OnInstantiate(GameObject playerGO, int viewID, bool isBot)
        {

            if (!isBot)
            {
                InitialiseNetworkInstanceAs<KOTournamentPlayer>(playerGO);
            }
            else
            {
                InitialiseNetworkInstanceAs<KOTournamentBotPlayer>(playerGO);
            }
        }
    }
}
