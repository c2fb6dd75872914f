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

		/// <summary>
		/// Ignores applyExpensiveChanges and only stores the index, whereas Unity also applies the
		/// level's settings, and applies the costly ones only when that flag is true.
		/// </summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			if (index < 0 || index >= s_Names.Length)
			{
				return;
			}
			s_Level = index;
		}
	}

	public static class RenderSettings
	{
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
	}

	public enum LightmapsMode
	{
		NonDirectional = 0,
	}

	public sealed class LightmapData
	{
		public Texture2D lightmapColor { get; set; }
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
