/*
 * Loads one cut-scene prefab at a time and announces its start and end through static events. A
 * singleton, found or created on first use, holds the running cutscene, and the static entry
 * points delegate to it. StartMovie bumps a request counter and sends it with the load; the
 * completion handler acts only for the newest request while loading is still flagged, so an older
 * or stopped load is unloaded without being shown. A valid load replaces any running cutscene,
 * runs it with the caller's parameters, then raises OnMovieStart.
 */
using UnityEngine;
using SelneRa.UI;

namespace SelneRa.SoccerHeroes.Cutscene
{
	public class CutsceneManager : MonoBehaviour {
		#region Public static properties
		public static System.Action OnMovieFinished = null;

		//Movie has been launched
		public static System.Action<CutSceneBase> OnMovieStart = null;
		#endregion
		
		#region Public properties
		/// <summary>
		/// Reading this goes through pInstance, so it creates the manager if none exists.
		/// </summary>
		public static bool IsMovieAlive {
			get {
				return pInstance.mIsMovieAlive;
			}
		}
		#endregion
		
		#region Private static variables
		private static bool mIsLoadingMovie = false;
		/// <summary>
		/// Incremented per StartMovie; a completion carrying another ID was superseded. Example:
		/// start A gets 1 and B gets 2, so A arriving is ignored and only B is shown.
		/// </summary>
		private static int mLoadRequestId = 0;
		#endregion
		
		#region Private variables
		private CutSceneBase mCurrentCutscene;
		
		//Cutscene is running
		private bool mIsMovieAlive = false;
		#endregion
		
		#region Instance vars
		private static CutsceneManager mInstance = null;
		#endregion
		
		#region Static properties
		/// <summary>
		/// Looks for an existing manager in the scene before creating a new GameObject for one.
		/// </summary>
		private static CutsceneManager pInstance {
			get {
				if (mInstance == null) {
					mInstance = FindObjectOfType<CutsceneManager>();
					if (mInstance == null) {
						//Create New Object
						GameObject go	=	new GameObject("CutSceneManager");
						mInstance		=	go.AddComponent<CutsceneManager>();
					}
				}
				return mInstance;
			}
		}
		#endregion
		
		#region Public functions
		
		//Returns the current cutscene if any
		public static T GetCurrentMovie<T>() where T : CutSceneBase {
			if (pInstance.mCurrentCutscene != null) {
				// The cast throws if the running cutscene is not a T.
				return (T)pInstance.mCurrentCutscene;
			}

			return null;
		}

		//Startc cutscene
		public static void StartMovie(string movieUrl, GameObject parent = null, params object[] parameters) {
			PlayerModelAligner.Instance.transform.position = new Vector3(1000.0f, 1000.0f, 100.0f);
			pInstance.ImplStartMovie(movieUrl, parent, parameters);
		}

		//Stops the cutscene if any is playing
		public static void StopMovie() {
			// With the flag cleared, a load still in flight is discarded when it completes.
			mIsLoadingMovie = false;
			pInstance.ImplStopMovie();
		}
		#endregion
		#region Private Methods
		
		//Start the cutscene
		private void ImplStartMovie(string movieUrl, GameObject parent, params object[] parameters) {
			Log(string.Format("Loading Movie Prefab, {0}", movieUrl));
	
			mLoadRequestId++;
			// The request ID travels with the load so the callback can tell stale completions
			// apart.
			object[] userData = new object[] { parent, parameters, mLoadRequestId};
			mIsLoadingMovie = true;
			SelneRa.ResourceManager.Load(movieUrl, pInstance.OnLoadingMovie, SelneRa.ResourceManager.ResourceType.Object,
			                               userData, true, false);
		}

		//Stops the current cutscene
		private void ImplStopMovie(bool silent = false) {
			if (mCurrentCutscene != null) {
				mCurrentCutscene.Delete();
				mIsMovieAlive = false;

				// With EnableCutscene on, OnMovieFinished fires only when a cutscene was removed;
				// with it off, the check below fires it on every stop, running or not.
				if (GameDataConfig.GetBool("EnableCutscene", false)) {
					if (OnMovieFinished != null) {
						OnMovieFinished();
					}
				}
			}
			else if (silent == false) {
				LogError("Ignoring stop, no movies running");
			}

			if (!GameDataConfig.GetBool("EnableCutscene", false)) {
				if (OnMovieFinished != null) {
					OnMovieFinished();
				}
			}
		}
		#endregion
		#region Resource callback functions
		
		//Called when bundle from the server is loaded
		private void OnLoadingMovie(SelneRa.ResourceEvent inEvent, string inURL, System.Object inObject, System.Object inUserdata) {
			switch (inEvent) {
				case (SelneRa.ResourceEvent.COMPLETE ): {
					bool isCurrentRequest = (int)((object[])inUserdata)[2] == mLoadRequestId;
					if (mIsLoadingMovie && isCurrentRequest) {
						// Removes the previous cutscene first; with EnableCutscene on, this also
						// raises OnMovieFinished for it.
						ImplStopMovie(true);
						//Load new cutscene
						GameObject movie = Instantiate(inObject as GameObject) as GameObject;
						mCurrentCutscene = movie.GetComponent<CutSceneBase>();
						
						// The layout is {parent, parameters, request id}, as packed in ImplStartMovie.
						object[] argArray = (object[])inUserdata;
						GameObject parent = argArray[0] != null ? (GameObject)argArray[0] : null;
						if (parent != null) {
							mCurrentCutscene.ParentTo(parent.transform);
						}
						
						Log(string.Format("{0} loaded movie successfully", inURL));
						
						object[] args = (object[])argArray[1];
						mCurrentCutscene.Run(args);
						
						AudioController.StopCategory("MainMenu");
						
						mIsMovieAlive = true;
						if (OnMovieStart != null) {
							OnMovieStart(mCurrentCutscene);
						}
						
						GuiManager.HideTransitionPanel(0.3f);
					}
					
					// Only the newest request clears the flag, so a stale completion cannot end a
					// load that is still pending.
					if (isCurrentRequest) {
						mIsLoadingMovie = false;
					}
					// The bundle is unloaded after every completion, whether or not its prefab was
					// used.
					SelneRa.ResourceManager.Unload(inURL, false, false);
				}
					break;
				case (SelneRa.ResourceEvent.ERROR):
					// A failed load hides the transition panel and then throws, so no cutscene
					// starts.
					GuiManager.HideTransitionPanel();
					throw new System.IO.FileNotFoundException(string.Format("FATAL ERROR!!! Failed to load the Cutscene data, {0}", inURL));
			}
		}
		#endregion
		
		#region Debug Tools
		
		//Log
		private static void Log(string message, CGDebug.Mask mask = CGDebug.Mask.None) {
			CGDebug.Log(string.Format("CutsceneManager Log: {0}", message), mask, CGDebug.Priority.Low);
		}

		//Log Error
		private static void LogError(string message, CGDebug.Mask mask = CGDebug.Mask.None) {
			CGDebug.LogError("CutsceneManager Log: " + message, mask, CGDebug.Priority.High);
		}
		#endregion
	}
}
