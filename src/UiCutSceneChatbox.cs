/*
 * Sets up the cutscene chat box for multiplayer matches. On show it binds each match player's
 * incoming chat messages to a player-info slot, and it hides the whole panel when the player
 * manager holds one player or none. The local player sends emoji IDs through it, and each slot
 * animates the matching emoji when a message arrives.
 */
using System.Collections.Generic;
using UnityEngine;
using SelneRa;
using SelneRa.Gameplay;
using SelneRa.SoccerHeroes.UI;

public class UiCutSceneChatBox : GuiPanel
{
    KOTournamentPlayer mLocalPlayer;

    public Anim3D _ChatBoxAnimParent;
    public UiEmoji _Emoji;

    public bool _IsChatTabOpened = true;

    public UiCutscenePlayerInfo[] _2Players = new UiCutscenePlayerInfo[2];
    public UiCutscenePlayerInfo[] _4Players = new UiCutscenePlayerInfo[4];

    protected override void OnShown()
    {
        base.OnShown();
        if (PlayerManager.Players.Count > 1)
        {
            mLocalPlayer = PlayerManager.GetLocalPlayer<KOTournamentPlayer>();
            _Emoji.PopulateEmojis();

            List<KOTournamentPlayer> players = CGMatch.pCurrentMatch.GetPlayersInMatch<KOTournamentPlayer>();

            // The local player always takes slot 0 and remote players take slots 1, 2, 3 in list
            // order; e.g. [remote A, local, remote B, remote C] gives A to 1, local to 0, B to 2
            // and C to 3. Only counts of 2 and 4 are bound, so a 3-player list binds no slot.
            int count = 0;
            foreach (KOTournamentPlayer p in players)
            {
                int index = 0;
                if (!p.IsLocal)
                {
                    index = ++count;
                }

                if (players.Count == 2)
                {
                    // Plain assignment replaces any handler already set on the player, so each
                    // player then drives only this slot.
                    p.OnChatMessageReceived = _2Players[index].OnPlayerSentMessage;
                    _2Players[index]._Parent.SetActive(true);
                    _2Players[index]._HUDProfilePic.Set(p);
                }
                else if (players.Count == 4)
                {
                    p.OnChatMessageReceived = _4Players[index].OnPlayerSentMessage;
                    _4Players[index]._Parent.SetActive(true);
                    _4Players[index]._HUDProfilePic.Set(p);
                }
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Toggles between the Go and Show animations; the flag starts true, so the first click plays
    /// Go.
    /// </summary>
    public void OnChatTabClicked()
    {
        if (_IsChatTabOpened)
        {
            _ChatBoxAnimParent.Play("Go");
        }
        else
        {
            _ChatBoxAnimParent.Play("Show");
        }
        _IsChatTabOpened = !_IsChatTabOpened;
    }

    public void OnEmojiIconClicked(string emojiId)
    {
        if (mLocalPlayer != null)
        {
            mLocalPlayer.SendChatMessage(emojiId);
        }
    }

    [System.Serializable]
    public class UiCutscenePlayerInfo
    {
        public GameObject _Parent;

        public CGWidget _Emoji;

        /// <summary>
        /// Looked up with GetComponent on every access.
        /// </summary>
        public UIHUDPlayerPic _HUDProfilePic { get { return _Parent.GetComponent<UIHUDPlayerPic>(); } }

        public void OnPlayerSentMessage(string chatMsgKey)
        {
            if (EmojiData.pInstance != null && _Emoji != null)
            {
                EmojiData.EmojiItem emojiItem = EmojiData.pInstance.GetEmojiData(chatMsgKey);
                // Only items of type Emoji are shown; unknown keys and other item types are
                // ignored.
                if (emojiItem != null && emojiItem._Type == EmojiData.EmojiType.Emoji)
                {
                    _Emoji.gameObject.SetActive(true);
                    _Emoji.PlayAnim("In");
                    _Emoji._Sprite.spriteName = emojiItem._ID;
                }
            }
        }

    }
}
