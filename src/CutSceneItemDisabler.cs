/*
 * Hides the listed objects while a cut scene plays: they are deactivated when CutsceneManager
 * raises OnMovieStart and reactivated on OnMovieFinished. Each handler unsubscribes after its
 * first call, and OnDestroy removes only the subscriptions that have not fired yet, so the static
 * events keep no handler of a destroyed component.
 */
using UnityEngine;

public class CutSceneItemDisabler : MonoBehaviour {
	public GameObject[] _ObjectsToDisable;
	
	private bool mMovieStarted;
	private bool mMovieFinished;

	protected void Awake() {
		SelneRa.SoccerHeroes.Cutscene.CutsceneManager.OnMovieStart += HandleCutSceneStarted;
		SelneRa.SoccerHeroes.Cutscene.CutsceneManager.OnMovieFinished += HandleCutSceneFinished;
	}
	
	protected void OnDestroy() {
		if (!mMovieStarted) {
			SelneRa.SoccerHeroes.Cutscene.CutsceneManager.OnMovieStart -= HandleCutSceneStarted;
		}
		
		if (!mMovieFinished) {
			SelneRa.SoccerHeroes.Cutscene.CutsceneManager.OnMovieFinished -= HandleCutSceneFinished;
		}
	}
	
	private void HandleCutSceneStarted(SelneRa.SoccerHeroes.Cutscene.CutSceneBase cutSceneBase) {
		mMovieStarted = true;
		
		HandleObjectState(false);
		
		//Unregister
		SelneRa.SoccerHeroes.Cutscene.CutsceneManager.OnMovieStart -= HandleCutSceneStarted;
	}
	
	private void HandleCutSceneFinished() {
		mMovieFinished = true;
		
		HandleObjectState(true);
		
		//Unregister
		SelneRa.SoccerHeroes.Cutscene.CutsceneManager.OnMovieFinished -= HandleCutSceneFinished;
	}
	
	private void HandleObjectState(bool enable) {
		// A null array and null entries are skipped.
		if(_ObjectsToDisable != null)
		{
			for(int w = 0; w < _ObjectsToDisable.Length; w++)
			{
				if(_ObjectsToDisable[w] != null)
				{
					_ObjectsToDisable[w].SetActive(enable);
				}
			}
		}
	}
}
