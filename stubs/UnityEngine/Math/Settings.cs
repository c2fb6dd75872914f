// Stand-in for the Unity engine: QualitySettings, RenderSettings and LightmapSettings, global render settings held as values.
using System;

namespace UnityEngine
{
	public static class QualitySettings
	{
		private static readonly string[] s_Names = new string[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		private static int s_Level = 2;

		public static string[] names { get { return (string[])s_Names.Clone(); } }

		public static int GetQualityLevel()
		{
			return s_Level;
		}

		public static void SetQualityLevel(int index)
		{
			SetQualityLevel(index, true);
		}

		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			if (index < 0 || index >= s_Names.Length)
			{
				return;
			}
			s_Level = index;
		}

		public static void IncreaseLevel()
		{
			SetQualityLevel(Math.Min(s_Level + 1, s_Names.Length - 1));
		}

		public static void DecreaseLevel()
		{
			SetQualityLevel(Math.Max(s_Level - 1, 0));
		}

		public static int vSyncCount { get; set; }
		public static int antiAliasing { get; set; }
		public static int pixelLightCount { get; set; }
		public static float shadowDistance { get; set; }
		public static float lodBias { get; set; }
		public static int masterTextureLimit { get; set; }
	}

	public static class RenderSettings
	{
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
		public static float ambientIntensity { get; set; } = 1f;
		public static bool fog { get; set; }
		public static Color fogColor { get; set; }
		public static float fogDensity { get; set; }
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; }
	}

	public enum LightmapsMode
	{
		NonDirectional = 0,
		CombinedDirectional = 1
	}

	public sealed class LightmapData
	{
		public Texture2D lightmapColor { get; set; }
		public Texture2D lightmapDir { get; set; }
		public Texture2D shadowMask { get; set; }
	}

	public static class LightmapSettings
	{
		private static LightmapData[] s_Lightmaps = new LightmapData[0];

		public static LightmapData[] lightmaps
		{
			get { return (LightmapData[])s_Lightmaps.Clone(); }
			set { s_Lightmaps = value != null ? (LightmapData[])value.Clone() : new LightmapData[0]; }
		}

		public static LightmapsMode lightmapsMode { get; set; }
	}
}
