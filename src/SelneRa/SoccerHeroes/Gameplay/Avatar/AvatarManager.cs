/*
 * Loads the player-world asset bundle, instantiates it once under the "[CONTENT]" object and keeps
 * its PrototypePlayer children, showing only the one whose tag matches the chosen gender. Init
 * starts the load, and the completion callback fills mPlayers and then picks the saved gender.
 * PickPlayerWithGender therefore does nothing until that load has finished. A pick saves the
 * gender to UserData, reinitialises Mannequin and PlayerModelAligner, and raises
 * OnPlayerInitialized.
 */
using UnityEngine;
using System;

/// <summary>
/// This class manages the player's gender and animation
/// </summary>
namespace SelneRa.SoccerHeroes.Gameplay.Avatar
{

	public class AvatarManager : Singleton<AvatarManager>
	{
		private const string mBundlePath = "playerworld.unity3d/PlayerWorld";

		private GameObject mPlayerWorld = default(GameObject);
		private PrototypePlayer[] mPlayers = null;
		private PrototypePlayer mCurrentPlayer = null;

		public static System.Action OnPlayerInitialized = null;

		public static PrototypePlayer pCurrentPlayer
		{
			get { return Singleton<AvatarManager>.Instance.mCurrentPlayer; }
		}

		public static string GetCurrentGender()
		{
			return (UserData.pIsMale ? "Male" : "Female");
		}

		#region | ---- Public Methods----
		public void Init()
		{
			ResourceManager.Load(mBundlePath, OnPlayerWorldBundleLoad, ResourceManager.ResourceType.Object, null, true, true);
		}

		public void PickPlayerWithGender(bool isMale = true, bool usePreviousTransforms = false)
		{
			if (mPlayers == null) {
				return;
			}

			string grip = isMale ? "Male" : "Female";

			// Asking for the gender already shown returns early, so the save, the Mannequin and
			// aligner setup and the event are not repeated.
			if (mCurrentPlayer != null && mCurrentPlayer.tag == grip) {
				return;
			}

			// Copying the pose needs a previous player, so on the first pick this is forced to
			// false.
			usePreviousTransforms &= (mCurrentPlayer != null);

			for (int i = 0; i < mPlayers.Length; i++) 
			{
				// Each player with the matching tag is activated in turn and the last one becomes
				// current, while all others are hidden. If none matches, mCurrentPlayer keeps its
				// previous value.
				if (mPlayers[i].tag.Equals(grip)) 
				{
					if (usePreviousTransforms) {
						mPlayers[i].transform.position = mCurrentPlayer.transform.position;
						mPlayers[i].transform.eulerAngles = mCurrentPlayer.transform.eulerAngles;
					}
					mCurrentPlayer = mPlayers[i];
					mCurrentPlayer.gameObject.SetActive (true);
					UserData.pInstance.SaveGenderType (isMale, true);
				} 
				else 
				{
					mPlayers[i].gameObject.SetActive (false);
				}
			}

			Log ("Picked player " +mCurrentPlayer.name + " for gender " + GetCurrentGender());

			Singleton<Mannequin>.Instance.Init ();
			Singleton<PlayerModelAligner>.Instance.Init ();

			// When the pose was carried over, the new player's animation is restarted.
			if (usePreviousTransforms) {
				mCurrentPlayer.pAnimation.Stop ();
				mCurrentPlayer.pAnimation.Play ();
			}

			if (OnPlayerInitialized != null) {
				OnPlayerInitialized ();
			}
		}

		public void SetPlayerPosition(bool isMale, Vector3 inPosition, string inAnimationName="")
		{
			string grip = isMale ? "Male" : "Female";
			// Unlike PickPlayerWithGender, only the first match is shown and moved, the other
			// players keep their active state, and mCurrentPlayer is not changed.
			for (int i = 0; i < mPlayers.Length; i++) 
			{
				if (mPlayers[i].tag.Equals(grip)) 
				{
					mPlayers[i].gameObject.SetActive (true);
					mPlayers[i].transform.position = inPosition;
					mPlayers[i].pAnimation.Play(inAnimationName);
					break; 
				}
			}
		}
		#endregion

		void Awake () 
		{
			RegisterSingleton (this);
		}

		#region | ---- Private Methods ----
		void OnPlayerWorldBundleLoad(ResourceEvent inEvent, string inURL, object inObject, object inUserData) 
		{
			if(inEvent == ResourceEvent.COMPLETE)
			{
				Log ("Player world loaded successfully at path : " + inURL);
				// The world is instantiated only once, so a later completed load just picks the
				// saved gender again.
				if ( mPlayerWorld == null ) 
				{
					mPlayerWorld = UnityEngine.Object.Instantiate (inObject as GameObject);
					mPlayerWorld.name = "PlayerWorld";
					mPlayerWorld.transform.parent = GameObject.Find ("[CONTENT]").transform;
					mPlayers = mPlayerWorld.GetComponentsInChildren<PrototypePlayer> (true);
					ResourceManager.Unload (mBundlePath, false, false);
				}
				PickPlayerWithGender (UserData.pIsMale, false);
			}
			else if(inEvent == ResourceEvent.ERROR)
			{
				LogError ("Failed to load player world at path " + inURL);
			}
		}

		void PickRandomGender()
		{
			// The integer Range excludes its maximum, so the index lies in 0 to Length-1.
			int _randomPlayer = UnityEngine.Random.Range (0, mPlayers.Length);
			for (int i = 0; i < mPlayers.Length; i++) 
			{
				if (i != _randomPlayer) {
					mPlayers [i].gameObject.SetActive (false);
				} else {
					mCurrentPlayer = mPlayers [i];
					mCurrentPlayer.gameObject.SetActive (true);
				}
			}
			// A tag of "Male" saves male, and any other tag saves female.
			UserData.pInstance.SaveGenderType (mCurrentPlayer.tag.Equals("Male")?true:false, true);
		}

		void Log(string inMessage)
		{
			CGDebug.Log ("[AvatarManager] ~~> " + inMessage, CGDebug.Mask.Gameplay, CGDebug.Priority.Low);
		}

		void LogError(string inMessage)
		{
			CGDebug.LogError ("[AvatarManager] ~~> " + inMessage, CGDebug.Mask.Gameplay, CGDebug.Priority.High);
		}
		#endregion
	}
}
