/*
 * Handlers for animation events that play sound effects on the SFX channel. PlayFootstep chooses
 * one of three footstep arrays from the shoe ID that Init caches, so Init must run before it.
 * After DeInit the ID is null, and the switch falls to the default player footsteps.
 */
using UnityEngine;

public class AudioToolkitAnimationEvents : MonoBehaviour
{
	public SelneRa.AudioItem[] _ClownFootsteps;
	public SelneRa.AudioItem[] _CowBoyFootsteps;
	public SelneRa.AudioItem[] _PlayerFootsteps;

	private string PlayerShoes;

	public void Init()
	{
		PlayerShoes = Singleton<Mannequin>.Instance.shoes.ID;
	}

	public void PlaySound(string soundId)
	{
		SelneRa.AudioController.PlaySFX(soundId, false, "SFX");
	}

	public void PlayFootstep()
	{
		// Only the two exact shoe IDs below pick a special set. Any other ID, including null, uses
		// _PlayerFootsteps.
		switch (PlayerShoes)
		{
		case "Clown_01_Shoes":
			SelneRa.AudioController.PlaySFX (_ClownFootsteps, "SFX");
			break;
		case "CowBoy_Shoes":
			SelneRa.AudioController.PlaySFX (_CowBoyFootsteps, "SFX");
			break;
		default:
			SelneRa.AudioController.PlaySFX (_PlayerFootsteps, "SFX");
			break;
		}
	}

	public void PlayJump()
	{
		SelneRa.AudioController.PlaySFX("FootstepJump", false, "SFX");
	}

	public void DeInit()
	{
		PlayerShoes = null;
	}
}
