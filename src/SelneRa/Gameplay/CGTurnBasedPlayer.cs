/*
 * Photon player that receives turn callbacks; TurnBegan does nothing here, and subclasses override
 * it to react to a new turn.
 */
#region References

#endregion

namespace SelneRa.Gameplay
{
	public class CGTurnBasedPlayer : CGPhotonPlayer, ITurnBasedPlayerCallback
    {
		#region Implementation (Public)

		#endregion Implementation(Public)

		#region Implementation (Callbacks/Virtuals)
		public virtual void TurnBegan(int turn)
		{

		}
		#endregion Implementation(Callbacks/Virtuals)

	}
}
