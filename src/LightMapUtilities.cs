/*
 * Reapplies saved lightmap data to the renderers under one or more GameObjects. Each
 * LightmapParams found in the hierarchy copies its index and scale/offset to the Renderer on the
 * same object and places its texture in a newly built lightmap array. That array then replaces all
 * of LightmapSettings.lightmaps, and the mode is set to non-directional.
 */
using System.Collections.Generic;
using UnityEngine;

public class LightMapUtilities
{
	public static void RestoreAll(GameObject inObj)
	{
		List<LightmapData> list = new List<LightmapData>();
		List<LightmapParams> list2 = new List<LightmapParams>(inObj.GetComponentsInChildren<LightmapParams>());

		foreach (LightmapParams current in list2)
		{
			Renderer component = current.gameObject.GetComponent<Renderer>();
			if (component == null)
			{
				continue;
			}
			component.lightmapIndex = current.lightmapIndex;
			component.lightmapScaleOffset = current.lightmapScaleOffset;
			// Pads the list with empty entries up to the index; for example, index 2 on an empty
			// list adds three entries. Indices that no component claims keep no texture, and if
			// two components share an index, the later one's texture is kept.
			while (list.Count <= current.lightmapIndex)
			{
				list.Add(new LightmapData());
			}
			list[current.lightmapIndex].lightmapColor = current.lightmapFar;
		}
		
		LightmapSettings.lightmaps = list.ToArray();
		LightmapSettings.lightmapsMode = LightmapsMode.NonDirectional;
	}

	public static void RestoreAll(params GameObject[] inObjects)
	{
		List<LightmapData> list = new List<LightmapData>();
		List<LightmapParams> list2 = new List<LightmapParams>();

		for (int i = 0; i < inObjects.Length; i++)
		{
			// Components from all objects are collected first, so the array built below covers
			// every object passed in.
			list2.AddRange(new List<LightmapParams>(inObjects[i].GetComponentsInChildren<LightmapParams>()));
		}

		foreach (LightmapParams current in list2)
		{
			Renderer component = current.gameObject.GetComponent<Renderer>();
			if (component == null)
			{
				continue;
			}
			component.lightmapIndex = current.lightmapIndex;
			component.lightmapScaleOffset = current.lightmapScaleOffset;
			while (list.Count <= current.lightmapIndex)
			{
				list.Add(new LightmapData());
			}
			list[current.lightmapIndex].lightmapColor = current.lightmapFar;
		}

		LightmapSettings.lightmaps = list.ToArray();
		LightmapSettings.lightmapsMode = LightmapsMode.NonDirectional;
	}

}
