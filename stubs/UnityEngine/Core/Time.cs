// Stand-in for the Unity engine: Time, advanced by a fixed step each frame (1/30 s, or 1/targetFrameRate when lower).
namespace UnityEngine
{
	public static class Time
	{
		static float s_TimeScale = 1f;
		static double s_Time;
		static double s_FixedTime;
		static double s_Realtime;
		static double s_LevelLoadTime;
		static bool s_InFixedStep;
		static double s_FrameSeconds = 1.0 / 30.0;

		public static float time
		{
			get { return (float)(s_InFixedStep ? s_FixedTime : s_Time); }
		}

		public static float deltaTime
		{
			get { return s_InFixedStep ? fixedDeltaTime : (float)s_FrameSeconds * s_TimeScale; }
		}

		public static float unscaledDeltaTime
		{
			get { return (float)s_FrameSeconds; }
		}

		/// <summary>
		/// This advances by the fixed frame length and PassRealtime in this stub, unlike Unity,
		/// where it follows the real clock.
		/// </summary>
		public static float realtimeSinceStartup
		{
			get { return (float)s_Realtime; }
		}

		public static float fixedTime
		{
			get { return (float)s_FixedTime; }
		}

		public static float fixedDeltaTime { get; set; } = 0.02f;


		public static float timeSinceLevelLoad
		{
			get { return (float)(s_Time - s_LevelLoadTime); }
		}

		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = value < 0f ? 0f : value; }
		}

		public static int frameCount { get; private set; }

		/// <summary>
		/// This value is stored but never read here, unlike Unity, where a nonzero captureFramerate
		/// makes each frame advance time by 1/captureFramerate.
		/// </summary>
		public static int captureFramerate { get; set; }

		internal static void Reset()
		{
			s_TimeScale = 1f;
			s_Time = 0;
			s_FixedTime = 0;
			s_Realtime = 0;
			s_LevelLoadTime = 0;
			s_InFixedStep = false;
			s_FrameSeconds = 1.0 / 30.0;
			fixedDeltaTime = 0.02f;
			captureFramerate = 0;
			frameCount = 0;
		}

		// Real time that passed with no frames (the app in the background).
		internal static void PassRealtime(double seconds)
		{
			s_Realtime += seconds;
		}

		// A frame lasts 1/30 s, or longer when Application.targetFrameRate asks for fewer frames a second.
		static double FrameSeconds
		{
			get { return Application.targetFrameRate > 0 && Application.targetFrameRate < 30 ? 1.0 / Application.targetFrameRate : 1.0 / 30.0; }
		}

		internal static void BeginFrame()
		{
			frameCount++;
			s_FrameSeconds = FrameSeconds;
			s_Realtime += s_FrameSeconds;
			s_Time += s_TimeScale * s_FrameSeconds;
		}

		internal static bool NextFixedStep()
		{
			if (fixedDeltaTime <= 0f || s_FixedTime + fixedDeltaTime > s_Time + 1e-6)
			{
				s_InFixedStep = false;
				return false;
			}
			s_FixedTime += fixedDeltaTime;
			s_InFixedStep = true;
			return true;
		}

		internal static void EndFixedSteps()
		{
			s_InFixedStep = false;
		}

		internal static void LevelLoaded()
		{
			s_LevelLoadTime = s_Time;
		}
	}
}
