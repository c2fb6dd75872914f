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
		public static int sleepTimeout { get; set; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}
}
