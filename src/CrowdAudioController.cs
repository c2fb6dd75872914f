/*
 * Plays a match's crowd audio. Initialize takes the first CrowdAudio found, reshuffles the
 * voice-over lists, picks stage-specific sound names, subscribes to CrowdManager and match-end
 * events, then starts the drones and stage song. Excitement events fade drone volume, loyalty
 * events restart a random crowd-sound coroutine, and goals and misses play voice-overs from
 * rotating cursors. Bullet time and UpdateCrowdPitch move all tracked sources to one shared
 * currentPitch. DeInit undoes the sounds, coroutines and crowd subscriptions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SelneRa;

public class CrowdAudioController : MonoBehaviour
{
	public float minCrowdVolume = 0.0f;
	public float maxCrowdVolume = 1.0f;
	public float endGameFadeOut = 0.1f;	
	public float bulletTimeAudioScale = 0.5f;
	/// <summary>
	/// Must be assigned before Initialize, which subscribes to its events and reads its loyalty.
	/// </summary>
	public CrowdManager crowdManager = null;
	
	public const float pitchScaleWaitTime = 0.5f;
		
	private AudioSource lowDroneObject = null;
	private AudioSource highDroneObject = null;
	/// <summary>
	/// Sources kept so pitch changes reach them, filled by AddMiss and the loyalty coroutine;
	/// HandleMatchEnd drops them without stopping them.
	/// </summary>
	private List<AudioSource> oneOffSounds = null;

	//STREET BALL SOUNDS
	private string droneSoundLow = "";
	/// <summary>
	/// Taken from the CrowdAudio asset; the default stage case sets it to null, so StartSFX skips
	/// the high drone.
	/// </summary>
	private AudioClip droneSoundHigh = null;
	private string kickFailSound = "";
	private AudioClip songTitle = null;
	private string[] loyaltySounds;
	private string mulliganSound = "";

	private string[] succesfulGoalSounds = new string[]
	{
		"VO_Terrific_Goal_4",
		"VO_Beautiful_7",
		"VO_Fantastic_7",
		"VO_Goal_3",
		"VO_Goal_14",
		"VO_Great_Shot_5",
		"VO_Great_Tekkers_4",
		"VO_Nice_Shot_2",
		"VO_Tekkers_6",
		"VO_Unbelievable_5",
		"VO_Unbelievable_Shot_6"
	};

	private string[] missGoalSounds = new string[]
	{
		"VO_Ouch_1",
		"VO_Missed_It_1",
		"VO_So_Close_6"

	};

	private List<string> mSuccesfulGoalSoundList = new List<string>();

	private List<string> mMissGoalSoundList = new List<string>();
	
	private string bulletTimeStartSound = "BulletTimeStart";
	private string bulletTimeEndSound = "FireworksExplode";
	
	private float defaultScaleTime = 1.0f;
	
	/// <summary>
	/// Bounds for the loyalty wait ceiling: loyalty 0 allows up to 45 seconds, loyalty 1 up to 3.
	/// </summary>
	private float loyaltyMaxWaitTime = 45.0f;
	private float loyaltyMinWaitTime = 3.0f;

	private float currentPitch;

	private int mAddGoalIndex, mMissGoalIndex = 0;

	private CrowdAudio mCrowdAudio = null;

	/// <summary>
	/// False from StartBulletTimeAudio until the game's pitch climbs back to currentPitch.
	/// </summary>
	private bool reachedCurrentPitch;

	#region Mono
	/// <summary>
	/// The lists are built only here, so Initialize's reshuffles never add duplicates.
	/// </summary>
	private void Awake()
	{
		for( int i = 0; i < succesfulGoalSounds.Length; i++ )
		{
			mSuccesfulGoalSoundList.Add( succesfulGoalSounds[i] );
		}	

		for( int i = 0; i < missGoalSounds.Length; i++ )
		{
			mMissGoalSoundList.Add( missGoalSounds[i] );
		}

		AudioController.OnAudioClipSoundEvent += OnAudioClipSoundEvent;
	}

	private void OnDestroy()
	{
		AudioController.OnAudioClipSoundEvent -= OnAudioClipSoundEvent;
	}

	/// <summary>
	/// When the intro song ends, its loop version takes over in the MatchLogic category.
	/// </summary>
	private void OnAudioClipSoundEvent( AudioClip clip, SoundEvent inEvent )
	{
		if( inEvent == SoundEvent.End && mCrowdAudio != null && clip == mCrowdAudio._Song )
		{
			AudioController.PlayMusic( mCrowdAudio._SongLoop, "MatchLogic", true );
		}
	}
	#endregion
	
	#region Public	
	public void Initialize( MatchData matchData )
	{
		CGDebug.Log( "CROWD AUDIO CONTROLLER: Initialize Called.", CGDebug.Mask.None, CGDebug.Priority.Low );

		CrowdAudio[] inCrowdAudio = Resources.FindObjectsOfTypeAll< CrowdAudio >();

		if( inCrowdAudio != null && inCrowdAudio.Length > 0 )
		{
			mCrowdAudio = inCrowdAudio[0];
		}

		// Returning here skips the subscriptions and sound start and leaves oneOffSounds null,
		// which AddMiss adds to.
		if( mCrowdAudio == null )
		{
			CGDebug.LogError( "Failed to Find CrowdAudio for stage : " + matchData.stage , CGDebug.Mask.None , CGDebug.Priority.High );
			return;
		}

		oneOffSounds = new List<AudioSource>();

		// The cursors are not reset, so a new match continues from the previous positions in the
		// new order.
		Utilities.ShuffleList<string>( mSuccesfulGoalSoundList ); 
		Utilities.ShuffleList<string>( mMissGoalSoundList ); 

		//SET SOUNDS
		droneSoundHigh = mCrowdAudio._DroneHigh;
		
		songTitle = mCrowdAudio._Song;
				
		// SnowCliff and OverSea keep whatever droneSoundLow and mulliganSound held before;
		// Street's loyalty list is empty, so Street, SnowCliff and OverSea get no loyalty sounds.
		switch(matchData.stage)
		{			
			case Stage.FTUE:
				droneSoundLow = "WorldCupCrowdLowDrone";
				kickFailSound = Sounds.KickFailNational;
				loyaltySounds = new string[] {};
				mulliganSound = "WorldCupMulligan";
				break;
			
			case Stage.Street:
				droneSoundLow = string.Empty;
				kickFailSound = Sounds.KickFailStreet;
				loyaltySounds = Sounds.LoyaltyStreet;
				mulliganSound = "FavellaMulligan";
			break;
	
			case Stage.Indoor:
				droneSoundLow = string.Empty;
				kickFailSound = Sounds.KickFailIndoor;
				loyaltySounds = Sounds.LoyaltyIndoor;
				mulliganSound = "JuniorMulligan";
			break;
	
			case Stage.National:
				droneSoundLow = string.Empty;
				kickFailSound = Sounds.KickFailNational;
				loyaltySounds = Sounds.LoyaltyNational;
				mulliganSound = "NationalMulligan";
				break;
			
			case Stage.SnowCliff:
				kickFailSound = Sounds.KickFailStreet;
				loyaltySounds = Sounds.LoyaltyStreet;
				break;

			case Stage.OverSea:
				kickFailSound = Sounds.KickFailStreet;
				loyaltySounds = Sounds.LoyaltyStreet;
				break;

			//no stage data loaded yet, default everything to null
			default:
				droneSoundLow = null;
				droneSoundHigh = null;
				kickFailSound = null;
				songTitle = null;			
				loyaltySounds = new string[] {};
				mulliganSound = null;
				break;
		}
		
		// DeInit removes these two handlers; calling Initialize again without DeInit would attach
		// them a second time.
		crowdManager.OnExcitementUpdate += HandleExcitementChange;
		crowdManager.OnLoyaltyUpdate += HandleLoyaltyChange;
		
		// HandleMatchEnd removes these itself, not DeInit, so they fire at most once per
		// Initialize.
		KOTournamentManager.OnLocalMatchEnded += HandleMatchEnd;
		SinglePlayerLogic.OnSinglePlayerMatchEnded += HandleMatchEnd;

		// Starts the loyalty cycle at once from the current loyalty instead of waiting for a
		// change.
		HandleLoyaltyChange(crowdManager.Loyalty);

		if(!AudioController.IsPlayingSound(droneSoundHigh))
		{
			StartSFX();
		}
		
		PlayNewMusicIfNeeded();		
	}
	
	/// <summary>
	/// Clearing the flag makes UpdateCrowdPitch hold the ramp's pitch; stopping by name keeps only
	/// one ramp running.
	/// </summary>
	public void StartBulletTimeAudio()
	{
		reachedCurrentPitch = false;
		StopCoroutine("AudioPitchScale");
		StartCoroutine("AudioPitchScale", "Down");
	}

	/// <summary>
	/// Pitch is not restored here; later UpdateCrowdPitch calls bring it back up.
	/// </summary>
	public void StopBulletTimeAudio()
	{
		StopCoroutine("AudioPitchScale");
		AudioController.Stop(bulletTimeStartSound);
		AudioController.PlaySFX(bulletTimeEndSound);
	}

	/// <summary>
	/// Skipped while the BonusShot power-up is active and in free-kick matches. The cursor wraps:
	/// with 11 names, index 10 is followed by 0.
	/// </summary>
	public void AddGoal( bool streakAchieved = false )
	{
		if( !PowerupManager.PowerupIsActive(PowerupType.BonusShot) && StageManager.CurrentMatchType != MatchData.Type.FREEKICK )
		{
			if( streakAchieved )
			{
				AudioController.PlayVO( mSuccesfulGoalSoundList[mAddGoalIndex], false );
			}
			else
			{
				AudioController.PlayVO( mSuccesfulGoalSoundList[mAddGoalIndex] , 60 );
			}
							
			if( mAddGoalIndex < succesfulGoalSounds.Length - 1 )
			{
				mAddGoalIndex ++;
			}
			else
			{
				mAddGoalIndex = 0;
			}
		}
	}

	/// <summary>
	/// The cursor advances only when PlayVO returns a source, but leaves the last index either way:
	/// with 3 names, a failed play at index 1 retries it, while index 2 always returns to 0.
	/// </summary>
	public void AddMiss()
	{
		if( !PowerupManager.PowerupIsActive(PowerupType.BonusShot) && StageManager.CurrentMatchType != MatchData.Type.FREEKICK )
		{
			bool missVOPlayed = AudioController.PlayVO( mMissGoalSoundList[mMissGoalIndex] , 
			                        					60 ) != null;

			if( mMissGoalIndex < missGoalSounds.Length - 1 && missVOPlayed )
			{
				mMissGoalIndex ++;
			}
			else if(mMissGoalIndex == missGoalSounds.Length - 1)
			{
				mMissGoalIndex = 0;
			}
			
			if( kickFailSound != null )
			{
				oneOffSounds.Add( AudioController.PlaySFX(kickFailSound) ); 
			}
		}
	}
	
	#endregion

	#region Event Handling
	
	private void HandleMatchEnd()
	{
		oneOffSounds = new List<AudioSource>();

		KOTournamentManager.OnLocalMatchEnded -= HandleMatchEnd;
		SinglePlayerLogic.OnSinglePlayerMatchEnded -= HandleMatchEnd;
	}

	/// <summary>
	/// Fades only when both drones exist and play and sound is not muted; the low drone exists only
	/// when droneSoundLow is non-empty.
	/// </summary>
	private void HandleExcitementChange(float newExcitementLevel)
	{
		CGDebug.Log("CROWD AUDIO CONTROLLER: Excitement changed to " + newExcitementLevel + "." , CGDebug.Mask.None , CGDebug.Priority.Low);

		if( lowDroneObject != null && highDroneObject != null &&
			lowDroneObject.isPlaying && highDroneObject.isPlaying &&
			!AudioController.SoundMuted )
		{
			StopCoroutine("ScaleDroneVolume");
			StartCoroutine("ScaleDroneVolume", defaultScaleTime); 
		}
	}
	
	private void HandleLoyaltyChange(float newLoyalty)
	{
		if(loyaltySounds.Length>0)
		{
			CGDebug.Log("CROWD AUDIO CONTROLLER: Loyalty changed to " + newLoyalty + "." , CGDebug.Mask.None , CGDebug.Priority.Low);
		
			StopCoroutine("GenerateLoyaltySounds");
			StartCoroutine("GenerateLoyaltySounds", newLoyalty);
		}
	}
	
	#endregion

	/// <summary>
	/// Pitch is clamped to 0.3 to 1. While the Down ramp owns the pitch, a lower game pitch is
	/// ignored and currentPitch is reapplied; once the game pitch reaches it, the ramp stops for
	/// good. Example: at currentPitch 0.8, newPitch 0.5 applies 0.8, then newPitch 0.9 applies 0.9
	/// and ends the ramp.
	/// </summary>
	public void UpdateCrowdPitch( float newPitch )
	{
		float inClampedPitch = 0f;

		//synchronize crowd to slow mo
		if( !reachedCurrentPitch )
		{
			if( newPitch < currentPitch )
			{
				inClampedPitch = Mathf.Clamp( currentPitch , 0.3f , 1f );
			}
			else
			{
				inClampedPitch = Mathf.Clamp( newPitch , 0.3f , 1f );

				StopCoroutine("AudioPitchScale");	
				reachedCurrentPitch = true;
			}
		}
		else
		{
			inClampedPitch = Mathf.Clamp( newPitch , 0.3f , 1f );
			StopCoroutine("AudioPitchScale");	
		}

		if( lowDroneObject != null )
			lowDroneObject.pitch = inClampedPitch;
			
		if( highDroneObject != null )
			highDroneObject.pitch = inClampedPitch;
		
		if( oneOffSounds != null )
		{
			foreach(AudioSource source in oneOffSounds)
			{
				if( source != null && source.clip != null )
					source.pitch = inClampedPitch;
			}
		}

		currentPitch = inClampedPitch;
	}

	public void DoRewind()
	{
		StopCoroutine("Rewind");
		StartCoroutine("Rewind");
	}

	/// <summary>
	/// Stops sounds and every coroutine on this component, then detaches from crowdManager when it
	/// is set.
	/// </summary>
	public void DeInit()
	{
		CGDebug.Log("CROWD AUDIO CONTROLLER: DeInit called.", CGDebug.Mask.None, CGDebug.Priority.Low);
		
		StopSFX();
		
		StopAllCoroutines();
		
		if(crowdManager!=null)
		{
			crowdManager.OnExcitementUpdate -= HandleExcitementChange;
			crowdManager.OnLoyaltyUpdate -= HandleLoyaltyChange;
		}
	}

	#region Private SFX Control
	
	/// <summary>
	/// Pitch resets to 1 even when muted; then no drones are created and excitement fades never
	/// run.
	/// </summary>
	private void StartSFX()
	{
		currentPitch = 1.0f;
		
		if( !AudioController.SoundMuted )
		{		
			if(!string.IsNullOrEmpty(droneSoundLow))
				lowDroneObject = AudioController.PlayMusic(droneSoundLow, "Enviormental", true);
			
			if( droneSoundHigh != null )
				highDroneObject = AudioController.PlayMusic(droneSoundHigh, "Enviormental", true);
		}
	}
	
	/// <summary>
	/// Stops tracked sources, then whole categories; clearing the fields leaves later pitch updates
	/// nothing to change.
	/// </summary>
	private void StopSFX()
	{	
		if( lowDroneObject != null )
			lowDroneObject.Stop();
		
		if( highDroneObject != null )
			highDroneObject.Stop();
		
		if( oneOffSounds != null )
		{
			foreach( AudioSource source in oneOffSounds )
			{
				if( source != null && source.clip != null )
					source.Stop();
			}
		}


		AudioController.StopCategory( "MatchLogic" );
		AudioController.StopCategory( "SFX" );
		AudioController.StopCategory( "Enviormental" );
		AudioController.Stop(bulletTimeEndSound);

		lowDroneObject = null;
		highDroneObject = null;
		oneOffSounds = new List<AudioSource>();
	}
	
	private void PlayNewMusicIfNeeded()
	{		
		if( !AudioController.IsPlayingMusic(songTitle) )
		{
			AudioController.PlayMusic( songTitle, "MatchLogic", true );	
		}
	}
	
	#endregion
	
	#region Private Co-routines
	
	/// <summary>
	/// Both drones target min + (max - min) * excitement: min 0, max 1 and excitement 0.4 give 0.4.
	/// The gap is split into transitionTime / fixedDeltaTime steps, 50 for 1 second at 0.02, each
	/// waiting one rendered frame. Reading both volumes needs both drones, which
	/// HandleExcitementChange checks; the last lines snap to the target.
	/// </summary>
	private IEnumerator ScaleDroneVolume(float transitionTime)
	{	
		string debugText = string.Empty;
		
		//calculate current crowd volume
		float newHighDroneVolume = (maxCrowdVolume - minCrowdVolume) * crowdManager.Excitement + minCrowdVolume;
		float newLowDroneVolume = (maxCrowdVolume - minCrowdVolume) * crowdManager.Excitement + minCrowdVolume;
		
		debugText = debugText + "CROWD AUDIO CONTROLLER: New Drone Volumes: " + newLowDroneVolume +  ", " + newHighDroneVolume;
		CGDebug.Log(debugText, CGDebug.Mask.None, CGDebug.Priority.Low);
		
		float deltaLowDroneVolume = (newLowDroneVolume - lowDroneObject.volume) / (transitionTime / Time.fixedDeltaTime);
		float deltaHighDroneVolume = (newHighDroneVolume - highDroneObject.volume) / (transitionTime / Time.fixedDeltaTime);

		int count = (int)(transitionTime / Time.fixedDeltaTime);

		while(count > 0)
		{
			if(lowDroneObject!=null)
				lowDroneObject.volume += deltaLowDroneVolume;
			
			if(highDroneObject!=null)
				highDroneObject.volume += deltaHighDroneVolume;
			
			yield return 0;
			count--;
		}
		
		if(lowDroneObject!=null)
			lowDroneObject.volume=newLowDroneVolume;

		if(highDroneObject!=null)
			highDroneObject.volume=newHighDroneVolume;
	}
		
	/// <summary>
	/// Down ramps over 1 second to bulletTimeAudioScale, Up over 0.3 seconds to 1: pitch 1, scale
	/// 0.5 and fixedDeltaTime 0.02 give 50 frame-long steps of -0.01. The step comes from the pitch
	/// before the pitchScaleWaitTime delay. Any other direction gives count 0 and only reapplies
	/// currentPitch.
	/// </summary>
	private IEnumerator AudioPitchScale(string direction)
	{
		float deltaPitch = 0f;
		float transitionTime = 0f;
		
		if( direction == "Down" )
		{
			transitionTime = 1.0f;
			deltaPitch = (currentPitch - bulletTimeAudioScale) / (transitionTime / Time.fixedDeltaTime) * -1.0f;
		}
		
		if( direction == "Up" )
		{
			transitionTime = 0.3f;
			deltaPitch = ( 1.0f - currentPitch ) / (transitionTime / Time.fixedDeltaTime);
		}
		
		yield return new WaitForSeconds(pitchScaleWaitTime);
		
		int count = (int)(transitionTime / Time.fixedDeltaTime);
		
		while(count > 0)
		{
			currentPitch += deltaPitch;
			
			if( lowDroneObject != null && lowDroneObject.isPlaying )
				lowDroneObject.pitch = currentPitch;
				
			if( highDroneObject != null && highDroneObject.isPlaying )
				highDroneObject.pitch = currentPitch;
			
			if( oneOffSounds != null )
			{
				foreach( AudioSource source in oneOffSounds )
				{
					if( source != null && source.clip != null )
						source.pitch = currentPitch;
				}
			}
			
			yield return 0;
			count--;
		}

		if( direction == "Down" )
		{
			currentPitch = bulletTimeAudioScale;
		}

		if( direction == "Up" )
		{
			currentPitch = 1.0f;
		}

		if( lowDroneObject )
			lowDroneObject.pitch = currentPitch;
		
		if( highDroneObject )
			highDroneObject.pitch = currentPitch;
		
		if( oneOffSounds != null )
		{
			foreach( AudioSource source in oneOffSounds )
			{
				if( source != null && source.clip != null )
					source.pitch = currentPitch;
			}
		}
	}
	
	/// <summary>
	/// The wait ceiling is 45 - 42 * loyalty, 24 seconds at loyalty 0.5, and each wait is a random
	/// fraction of it until the waits sum past 120 seconds. Truncating a float in 0 to Length -
	/// 0.01 gives indices 0, 1 or 2 for 3 names. New sources take the current pitch and are
	/// tracked.
	/// </summary>
	private IEnumerator GenerateLoyaltySounds(float newLoyalty)
	{
		if(loyaltySounds.Length<=0)
		{
			yield return null;
			yield break;
		}
	
		int soundIndex = 0;		
		float currentWaitMax = 0.0f;
		float currentWait = 0.0f;
		float secondsElapsed = 0.0f;
		AudioSource newSound = null;
		
		currentWaitMax = loyaltyMaxWaitTime - ((loyaltyMaxWaitTime - loyaltyMinWaitTime) * newLoyalty);
		
		while(secondsElapsed <= 120f)
		{
			currentWait = currentWaitMax * Random.value;
			CGDebug.Log("CROWD AUDIO CONTROLLER: Loyalty handler waiting for " + currentWait + " seconds.", CGDebug.Mask.None, CGDebug.Priority.Low);
			
			yield return new WaitForSeconds(currentWait);
			
			secondsElapsed += currentWait;
			
			soundIndex = (int)Random.Range(0.0f , loyaltySounds.Length - 0.01f);
			CGDebug.Log("CROWD AUDIO CONTROLLER: Loyalty handler playing sound " + loyaltySounds[soundIndex] + ".", CGDebug.Mask.None, CGDebug.Priority.Low);

			if( !string.IsNullOrEmpty( loyaltySounds[soundIndex] ) )
			{
				newSound = AudioController.PlaySFX( loyaltySounds[soundIndex] );
				
				if( newSound != null && newSound.clip != null )
				{
					if( currentPitch != 1.0f )
					{
						newSound.pitch = currentPitch;
					}
					
					oneOffSounds.Add( newSound );
				}
			}
		}
	}
	
	private IEnumerator Rewind()
	{
		yield return null;
		
		if( string.IsNullOrEmpty( mulliganSound ) )
		{
			yield return null;
		}
	}
	
	#endregion
}
