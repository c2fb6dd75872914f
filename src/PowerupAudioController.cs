/*
 * Plays power-up audio for a shot from five flags: AddPower sets them and plays selection sounds,
 * PlayKickSFX and PlayGoalSFX choose flight and goal sounds from them, and Init or DeInit clear
 * them. The flags stay set until then, so they carry across kicks.
 */
using UnityEngine;
using SelneRa;

public class PowerupAudioController : MonoBehaviour
{
	private bool fireballUsed;
	private bool iceballUsed;
	private bool magnetballUsed;
	private bool multiballUsed;
	private bool goldenballUsed;
	
	public void Init()
	{		
		fireballUsed = false;
		iceballUsed = false;
		magnetballUsed = false;
		multiballUsed = false;
		goldenballUsed = false;
	}
	
	public void DeInit()
	{			
		StopAllPowerupSFX();

		Init();
	}

	/// <summary>
	/// Unrecognised names do nothing; the fire and magnet loops start only on the first selection
	/// since the last Init.
	/// </summary>
	public void AddPower(string PowerType)
	{
		switch (PowerType)
		{
		case "Fireball":
			AudioController.PlaySFX(Sounds.SelectingFireBooster);
			
			if(!fireballUsed)
				AudioController.PlayMusic(Sounds.FireBallBurningLoop, "Music", true, 1.0f);
			
			fireballUsed = true;
			break;
		
		case "Iceball":
			AudioController.PlaySFX(Sounds.SelectingIceBooster);
			iceballUsed = true;
			break;
		
		case "Magnetball":
			AudioController.PlaySFX("MagnetballCharge");
			
			if(!magnetballUsed)
				AudioController.PlayMusic("MagnetballHumLoop", "Music", true, 1.0f);
			
			magnetballUsed = true;
			break;
		
		case "Multiball":
			AudioController.PlaySFX(Sounds.SelectingMultiBooster);
			multiballUsed = true;
			break;

		case "Goldenball":
			AudioController.PlaySFX("GoldenballIgnite");
			goldenballUsed = true;
		break;
		}
	}
	
	public void PlayKickSFX()
	{
		// Stops the two loops first; the magnet and golden power-ups have no flight sound.
		StopAllPowerupSFX();

		if(fireballUsed)
			AudioController.PlaySFX(Sounds.FireBallFlying);
		
		if(iceballUsed)
			AudioController.PlaySFX(Sounds.IceBallFlying);
		
		if(multiballUsed)
			AudioController.PlaySFX(Sounds.MultiBallFlying);
	}
	
	public void PlayGoalSFX()
	{
		bool goalBurstPlayed = false;
		
		// All five together play one combined sound instead of the separate bursts.
		if(fireballUsed && iceballUsed && magnetballUsed && multiballUsed && goldenballUsed)
			AudioController.PlaySFX("NukeItFromOrbit");
		else
		{
			if(fireballUsed)
			{
				AudioController.PlaySFX(Sounds.FireBallUsed);
				goalBurstPlayed = true;
			}
			if(iceballUsed)
			{
				AudioController.PlaySFX(Sounds.IceBallUsed);
				goalBurstPlayed = true;
			}
			if(multiballUsed)
			{
				AudioController.PlaySFX(Sounds.MultiBallUsed);
				goalBurstPlayed = true;
			}
			if( goldenballUsed )
			{
				AudioController.PlaySFX("GoldenballAsplode");
				goalBurstPlayed = true;
			}
			if(magnetballUsed)
			{
				// The magnet explosion plays only if no other burst did; its dissipate sound
				// always plays.
				if(!goalBurstPlayed)
					AudioController.PlaySFX("MagnetballExplode");
				
				AudioController.PlaySFX("MagnetballDissipate");
			}
		}
	}
	
	/// <summary>
	/// Stops just the two loops that AddPower starts.
	/// </summary>
	private void StopAllPowerupSFX()
	{
		AudioController.StopMusic( Sounds.FireBallBurningLoop );
		AudioController.StopMusic( "MagnetballHumLoop" );
	}
}
