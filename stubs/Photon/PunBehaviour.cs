// Stand-in for Photon PUN's Photon.PunBehaviour: a MonoBehaviour with the Photon callbacks to override.
using ExitGames.Client.Photon;

namespace Photon
{
	public class PunBehaviour : UnityEngine.MonoBehaviour
	{
		public virtual void OnJoinedLobby()
		{
		}

		public virtual void OnJoinedRoom()
		{
		}

		public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient)
		{
		}

		public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
		{
		}

		public virtual void OnUpdatedFriendList()
		{
		}

		public virtual void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
		{
		}

		public virtual void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
		{
		}
	}
}
