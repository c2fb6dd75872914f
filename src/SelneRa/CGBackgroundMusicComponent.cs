using UnityEngine;

namespace SelneRa
{
	/// <summary>
	/// Background music component. To be used at scene's to set background track
	/// </summary>
	public class CGBackgroundMusicComponent : MonoBehaviour
	{
		public AudioClip _Intro;
		public AudioClip _Loop;
		
		/// <summary>
		/// Map our component events
		/// </summary>
		void OnEnable()
		{
			AudioController.OnAudioClipSoundEvent += HandleSoundEvent;
			PlayIntro();
		}

		/// <summary>
		/// Play our intro clip
		/// </summary>
		void PlayIntro()
		{
			// Skip if the intro or loop is already playing, so re-enabling this object does not
			// restart the music.
			if(AudioController.IsPlayingMusic(_Intro) == false && AudioController.IsPlayingMusic(_Loop) == false)
			{
				AudioController.PlayMusic(_Intro, "MainMenu", false, 1.0f);
			}			
		}
		
		/// <summary>
		/// Handle the sfx event
		/// </summary>
		/// <param name="clip">Clip.</param>
		/// <param name="inEvent">In event.</param>
		void HandleSoundEvent(AudioClip clip, SoundEvent inEvent)
		{
			// Any clip ending unmaps this handler, so the loop starts only if the intro is the
			// first clip to end.
			if(inEvent == SoundEvent.End && clip != null)
			{
				// Matched by clip name, not by reference.
				if(clip.name == _Intro.name)
				{
					// play looped track
					if(AudioController.IsPlayingMusic(_Loop) == false)
					{
						AudioController.PlayMusic(_Loop, "MainMenu", true, 1.0f);
					}
				}
				
				// unmap events
				AudioController.OnAudioClipSoundEvent -= HandleSoundEvent;
			}
		}
		
		/// <summary>
		/// Upon the game object becomes deactive, make sure to clean all events
		/// </summary>
		void OnDisable()
		{
			AudioController.OnAudioClipSoundEvent -= HandleSoundEvent;
		}
	}
}
