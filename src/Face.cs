using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A facial style: blend shape weights set on the player's skin (face) renderer. The skin material
/// is picked for the face, so the worn skin is applied again after a face change.
/// </summary>
[Serializable]
public class Face : AbstractArticle
{
	public List<string> _BlendNames = new List<string>();
	public List<float> _BlendWeights = new List<float>();

	public Face() : base(string.Empty)
	{
	}

	public override ArticleType type
	{
		get { return ArticleType.face; }
	}

	public override void Apply()
	{
		Load();
	}

	public override void Load()
	{
		Mannequin mannequin = Mannequin.Instance;
		SkinnedMeshRenderer renderer = mannequin != null ? mannequin.skinRenderer : null;
		SetBlendWeights(renderer, _BlendWeights);
	}

	public override void Unload()
	{
		Mannequin mannequin = Mannequin.Instance;
		SkinnedMeshRenderer renderer = mannequin != null ? mannequin.skinRenderer : null;
		SetBlendWeights(renderer, null);
	}

	/// <summary>
	/// Weights are matched to the mesh's blend shapes by name; null weights reset every named shape to 0.
	/// </summary>
	private void SetBlendWeights(SkinnedMeshRenderer inRenderer, List<float> inWeights)
	{
		if (inRenderer == null || inRenderer.sharedMesh == null || _BlendNames == null)
		{
			return;
		}

		Mesh mesh = inRenderer.sharedMesh;
		for (int i = 0; i < mesh.blendShapeCount; i++)
		{
			int j = _BlendNames.IndexOf(mesh.GetBlendShapeName(i));
			if (j >= 0)
			{
				float weight = (inWeights != null && j < inWeights.Count) ? inWeights[j] : 0f;
				inRenderer.SetBlendShapeWeight(i, weight);
			}
		}
	}
}
