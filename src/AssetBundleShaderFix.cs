using UnityEngine;

/// <summary>
/// Materials from asset bundles keep a shader reference of the build they came from; this points
/// them at the shader of the same name known to the running player.
/// </summary>
public static class AssetBundleShaderFix
{
	public static Material FixShader(Material inMaterial)
	{
		if (inMaterial == null)
		{
			return null;
		}

		if (inMaterial.shader != null)
		{
			Shader shader = Shader.Find(inMaterial.shader.name);
			if (shader != null)
			{
				inMaterial.shader = shader;
			}
		}
		return inMaterial;
	}
}
