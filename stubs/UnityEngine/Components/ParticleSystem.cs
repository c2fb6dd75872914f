// Stand-in for the Unity engine: ParticleSystem (play state and main-module values; no particles).
namespace UnityEngine
{
	public enum ParticleSystemStopBehavior
	{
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
		internal float m_SimulationSpeed = 1f;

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

		/// <summary>
		/// This is empty because no particles are simulated; Unity removes the live particles.
		/// </summary>
		public void Clear()
		{
		}

		ParticleSystem[] Systems(bool withChildren)
		{
			if (!withChildren || gameObject == null)
				return new ParticleSystem[] { this };
			return GetComponentsInChildren<ParticleSystem>(true);
		}
	}
}
