using UnityEngine;

namespace SelneRa.SoccerHeroes.Gameplay.Avatar
{
	/// <summary>
	/// Sits on a player model of the player world and names the parts the Mannequin dresses: the bone
	/// root and the renderers of each clothing slot, the body and the ball.
	/// </summary>
	public class AvatarView : MonoBehaviour
	{
		public Transform _Root;
		public SkinnedMeshRenderer _ShirtRenderer;
		public SkinnedMeshRenderer _ShortsRenderer;
		public SkinnedMeshRenderer _SocksRenderer;
		public SkinnedMeshRenderer _ShoesRenderer;
		public SkinnedMeshRenderer _SkinRenderer;
		public MeshRenderer _BallRenderer;
	}
}
