/*
 * Plays the post-match cutscene. Run reads a positional parameter array, moves the platform and
 * every player under fixed anchor transforms, poses each player through its aligner, and drives
 * the Animator with the stage, the player count and whether the local player won. Each reparenting
 * is recorded in mPlayerOldParentInfo. After _CutsceneDuration, OnCutSceneEnded uses those records
 * to put every transform back under its earlier parent and then stops the movie. When a platform
 * is passed, a second coroutine moves the anchored players onto the platform's animating child
 * half a second later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SelneRa.SoccerHeroes.Cutscene;
using SelneRa.SoccerHeroes.Gameplay.Avatar;

public class CutscenePostMatch : CutSceneBase
{
	public const string ANIM_PARAM_STAGE = "Stages";
	public const string ANIM_PARAM_TYPE = "Players";
	public const string ANIM_PARAM_WON = "Won";

	/// <summary>
	/// Pairs a moved transform with the parent it had before the cutscene, so it can be put back
	/// when the cutscene ends.
	/// </summary>
	public class CutScenePostMatchPlayerPosInfo 
	{
		public Transform _Player = null;
		public Transform _ParentBeforePlayingCutscene = null;
	}
	
	#region Public Variables
	public Animator mAnimator;
	public Transform _LocalPlayerPos;
	public Transform[] _OpponentsPlayerPos;
	public Transform _PlayersPlatform;
	
	public float _CutsceneDuration = 3f;
	#endregion
	
	/// <summary>
	/// Entries are added by Run for the platform and by UpdatePlayerPosition for each player, and
	/// are read back in OnCutSceneEnded. Entries are only ever added.
	/// </summary>
	private List<CutScenePostMatchPlayerPosInfo> mPlayerOldParentInfo = new List<CutScenePostMatchPlayerPosInfo>();
	private Transform mPlatform;
	
	public override void Run (params object[] parameters)
	{
		// Parameter layout: [0] stage, [1] local player, [2] opponents array or null, [3] winner
		// or null, [4] optional tie flag, [5] optional platform. Slots 0 to 3 are read without a
		// length check, so callers must pass at least four values.
		int stage = (int)parameters[0];
		PrototypePlayer localPlayer = parameters[1] as PrototypePlayer;
		localPlayer.ShowBlobShadow(true);
		// A null opponents slot becomes an empty array, so the loop below still runs and the
		// animator player count comes out as 1.
		PrototypeChallenger[] opponentPlayers = parameters[2] == null ? new List<PrototypeChallenger>().ToArray() : parameters[2] as PrototypeChallenger[];
		KOTournamentPlayer winner = parameters[3] as KOTournamentPlayer;
		
		bool tied = false;
		
		if(parameters.Length >= 5 && parameters[4] != null)
		{
			tied = (bool)parameters[4];
		}
		
		if(parameters.Length >= 6 && parameters[5] != null)
		{
			mPlatform = (Transform)parameters[5];
			
			if(mPlatform != null)
			{
				CutScenePostMatchPlayerPosInfo playerInfo = new CutScenePostMatchPlayerPosInfo();
				
				playerInfo._Player = mPlatform;
				playerInfo._ParentBeforePlayingCutscene = mPlatform.transform.parent;
				mPlayerOldParentInfo.Add(playerInfo);
				
				// The platform is snapped to the anchor's origin with world identity rotation,
				// unlike players, which get identity local rotation.
				mPlatform.transform.parent = _PlayersPlatform.transform;
				mPlatform.transform.localPosition = Vector3.zero;
				mPlatform.transform.rotation = Quaternion.identity;
				
				// Runs alongside the rest of Run. The players are moved onto the platform only
				// after 0.5s, by which time UpdatePlayerPosition has already placed them under
				// their anchors.
				StartCoroutine(ParentPlayersToPlatform());
			}
		}

		if(!localPlayer.gameObject.activeInHierarchy)
		{
			localPlayer.gameObject.SetActive(true);
		}
		
		// The local player is posed on top when it is the winner and at the bottom otherwise. A
		// tie replaces either pose with an idle animation inside UpdatePlayerPosition.
		UpdatePlayerPosition(_LocalPlayerPos, localPlayer.transform, PlayerModelAligner.Instance, winner!=null && winner.IsLocal ? PositionMode.Snap_localtop : PositionMode.Snap_localbottom, tied);

        // The winner is mapped to its challenger object by user ID, so each opponent can be
        // compared against it by reference below.
        PrototypeChallenger winningChallenger = winner == null ? null : ChallengerMannequin.Instance.GetChallenger(winner.UserID);

		// _OpponentsPlayerPos is indexed in parallel with opponentPlayers, so it needs at least as
		// many entries as there are opponents.
		for(int i=0; i < opponentPlayers.Length; i++)
		{
			opponentPlayers[i].ballRenderer.enabled = false;
			opponentPlayers[i].ShowBlobShadow(true);
			//update player position here
			UpdatePlayerPosition(_OpponentsPlayerPos[i], opponentPlayers[i].transform, opponentPlayers[i], opponentPlayers[i]==winningChallenger ? PositionMode.Snap_localtop : PositionMode.Snap_localbottom, tied);
		}

		const bool ADD_USESLOCALPLAYER_COUNT = true;

		// Example: two opponents plus the local player give 3 for the "Players" parameter.
		int numPlayerForAnimation = opponentPlayers.Length + (ADD_USESLOCALPLAYER_COUNT ? 1 : 0);
		mAnimator.SetInteger(ANIM_PARAM_STAGE, stage);
		mAnimator.SetInteger(ANIM_PARAM_TYPE, numPlayerForAnimation);
		mAnimator.SetBool(ANIM_PARAM_WON, winner != null && winner.IsLocal);
		StartCoroutine(OnCutSceneEnded(_CutsceneDuration));
	}
	
	/// <summary>
	/// Records the player's current parent before moving it under positionRef at zero local offset
	/// and rotation. A null aligner leaves the pose untouched.
	/// </summary>
	private void UpdatePlayerPosition(Transform positionRef, Transform playerRef, IAligner aligner, PositionMode mode, bool tied)
	{
		CutScenePostMatchPlayerPosInfo playerInfo = new CutScenePostMatchPlayerPosInfo();
		
		playerInfo._Player = playerRef;
		playerInfo._ParentBeforePlayingCutscene = playerRef.transform.parent;
		mPlayerOldParentInfo.Add(playerInfo);
		
		playerRef.transform.parent = positionRef.transform;
		playerRef.transform.localPosition = Vector3.zero;
		playerRef.transform.localRotation = Quaternion.identity;
		
		if(aligner != null)
        {
			if(tied) 
            {
				aligner.PlayIdleAnimation();
			}
			else 
            {
				aligner.SetPositionMode(mode);
			}
		}
	}
	
	IEnumerator ParentPlayersToPlatform()
	{
		yield return new WaitForSeconds(0.5f);

		// The players follow the platform's animation by becoming children of its
		// "PlayerPlatform_Gr" child. _LocalPlayerPos must still hold the local player as its first
		// child at this point.
		Transform animatingTransform = Utilities.FindChildTransform(mPlatform.gameObject, "PlayerPlatform_Gr");

		_LocalPlayerPos.GetChild(0).parent = animatingTransform.transform;
		
		for(int i=0; i < _OpponentsPlayerPos.Length; i++)
		{
			// An anchor can be empty when there are fewer opponents than anchors.
			if(_OpponentsPlayerPos[i].childCount >= 1)
			{
				_OpponentsPlayerPos[i].GetChild(0).parent = animatingTransform.transform;
			}
		}
	}
	
	IEnumerator OnCutSceneEnded(float waitDuration)
	{
		yield return new WaitForSeconds(waitDuration);
		
		// Players that ParentPlayersToPlatform moved onto the platform are still in this list, so
		// they also return to their pre-cutscene parents.
		foreach(CutScenePostMatchPlayerPosInfo playerInfo in mPlayerOldParentInfo)
		{
			playerInfo._Player.parent = playerInfo._ParentBeforePlayingCutscene;
		}
		
		CutsceneManager.StopMovie();
	}


    private void OnDestroy()
    {
        AvatarManager.pCurrentPlayer.ShowBlobShadow(false);
    }
}
