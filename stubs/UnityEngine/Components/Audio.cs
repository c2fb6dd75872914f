// Stand-in for the Unity engine: AudioSource and AudioClip (play state follows Time.time; no sound).
using System;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public AudioClip()
		{
		}

		public int samples { get; private set; }
		public int frequency { get; private set; } = 44100;

		public float length
		{
			get { return frequency > 0 ? (float)samples / frequency : 0f; }
		}

		/// <summary>
		/// Only the name, sample count and frequency are kept: channels and stream are ignored,
		/// unlike Unity, whose clip keeps its channel count.
		/// </summary>
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip.samples = Math.Max(0, lengthSamples);
			clip.frequency = frequency;
			return clip;
		}
	}

	public class AudioSource : Behaviour
	{
		bool m_Playing;
		bool m_Paused;
		float m_Time;
		float m_Anchor;
		float m_Pitch = 1f;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;

		public float pitch
		{
			get { return m_Pitch; }
			set
			{
				Fold();
				m_Pitch = value;
			}
		}

		// Time runs with Time.time at the pitch; without loop the source stops when the clip's length has passed.
		void Fold()
		{
			if (m_Playing && !m_Paused)
				m_Time += (Time.time - m_Anchor) * Math.Abs(m_Pitch);
			m_Anchor = Time.time;
			if (m_Playing && clip != null && m_Time >= clip.length)
			{
				if (loop && clip.length > 0f)
					m_Time %= clip.length;
				else if (!loop)
				{
					m_Playing = false;
					m_Paused = false;
					m_Time = 0f;
				}
			}
		}

		public bool isPlaying
		{
			get
			{
				Fold();
				return m_Playing && !m_Paused;
			}
		}

		public void Play()
		{
			Fold();
			if (clip == null)
				return;
			m_Time = 0f;
			m_Playing = true;
			m_Paused = false;
			m_Anchor = Time.time;
		}

		public void PlayDelayed(float delay)
		{
			Play();
			m_Time = -Math.Max(0f, delay) * Math.Abs(m_Pitch);
		}

		public void Stop()
		{
			Fold();
			m_Playing = false;
			m_Paused = false;
			m_Time = 0f;
		}
	}
}
