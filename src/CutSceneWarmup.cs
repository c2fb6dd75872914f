/*
 * Builds the warm-up cutscene. Run picks the animator branch from a stage value and a player
 * count. It spawns a gendered avatar for the local player and for up to three opponents at their
 * marker transforms, dresses each through InitializePlayer and starts the warm-up animation. Each
 * live tournament player found is kept in a field, and its OnNewBallSelect event is routed to a
 * callback that re-equips the ball on the matching avatar, so ball changes made during the
 * cutscene show up. OnDestroy removes those subscriptions.
 */
using System.Collections.Generic;
using UnityEngine;
using SelneRa;
using SelneRa.Gameplay;
using SelneRa.SoccerHeroes.Cutscene;
using SelneRa.SoccerHeroes.Gameplay.Avatar;

public class CutSceneWarmup : CutSceneBase
{
    /// <summary>
    /// Animator parameter names shared by the player and camera controllers; ANIM_PARAM_TYPE
    /// carries the clamped player count from Run, not a type value.
    /// </summary>
    public const string ANIM_PARAM_STAGE = "Stages";
    public const string ANIM_PARAM_TYPE = "Players";

    public GameObject _CutSceneMaleAvatar;
    public GameObject _CutSceneFemaleAvatar;

    public Animator mCameraController;
    public Animator mPlayerController;

    public Transform _LocalPlayerMarker;
    public Transform _Opponents1;
    public Transform _Opponents2;
    public Transform _Opponents3;

    /// <summary>
    /// Spawned avatars, slot-matched to the marker transforms and to the player fields below; each
    /// ball callback writes only to the avatar of its own slot.
    /// </summary>
    private CutScenePlayer mLocalScenePlayer;
    private CutScenePlayer mOtherScenePlayer_1;
    private CutScenePlayer mOtherScenePlayer_2;
    private CutScenePlayer mOtherScenePlayer_3;

    /// <summary>
    /// Live players whose OnNewBallSelect was subscribed, kept so OnDestroy can unsubscribe; they
    /// stay null for slots that were not filled.
    /// </summary>
    private KOTournamentPlayer mLocalPlayer;
    private KOTournamentPlayer mOtherPlayer_1;
    private KOTournamentPlayer mOtherPlayer_2;
    private KOTournamentPlayer mOtherPlayer_3;

    /// <summary>
    /// Reads parameters[0] as the stage, [1] as the local OutfitData, [2] as the opponents'
    /// OutfitData array and [4] as the player count; the int casts throw if those slots hold
    /// anything but boxed ints.
    /// </summary>
    public override void Run(params object[] parameters)
    {
        int type = (int)parameters[0];
        int players = (int)parameters[4];
        // Counts of 3 or more become 4, so the animators see either a count below 3 or exactly 4;
        // e.g. 3 players gives 4, 2 stays 2.
        players = players >= 3 ? 4 : players;

        // Both animators get the same two values so the camera branch stays in step with the
        // player branch.
        mPlayerController.SetInteger(ANIM_PARAM_STAGE, type);
        mPlayerController.SetInteger(ANIM_PARAM_TYPE, players);

        mCameraController.SetInteger(ANIM_PARAM_STAGE, type);
        mCameraController.SetInteger(ANIM_PARAM_TYPE, players);

        mLocalScenePlayer = Utilities.Instantiate<CutScenePlayer>(AvatarManager.GetCurrentGender() == "Male" ? _CutSceneMaleAvatar : _CutSceneFemaleAvatar, "LocalPlayer", _LocalPlayerMarker);
        KOTournamentPlayer localPlayer = Player.GetLocalPlayer<KOTournamentPlayer>();
        // The ball the local player chose live overrides the one in the passed outfit: its
        // BallData is looked up and replaces the whole Ball object, and an ID with no data leaves
        // the outfit ball as passed.
        OutfitData localOutfitData = parameters[1] as OutfitData;

        if (localPlayer != null)
        {
            localPlayer.OnNewBallSelect += OnLocalPlayerNewBallEquipped;
            mLocalPlayer = localPlayer;
            string ballId = localPlayer.pNewEquippedBallID;
            if (!string.IsNullOrEmpty(ballId))
            {
                BallData ball = SelneRa.SoccerHeroes.Gameplay.Ball.BallSystemManager.GetDataFor(ballId);
                if (ball != null)
                {
                    localOutfitData.Ball = ball;
                }
            }
        }

        // Called even when no local tournament player exists; InitializePlayer then skips only the
        // profile picture.
        InitializePlayer(localOutfitData, localPlayer, mLocalScenePlayer);

        OutfitData[] otherOutfitData = parameters[2] as OutfitData[];
        // Opponents are handled only when the array has a non-null first entry; otherwise all
        // three opponent markers are left as they are.
        if (otherOutfitData != null && otherOutfitData.Length > 0 && otherOutfitData[0] != null)
        {
            KOTournamentStageMatch match = CGMatch.pCurrentMatch as KOTournamentStageMatch;
            List<KOTournamentPlayer> onlinePlayers = match.GetPlayersInMatch<KOTournamentPlayer>();

            mOtherScenePlayer_1 = Utilities.Instantiate<CutScenePlayer>(otherOutfitData[0]._Gender == "Male" ? _CutSceneMaleAvatar : _CutSceneFemaleAvatar, "_Opponents1", _Opponents1);
            OutfitData op0 = otherOutfitData[0];
            // Each opponent outfit is matched to its live player by a UserID equal to the outfit
            // ID.
            KOTournamentPlayer otherPlayer = onlinePlayers.Find(p => p.UserID == op0.ID);
            otherPlayer.OnNewBallSelect += OnOtherPlayerNewBallEquipped_1;
            mOtherPlayer_1 = otherPlayer;
            // Unlike the local path, an opponent's live ball choice only overwrites the ID on the
            // existing Ball object, and nothing changes when the outfit has no Ball.
            string otherPlayer1_BallId = otherPlayer.pNewEquippedBallID;
            if (!string.IsNullOrEmpty(otherPlayer1_BallId))
            {
                if (otherOutfitData[0].Ball != null)
                {
                    otherOutfitData[0].Ball.ID = otherPlayer1_BallId;
                }
            }

            InitializePlayer(otherOutfitData[0], otherPlayer, mOtherScenePlayer_1);
            // Slots fill in order: the second opponent needs Length > 1 and the third Length > 2,
            // and markers of slots without data are hidden; e.g. Length 2 fills two slots and
            // hides _Opponents3.
            if (otherOutfitData.Length > 1)
            {
                mOtherScenePlayer_2 = Utilities.Instantiate<CutScenePlayer>(otherOutfitData[1]._Gender == "Male" ? _CutSceneMaleAvatar : _CutSceneFemaleAvatar, "_Opponents2", _Opponents2);
                OutfitData op1 = otherOutfitData[1];
                otherPlayer = onlinePlayers.Find(p => p.UserID == op1.ID);
                otherPlayer.OnNewBallSelect += OnOtherPlayerNewBallEquipped_2;
                mOtherPlayer_2 = otherPlayer;
                string otherPlayer2_BallId = otherPlayer.pNewEquippedBallID;
                if (!string.IsNullOrEmpty(otherPlayer2_BallId))
                {
                    // As for the first opponent, the ID is only changed when Ball exists.
                    if (otherOutfitData[1].Ball != null)
                    {
                        otherOutfitData[1].Ball.ID = otherPlayer2_BallId;
                    }
                }

                InitializePlayer(otherOutfitData[1], otherPlayer, mOtherScenePlayer_2);
                if (otherOutfitData.Length > 2)
                {
                    mOtherScenePlayer_3 = Utilities.Instantiate<CutScenePlayer>(otherOutfitData[2]._Gender == "Male" ? _CutSceneMaleAvatar : _CutSceneFemaleAvatar, "_Opponents3", _Opponents3);
                    OutfitData op2 = otherOutfitData[2];
                    otherPlayer = onlinePlayers.Find(p => p.UserID == op2.ID);
                    otherPlayer.OnNewBallSelect += OnOtherPlayerNewBallEquipped_3;
                    mOtherPlayer_3 = otherPlayer;
                    string otherPlayer3_BallId = otherPlayer.pNewEquippedBallID;
                    if (!string.IsNullOrEmpty(otherPlayer3_BallId))
                    {
                        if (otherOutfitData[2].Ball != null)
                        {
                            otherOutfitData[2].Ball.ID = otherPlayer3_BallId;
                        }
                    }

                    InitializePlayer(otherOutfitData[2], otherPlayer, mOtherScenePlayer_3);
                }
                else
                {
                    _Opponents3.gameObject.SetActive(false);
                }
            }
            else
            {
                _Opponents2.gameObject.SetActive(false);
                _Opponents3.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Resolves the outfit through the catalogue before initializing the avatar and enables its
    /// ball renderer. A profile picture is shown only when both a live player and a picture widget
    /// exist, and the warm-up animation starts last, after the outfit is applied.
    /// </summary>
    private void InitializePlayer(OutfitData outfitData, KOTournamentPlayer player, CutScenePlayer cutScenePlayer)
    {
        cutScenePlayer._IsDefender = false;
        cutScenePlayer.Initialize(CatalogueManager.GetResolveOutfit(outfitData));
        cutScenePlayer.ballRenderer.enabled = true;
        if (player != null && cutScenePlayer._ProfilePicture != null)
        {
            cutScenePlayer._ProfilePicture.gameObject.SetActive(true);
            cutScenePlayer._ProfilePicture.SetTexture(player.pAvatarPicture);
        }
        cutScenePlayer.PlayWarmingUpAnim();
    }

    /// <summary>
    /// Unsubscribes each stored player so events raised after the cutscene is destroyed no longer
    /// reach its callbacks and avatars.
    /// </summary>
    private void OnDestroy()
    {
        if (mLocalPlayer != null) mLocalPlayer.OnNewBallSelect -= OnLocalPlayerNewBallEquipped;
        if (mOtherPlayer_1 != null) mOtherPlayer_1.OnNewBallSelect -= OnOtherPlayerNewBallEquipped_1;
        if (mOtherPlayer_2 != null) mOtherPlayer_2.OnNewBallSelect -= OnOtherPlayerNewBallEquipped_2;
        if (mOtherPlayer_3 != null) mOtherPlayer_3.OnNewBallSelect -= OnOtherPlayerNewBallEquipped_3;
    }

    #region Callbacks
    /// <summary>
    /// Each callback re-equips using the ID now stored on the player that raised the event, applied
    /// to the avatar spawned for that slot.
    /// </summary>
    void OnLocalPlayerNewBallEquipped(KOTournamentPlayer inPlayer)
    {
        CGDebug.Log("Local player equipped new ball, Applying now!!", CGDebug.Mask.Gameplay, CGDebug.Priority.Low);
        mLocalScenePlayer.EquipNewBall(inPlayer.pNewEquippedBallID);
    }

    void OnOtherPlayerNewBallEquipped_1(KOTournamentPlayer inPlayer)
    {
        CGDebug.Log("Other player 1 have changed the ball, Applying now!!", CGDebug.Mask.Gameplay, CGDebug.Priority.Low);
        mOtherScenePlayer_1.EquipNewBall(inPlayer.pNewEquippedBallID);
    }

    void OnOtherPlayerNewBallEquipped_2(KOTournamentPlayer inPlayer)
    {
        CGDebug.Log("Other player 2 have changed the ball, Applying now!!", CGDebug.Mask.Gameplay, CGDebug.Priority.Low);
        mOtherScenePlayer_2.EquipNewBall(inPlayer.pNewEquippedBallID);
    }

    void OnOtherPlayerNewBallEquipped_3(KOTournamentPlayer inPlayer)
    {
        CGDebug.Log("Other player 3 have changed the ball, Applying now!!", CGDebug.Mask.Gameplay, CGDebug.Priority.Low);
        mOtherScenePlayer_3.EquipNewBall(inPlayer.pNewEquippedBallID);
    }

    #endregion

}
