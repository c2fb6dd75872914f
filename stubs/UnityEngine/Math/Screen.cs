// Stand-in for the Unity engine: Screen and SleepTimeout, the (virtual) display's settings.
namespace UnityEngine
{
	public static class Screen
	{
		private static int s_Width = 1080;
		private static int s_Height = 1920;

		public static int width { get { return s_Width; } }
		public static int height { get { return s_Height; } }
		public static float dpi { get { return 160f; } }
		public static bool fullScreen { get; set; }
		public static int sleepTimeout { get; set; }

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			s_Width = width;
			s_Height = height;
			fullScreen = fullscreen;
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}
}
