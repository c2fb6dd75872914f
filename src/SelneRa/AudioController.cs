/*
 * Plays every sound on a new AudioSource, each under its own GameObject below one host object.
 * Each sound is recorded in a static list that the stop, query, mute and volume calls scan. Clips
 * are cached by name. Play applies the current mute switch and the music volume when a sound
 * starts. Changing a switch or the volume updates the sounds already playing. The host's Update
 * drops sources that have stopped, destroys their objects and reports End for each. Init creates
 * the host and marks the controller ready. The play calls create the host themselves if needed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace SelneRa
{
	/// <summary>
	/// The game's sound API. Every sound plays on its own AudioSource under one object kept across
	/// scene loads, tagged with its name, a category ("SFX", "Music", "MainMenu", "VO"...) and a kind
	/// (sound effect, music or voice-over) whose mute switch applies to it. Clips named by string come
	/// from Resources/Audio/&lt;name&gt; (a missing clip is a blank one). OnAudioClipSoundEvent reports
	/// Start when a clip starts and End when a clip that does not loop has played out (not when it is
	/// stopped). The mute switches are kept in PlayerPrefs.
	/// </summary>
	public class AudioController : MonoBehaviour
	{
		/// <summary>
		/// The folder is prefixed to the sound name to form the Resources path.
		/// </summary>
		public const string CLIP_FOLDER = "Audio/";
		private const string MUSIC_MUTED_KEY = "MusicMuted";
		private const string SOUND_MUTED_KEY = "SoundMuted";
		private const string VO_MUTED_KEY = "VOMuted";

		/// <summary>
		/// Each kind chooses which mute switch applies. Sound is also the default for IsMuted.
		/// </summary>
		private enum Kind
		{
			Sound = 0,
			Music,
			Voice
		}

		/// <summary>
		/// Volume keeps the volume the caller asked for, so MusicVolume can rescale music without
		/// compounding.
		/// </summary>
		private class PlayingSound
		{
			public string Name;
			public string Category;
			public Kind Kind;
			public float Volume;
			public AudioSource Source;
		}

		private static AudioController mInstance;
		private static bool mIsReady = false;
		private static float mMusicVolume = 1.0f;
		/// <summary>
		/// The clip cache and the list of playing sounds are static, so they are shared by all
		/// calls and outlive the host.
		/// </summary>
		private static readonly Dictionary<string, AudioClip> mClips = new Dictionary<string, AudioClip>();
		private static readonly List<PlayingSound> mPlaying = new List<PlayingSound>();

		public static event Action<AudioClip, SoundEvent> OnAudioClipSoundEvent;

		public static bool pIsReady
		{
			get { return mIsReady; }
		}

		public static void Init()
		{
			GetHost();
			mIsReady = true;
		}

		#region Mute and volume

		public static bool MusicMuted
		{
			// The switch is read from PlayerPrefs on every call, and a missing key means not
			// muted.
			get { return PlayerPrefs.GetInt(MUSIC_MUTED_KEY, 0) == 1; }
			set { SavePref(MUSIC_MUTED_KEY, value); }
		}

		public static bool SoundMuted
		{
			get { return PlayerPrefs.GetInt(SOUND_MUTED_KEY, 0) == 1; }
			set { SavePref(SOUND_MUTED_KEY, value); }
		}

		public static bool VOMuted
		{
			get { return PlayerPrefs.GetInt(VO_MUTED_KEY, 0) == 1; }
		}

		public static void ToggleMusicMute()
		{
			MusicMuted = !MusicMuted;
		}

		public static void ToggleSoundMute()
		{
			SoundMuted = !SoundMuted;
		}

		public static void ToggleVOMute()
		{
			// VOMuted has no setter, so the toggle writes through SavePref directly.
			SavePref(VO_MUTED_KEY, !VOMuted);
		}

		/// <summary>
		/// Scales the volume of every music track, playing or to come.
		/// </summary>
		public static float MusicVolume
		{
			get { return mMusicVolume; }
			set
			{
				// For example, a track started at 0.8 plays at 0.4 under a music volume of 0.5. A
				// value of 2 clamps to 1, giving 0.8.
				mMusicVolume = Mathf.Clamp01(value);
				foreach (PlayingSound sound in mPlaying)
				{
					if (sound.Kind == Kind.Music && sound.Source != null)
					{
						sound.Source.volume = sound.Volume * mMusicVolume;
					}
				}
			}
		}

		private static void SavePref(string inKey, bool inValue)
		{
			PlayerPrefs.SetInt(inKey, inValue ? 1 : 0);
			// The value is saved at once, and then the sounds already playing are re-muted, so a
			// toggle takes effect immediately.
			PlayerPrefs.Save();
			ApplyMute();
		}

		private static bool IsMuted(Kind inKind)
		{
			switch (inKind)
			{
				case Kind.Music:
					return MusicMuted;
				case Kind.Voice:
					return VOMuted;
				default:
					return SoundMuted;
			}
		}

		private static void ApplyMute()
		{
			foreach (PlayingSound sound in mPlaying)
			{
				if (sound.Source != null)
				{
					sound.Source.mute = IsMuted(sound.Kind);
				}
			}
		}

		#endregion

		#region Play

		public static AudioSource PlaySFX(string inName, bool inLoop = false, string inCategory = "SFX", float inVolume = 1.0f, float inPitch = 1.0f, float inDelay = 0.0f)
		{
			if (string.IsNullOrEmpty(inName))
			{
				return null;
			}
			return Play(inName, GetClip(inName), Kind.Sound, inCategory, inLoop, inVolume, inPitch, inDelay);
		}

		/// <summary>
		/// Plays one of the variations, picked at random weighted by their Probability, with its own
		/// delay, loop, volume and pitch.
		/// </summary>
		public static AudioSource PlaySFX(AudioItem[] inItems, string inCategory = "SFX")
		{
			if (inItems == null)
			{
				return null;
			}

			// Items that are null or have no positive Probability are skipped, both in this sum
			// and in the pick below.
			int total = 0;
			foreach (AudioItem item in inItems)
			{
				if (item != null && item.Probability > 0)
				{
					total += item.Probability;
				}
			}
			if (total <= 0)
			{
				return null;
			}

			// The pick walks down the weights. For example, with weights 1 and 3 the total is 4. A
			// pick of 0 plays the first item. A pick of 2 passes the first item, becomes 1 and
			// plays the second.
			int pick = Random.Range(0, total);
			foreach (AudioItem item in inItems)
			{
				if (item == null || item.Probability <= 0)
				{
					continue;
				}
				if (pick < item.Probability)
				{
					return PlaySFX(item.Name, item.Loop, inCategory, item.Volume, item.Pitch, item.Delay);
				}
				pick -= item.Probability;
			}
			return null;
		}

		public static AudioSource PlayMusic(AudioClip inClip, string inCategory = "Music", bool inLoop = true, float inVolume = 1.0f)
		{
			if (inClip == null)
			{
				return null;
			}
			return Play(inClip.name, inClip, Kind.Music, inCategory, inLoop, inVolume, 1.0f, 0.0f);
		}

		public static AudioSource PlayMusic(string inName, string inCategory = "Music", bool inLoop = true, float inVolume = 1.0f)
		{
			if (string.IsNullOrEmpty(inName))
			{
				return null;
			}
			return Play(inName, GetClip(inName), Kind.Music, inCategory, inLoop, inVolume, 1.0f, 0.0f);
		}

		public static AudioSource PlayVO(string inName, bool inLoop = false, string inCategory = "VO", float inVolume = 1.0f, float inPitch = 1.0f)
		{
			if (string.IsNullOrEmpty(inName))
			{
				return null;
			}
			return Play(inName, GetClip(inName), Kind.Voice, inCategory, inLoop, inVolume, inPitch, 0.0f);
		}

		/// <summary>
		/// Plays the line with a chance of inChancePercent in 100; null when it is skipped.
		/// </summary>
		public static AudioSource PlayVO(string inName, int inChancePercent)
		{
			// The roll is an integer from 0 to 99. For example, a chance of 30 plays on 0-29, so
			// 30 times in 100. A chance of 0 never plays, and 100 or more always plays.
			if (Random.Range(0, 100) >= inChancePercent)
			{
				return null;
			}
			return PlayVO(inName);
		}

		/// <summary>
		/// Plays one of the lines, picked at random.
		/// </summary>
		public static AudioSource PlayVO(string[] inNames, bool inLoop = false, string inCategory = "VO", float inVolume = 1.0f, float inPitch = 1.0f)
		{
			if (inNames == null || inNames.Length == 0)
			{
				return null;
			}
			// Each line is equally likely, and the integer range excludes the length.
			return PlayVO(inNames[Random.Range(0, inNames.Length)], inLoop, inCategory, inVolume, inPitch);
		}

		public static AudioSource PlayVO(string[] inNames, VOType inType, string inCategory = "VO")
		{
			return PlayVO(inNames, false, inCategory);
		}

		private static AudioSource Play(string inName, AudioClip inClip, Kind inKind, string inCategory, bool inLoop, float inVolume, float inPitch, float inDelay)
		{
			AudioController host = GetHost();

			// Every call makes a new holder, so the same name can play several times at once. The
			// returned source is the handle for Stop(AudioSource).
			GameObject holder = new GameObject("Audio - " + inName);
			holder.transform.parent = host.transform;
			AudioSource source = holder.AddComponent<AudioSource>();
			source.playOnAwake = false;
			source.clip = inClip;
			source.loop = inLoop;
			source.pitch = inPitch;
			// Only music is scaled by the music volume.
			source.volume = inKind == Kind.Music ? inVolume * mMusicVolume : inVolume;
			source.mute = IsMuted(inKind);

			PlayingSound sound = new PlayingSound();
			sound.Name = inName;
			sound.Category = inCategory;
			sound.Kind = inKind;
			sound.Volume = inVolume;
			sound.Source = source;
			mPlaying.Add(sound);

			if (inDelay > 0.0f)
			{
				source.PlayDelayed(inDelay);
			}
			else
			{
				source.Play();
			}

			// Start is raised as soon as the play is requested, even when the play is delayed.
			RaiseEvent(inClip, SoundEvent.Start);
			return source;
		}

		private static AudioClip GetClip(string inName)
		{
			AudioClip clip;
			// A cached clip that has been destroyed compares equal to null in Unity, so it is
			// loaded again.
			if (mClips.TryGetValue(inName, out clip) && clip != null)
			{
				return clip;
			}

			clip = Resources.Load<AudioClip>(CLIP_FOLDER + inName);
			if (clip == null)
			{
				clip = AudioClip.Create(inName, 0, 1, 44100, false);
			}
			// Loaded and generated clips are named after the requested name and cached under it,
			// so later calls skip the Resources lookup.
			clip.name = inName;
			mClips[inName] = clip;
			return clip;
		}

		private static AudioController GetHost()
		{
			if (mInstance == null)
			{
				// Every recorded source was a child of the previous host, so the list is emptied
				// before a new host is made.
				mPlaying.Clear();
				GameObject go = new GameObject("AudioController");
				DontDestroyOnLoad(go);
				mInstance = go.AddComponent<AudioController>();
			}
			return mInstance;
		}

		private static void RaiseEvent(AudioClip inClip, SoundEvent inEvent)
		{
			if (OnAudioClipSoundEvent != null)
			{
				OnAudioClipSoundEvent(inClip, inEvent);
			}
		}

		#endregion

		#region Stop and query

		public static void Stop(string inName)
		{
			// This matches the name the sound was played under, which for PlayMusic(AudioClip) is
			// the clip's name.
			StopWhere(sound => sound.Name == inName);
		}

		public static void Stop(AudioClip inClip)
		{
			if (inClip == null)
			{
				return;
			}
			StopWhere(sound => sound.Source != null && sound.Source.clip == inClip);
		}

		public static void Stop(AudioSource inSource)
		{
			if (inSource == null)
			{
				return;
			}
			// Any source given is stopped, but only a source in the list has its object destroyed.
			inSource.Stop();
			StopWhere(sound => sound.Source == inSource);
		}

		public static void StopMusic(string inName)
		{
			// Only music matches here, so a sound effect with the same name keeps playing.
			StopWhere(sound => sound.Kind == Kind.Music && sound.Name == inName);
		}

		public static void StopCategory(string inCategory)
		{
			StopWhere(sound => sound.Category == inCategory);
		}

		public static bool IsPlayingSound(string inName)
		{
			return FindPlaying(sound => sound.Name == inName);
		}

		public static bool IsPlayingSound(AudioClip inClip)
		{
			if (inClip == null)
			{
				return false;
			}
			return FindPlaying(sound => sound.Source.clip == inClip);
		}

		public static bool IsPlayingMusic(AudioClip inClip)
		{
			if (inClip == null)
			{
				return false;
			}
			return FindPlaying(sound => sound.Kind == Kind.Music && sound.Source.clip == inClip);
		}

		private static bool FindPlaying(Predicate<PlayingSound> inMatch)
		{
			foreach (PlayingSound sound in mPlaying)
			{
				// Only sources playing right now count. An entry that finished this frame but was
				// not yet dropped by Update does not count.
				if (sound.Source != null && sound.Source.isPlaying && inMatch(sound))
				{
					return true;
				}
			}
			return false;
		}

		private static void StopWhere(Predicate<PlayingSound> inMatch)
		{
			// The list is walked backwards so that RemoveAt does not skip the next entry.
			for (int i = mPlaying.Count - 1; i >= 0; i--)
			{
				PlayingSound sound = mPlaying[i];
				if (inMatch(sound))
				{
					mPlaying.RemoveAt(i);
					Release(sound);
				}
			}
		}

		private static void Release(PlayingSound inSound)
		{
			if (inSound.Source != null)
			{
				inSound.Source.Stop();
				// The whole holder object is destroyed, not just its AudioSource.
				Destroy(inSound.Source.gameObject);
			}
		}

		#endregion

		private void Awake()
		{
			// AddComponent in GetHost runs Awake immediately, so this sets mInstance before
			// GetHost assigns it.
			if (mInstance == null)
			{
				mInstance = this;
			}
		}

		/// <summary>
		/// Sounds that have played out leave the list; those that did not loop report End.
		/// </summary>
		private void Update()
		{
			// Only the host processes the shared list, so an extra AudioController cannot release
			// sounds or report them twice.
			if (mInstance != this)
			{
				return;
			}

			List<PlayingSound> ended = null;
			for (int i = mPlaying.Count - 1; i >= 0; i--)
			{
				PlayingSound sound = mPlaying[i];
				if (sound.Source == null || !sound.Source.isPlaying)
				{
					mPlaying.RemoveAt(i);
					if (ended == null)
					{
						ended = new List<PlayingSound>();
					}
					// Inserting at the front while walking backwards keeps the ended sounds in the
					// order they were played.
					ended.Insert(0, sound);
				}
			}

			if (ended == null)
			{
				return;
			}

			// Events are raised only after the list is updated, so a handler that plays or stops
			// sounds does not disturb the scan above.
			foreach (PlayingSound sound in ended)
			{
				AudioClip clip = sound.Source != null ? sound.Source.clip : null;
				Release(sound);
				RaiseEvent(clip, SoundEvent.End);
			}
		}
	}
}
