// Stand-in for the Unity engine: ParticleSystem (play state and main-module values; no particles).
namespace UnityEngine
{
	public enum ParticleSystemStopBehavior
	{
		StopEmittingAndClear = 0,
		StopEmitting = 1
	}

	public class ParticleSystem : Component
	{
		bool m_Playing;
		bool m_Paused;
		float m_Time;
		float m_Anchor;

		internal float m_Duration = 5f;
		internal bool m_Loop = true;
		internal bool m_PlayOnAwake = true;
		internal float m_SimulationSpeed = 1f;
		internal float m_StartLifetime = 5f;
		internal float m_StartSpeed = 5f;
		internal float m_StartSize = 1f;
		internal Color m_StartColor = Color.white;
		internal int m_MaxParticles = 1000;

		public struct MainModule
		{
			readonly ParticleSystem m_System;

			internal MainModule(ParticleSystem system)
			{
				m_System = system;
			}

			public float duration
			{
				get { return m_System.m_Duration; }
				set { m_System.m_Duration = value; }
			}

			public bool loop
			{
				get { return m_System.m_Loop; }
				set { m_System.m_Loop = value; }
			}

			public bool playOnAwake
			{
				get { return m_System.m_PlayOnAwake; }
				set { m_System.m_PlayOnAwake = value; }
			}

			public float simulationSpeed
			{
				get { return m_System.m_SimulationSpeed; }
				set { m_System.Fold(); m_System.m_SimulationSpeed = value; }
			}

			public float startLifetime
			{
				get { return m_System.m_StartLifetime; }
				set { m_System.m_StartLifetime = value; }
			}

			public float startSpeed
			{
				get { return m_System.m_StartSpeed; }
				set { m_System.m_StartSpeed = value; }
			}

			public float startSize
			{
				get { return m_System.m_StartSize; }
				set { m_System.m_StartSize = value; }
			}

			public Color startColor
			{
				get { return m_System.m_StartColor; }
				set { m_System.m_StartColor = value; }
			}

			public int maxParticles
			{
				get { return m_System.m_MaxParticles; }
				set { m_System.m_MaxParticles = value; }
			}
		}

		public MainModule main
		{
			get { return new MainModule(this); }
		}

		// Playback time runs with Time.time; a non-looping system stops once its duration has passed.
		void Fold()
		{
			if (m_Playing && !m_Paused)
				m_Time += (Time.time - m_Anchor) * m_SimulationSpeed;
			m_Anchor = Time.time;
			if (m_Playing && !m_Loop && m_Time >= m_Duration)
			{
				m_Playing = false;
				m_Paused = false;
				m_Time = m_Duration;
			}
		}

		public float time
		{
			get
			{
				Fold();
				return m_Loop && m_Duration > 0f ? m_Time % m_Duration : m_Time;
			}
			set
			{
				Fold();
				m_Time = value;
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

		public bool isPaused
		{
			get
			{
				Fold();
				return m_Playing && m_Paused;
			}
		}

		public bool isStopped
		{
			get
			{
				Fold();
				return !m_Playing;
			}
		}

		public bool isEmitting
		{
			get { return isPlaying; }
		}

		public int particleCount
		{
			get { return 0; }
		}

		public void Play()
		{
			Play(true);
		}

		public void Play(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps.Fold();
				if (!ps.m_Playing)
					ps.m_Time = 0f;
				ps.m_Playing = true;
				ps.m_Paused = false;
			}
		}

		public void Pause()
		{
			Pause(true);
		}

		public void Pause(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps.Fold();
				if (ps.m_Playing)
					ps.m_Paused = true;
			}
		}

		public void Stop()
		{
			Stop(true);
		}

		public void Stop(bool withChildren)
		{
			Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
		}

		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps.Fold();
				ps.m_Playing = false;
				ps.m_Paused = false;
				ps.m_Time = 0f;
			}
		}

		public void Clear()
		{
		}

		public void Clear(bool withChildren)
		{
		}

		public void Emit(int count)
		{
		}

		public void Simulate(float t)
		{
			Fold();
			m_Time += t;
		}

		ParticleSystem[] Systems(bool withChildren)
		{
			if (!withChildren || gameObject == null)
				return new ParticleSystem[] { this };
			return GetComponentsInChildren<ParticleSystem>(true);
		}
	}
}
