/// <summary>
/// The game's PhotonView: the view that identifies a networked player and carries its RPCs.
/// </summary>
public class CGPhotonView : PhotonView
{
}
