/*
 * A friend avatar on the map; SetSlot hands placement to UIMapAvatarController.SetFriend.
 */
using UnityEngine;

namespace SelneRa.SoccerHeroes.UI
{
	public class UIFriendAvatar : UIMapAvatar
	{
		public static void	SetSlot(MapSlot slot, string userid)
			{
				UIMapAvatarController.SetFriend( slot, userid );
			}
	}
}
