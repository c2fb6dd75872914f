/*
 * Runs the match-start cut scene. Run reads five positional parameters (stage int, local outfit,
 * opponent outfit array, goalie outfit, player count), drives the camera and player animators, and
 * spawns avatars at marker transforms. Update counts down _AnimDuration, then asks CutsceneManager
 * to start the warm-up scene with the same stage, outfits and count.
 */
using UnityEngine;
using SelneRa.UI;

namespace SelneRa.SoccerHeroes.Cutscene.MatchStart
{
	public class CutsceneMatchStart : CutSceneBase {
		public const string ANIM_PARAM_TYPE = "Type";

		public const string ANIM_PARAM_STAGE = "Stages";

		//Cameras
		[SerializeField]
		private Animator mCameraController = null;
		public int _CamTypes = 2;

		public float _AnimDuration = 6.0f;

		//Players
		public GameObject _CutSceneMaleAvatar;
		public GameObject _CutSceneFemaleAvatar;
		public GameObject _CutScenGoalie;
		public Transform[] _LocalPlayerMarker;
		public Transform[] _Opponents1;
		public Transform[] _Opponents2;
		public Transform[] _Opponents3;
		public Transform _Goalie;

		//private
		[SerializeField]
		private Animator mPlayerController;
		private float mAnimTimer;
		private int mStage;

		private int mPlayersCount;
		private OutfitData mLocalPlayer;
		private OutfitData[] mOpponentsOutfits;

		public OutfitData pLocalPlayerOutfit {
			get { return mLocalPlayer; }
		}

		public OutfitData[] pOpponenetOutfits {
			get { return mOpponentsOutfits; }
		}

		public override void Run(params object[] parameters) {
			mStage = (int)parameters[0];
			// Camera variant picked from 0 to _CamTypes - 1.
			int ranType = UnityEngine.Random.Range(0, _CamTypes);

			mPlayerController.SetInteger(ANIM_PARAM_STAGE, mStage);
			mCameraController.SetInteger(ANIM_PARAM_TYPE, ranType);
			mCameraController.SetInteger(ANIM_PARAM_STAGE, mStage);

			//local player
			mLocalPlayer = parameters[1] as OutfitData;
			// Passing Length - 1 makes every marker but the last a defender, so only the last one
			// wears this outfit.
			InitializePlayers(_LocalPlayerMarker, mLocalPlayer, _LocalPlayerMarker.Length - 1);
			
			//Opponent
			mOpponentsOutfits = parameters[2] as OutfitData[];
			if (mOpponentsOutfits != null && mOpponentsOutfits.Length > 0) {
				if (mOpponentsOutfits[0] != null) {
					mOpponentsOutfits[0] = CatalogueManager.GetResolveOutfit(mOpponentsOutfits[0]);
					InitializePlayers(_Opponents1, mOpponentsOutfits[0], _Opponents1.Length - 1);
					
					// With fewer than three entries, indices 1 and 2 are not read.
					if (mOpponentsOutfits.Length < 3 || mOpponentsOutfits[1] == null || mOpponentsOutfits[2] == null) {
						InitializePlayers(_Opponents2, mOpponentsOutfits[0], _Opponents2.Length);
						InitializePlayers(_Opponents3, mOpponentsOutfits[0], _Opponents3.Length);
					} else {
						mOpponentsOutfits[1] = CatalogueManager.GetResolveOutfit(mOpponentsOutfits[1]);
						InitializePlayers(_Opponents2, mOpponentsOutfits[1], _Opponents2.Length - 1);
						mOpponentsOutfits[2] = CatalogueManager.GetResolveOutfit(mOpponentsOutfits[2]);
						InitializePlayers(_Opponents3, mOpponentsOutfits[2], _Opponents3.Length - 1);
					}
				}
			} else {
				// With no opponent outfits, groups one and two are all defenders using the local
				// player's gender, and _Opponents3 gets no avatars.
				InitializePlayers(_Opponents1, null, _Opponents1.Length);
				InitializePlayers(_Opponents2, null, _Opponents2.Length);
			}
			
			//Low Profile Goalie
			CutSceneAvatar defenderObject = Utilities.Instantiate<CutSceneAvatar>(_CutScenGoalie, "Goalie", _Goalie);
			// As a defender, the goalie only takes the hair path of Initialize.
			defenderObject._IsDefender = true;
			defenderObject.Initialize(parameters[3] as OutfitData);
			
			//First
			mPlayersCount = (int)parameters[4];
			
			mAnimTimer = _AnimDuration;
		}

		void Update() {
			if (mAnimTimer > 0.0f) {
				mAnimTimer -= Time.deltaTime;

				if (mAnimTimer <= 0.0f) {
					RunWarmUpScene();
				}
			}
		}

		//Fixed Players
		void InitializePlayers(Transform[] markers, OutfitData outfit, int defendersCount) {
			for (int i = 0; i < markers.Length; ++i) {
				// A null outfit borrows the local player's gender, which Run sets before any call
				// here.
				string gender  = outfit == null ? mLocalPlayer._Gender : outfit._Gender;
				CutSceneAvatar player = Utilities.Instantiate<CutSceneAvatar>(gender == "Male" ? _CutSceneMaleAvatar : _CutSceneFemaleAvatar, markers[i].name, markers[i]);
				// defendersCount drops once per marker: with three markers and a count of 2,
				// markers 0 and 1 are defenders and marker 2 gets the outfit.
				player._IsDefender = defendersCount > 0;

				if (player._IsDefender) {
					OutfitData data = new OutfitData();
					// Defenders wear only the catalogue's default hair, resolved to the version
					// for this gender.
					data.hair = CatalogueManager.GetDefaultArticleByType(ArticleType.hair) as Hair;
					data.hair = CatalogueManager.GetResolvedArticle(ArticleType.hair, data.hair.ID, gender) as Hair;
					player.Initialize(data);
				} else {
					player.Initialize(outfit);
				}
				defendersCount--;
				
				player.PlayWalkAnim();
				
				// The ball renderers of spawned avatars are hidden.
				player.ballRenderer.enabled = false;
			}
		}

		//Play the warmup scene
		public void RunWarmUpScene() {
			// Zeroing the timer stops Update from starting the warm-up again when this is called
			// directly.
			mAnimTimer = 0.0f;
			CutsceneManager.StartMovie(
				"cutscenes.unity3d/PfPlayer_Warmup", null,
				mStage, mLocalPlayer, mOpponentsOutfits, null, mPlayersCount);
		}


	}
}
