/*
 * On click, it passes a callback that starts a nearby-player challenge on the play-with-friends
 * panel instance.
 */
using UnityEngine;

public class UiFriends : MonoBehaviour {

	public void OnClickPlayWithNearByPlayers()
	{
		UiPlayWithFriends.OnInstance((obj) => {
			obj.OnChallengeNearby();
		});

	}
}
