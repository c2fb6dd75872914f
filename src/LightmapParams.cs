/*
 * Stores a renderer's lightmap texture, index and scale/offset for LightMapUtilities.RestoreAll to
 * apply again.
 */
using UnityEngine;

public class LightmapParams : MonoBehaviour
{
	public Texture2D lightmapFar;
	public int lightmapIndex;
	public Vector4 lightmapScaleOffset;
}
