// Stand-in for the Unity engine: LayerMask, a bit mask of layers, and the layer name table.
namespace UnityEngine
{
	public struct LayerMask
	{
		// Unity's built-in layers; user layers 8-31 have no names unless the project defines them.
		private static readonly string[] s_LayerNames = new string[32]
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"", "", "", "", "", "", "", "",
			"", "", "", "", "", "", "", "",
			"", "", "", "", "", "", "", ""
		};

		private int m_Mask;

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

		public static string LayerToName(int layer)
		{
			if (layer < 0 || layer >= s_LayerNames.Length)
			{
				return "";
			}
			return s_LayerNames[layer];
		}

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
			{
				return -1;
			}
			for (int i = 0; i < s_LayerNames.Length; i++)
			{
				if (s_LayerNames[i] == layerName)
				{
					return i;
				}
			}
			return -1;
		}
	}
}
