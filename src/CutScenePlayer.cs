/*
 * Adds warm-up animations to the cut-scene avatar, cycling through them with one index shared by
 * all instances.
 */
using UnityEngine;

using SelneRa.UI;

public class CutScenePlayer : CutSceneAvatar {
	public UIProfilePicture3D _ProfilePicture;
	public string[] _WarmupAnims;

	/// <summary>
	/// Static, -1 means nothing picked yet; any instance's OnDestroy resets it.
	/// </summary>
	private static int pWarmupAnimIndex = -1;
	
	//Player warming up play
	public void PlayWarmingUpAnim() {
		if (pWarmupAnimIndex == -1) {
			pWarmupAnimIndex = Random.Range(0, _WarmupAnims.Length);
		}else {
			// With three animations, index 2 wraps to 0.
			pWarmupAnimIndex++;
			if (pWarmupAnimIndex >= _WarmupAnims.Length) {
				pWarmupAnimIndex = 0;
			}
		}
		_Animation.Play(_WarmupAnims[pWarmupAnimIndex]);
	}

	private void PlayNextIdle() {
	}

	//Play Anim
	private void PlayAnim() {
	}

	//on destroy
	protected override void OnDestroy () {
		base.OnDestroy ();
		pWarmupAnimIndex = -1;
	}
}
