// Stand-in for the Unity engine: renderers (they keep materials and settings; nothing is drawn).
using System;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1,
	}
}

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_SharedMaterials = new Material[0];
		bool m_Instanced;
		int m_Owner;

		public Renderer()
		{
			m_Owner = GetInstanceID();
		}

		public bool enabled { get; set; } = true;
		public bool receiveShadows { get; set; } = true;
		public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
		public int lightmapIndex { get; set; } = -1;
		public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1, 1, 0, 0);

		public Material sharedMaterial
		{
			get { return m_SharedMaterials.Length > 0 ? m_SharedMaterials[0] : null; }
			set
			{
				if (m_SharedMaterials.Length == 0)
					m_SharedMaterials = new Material[1];
				m_SharedMaterials[0] = value;
				m_Instanced = false;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_SharedMaterials.Clone(); }
			set
			{
				m_SharedMaterials = value != null ? (Material[])value.Clone() : new Material[0];
				m_Instanced = false;
			}
		}

		// First access gives this renderer its own copies, as the engine does.
		public Material material
		{
			get
			{
				Instance();
				return m_SharedMaterials.Length > 0 ? m_SharedMaterials[0] : null;
			}
			set
			{
				sharedMaterial = value;
				m_Instanced = true;
			}
		}

		public Material[] materials
		{
			get
			{
				Instance();
				return (Material[])m_SharedMaterials.Clone();
			}
			set
			{
				sharedMaterials = value;
				m_Instanced = true;
			}
		}

		void Instance()
		{
			if (m_Owner != GetInstanceID())
			{
				m_Owner = GetInstanceID();
				m_Instanced = false;
			}
			if (m_Instanced)
				return;
			if (m_SharedMaterials.Length == 0)
				m_SharedMaterials = new Material[] { new Material() };
			for (int i = 0; i < m_SharedMaterials.Length; i++)
			{
				Material src = m_SharedMaterials[i];
				Material copy = new Material(src);
				copy.name = (src != null ? src.name : "Default-Material") + " (Instance)";
				m_SharedMaterials[i] = copy;
			}
			m_Instanced = true;
		}

		// A unit cube around the object's position, scaled by the object's world scale.
		public virtual Bounds bounds
		{
			get
			{
				Transform t = transform;
				if (t == null)
					return new Bounds(Vector3.zero, Vector3.zero);
				Vector3 s = t.lossyScale;
				return new Bounds(t.position, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		Transform[] m_Bones = new Transform[0];
		float[] m_BlendWeights = new float[0];
		int m_WeightsOwner;

		public SkinnedMeshRenderer()
		{
			m_WeightsOwner = GetInstanceID();
		}

		public Mesh sharedMesh { get; set; }
		public Transform rootBone { get; set; }
		public bool updateWhenOffscreen { get; set; }

		public Transform[] bones
		{
			get { return (Transform[])m_Bones.Clone(); }
			set { m_Bones = value != null ? (Transform[])value.Clone() : new Transform[0]; }
		}

		public void SetBlendShapeWeight(int index, float value)
		{
			if (index < 0)
				throw new IndexOutOfRangeException("Blend shape index out of range");
			if (m_WeightsOwner != GetInstanceID())
			{
				m_WeightsOwner = GetInstanceID();
				m_BlendWeights = (float[])m_BlendWeights.Clone();
			}
			if (index >= m_BlendWeights.Length)
				Array.Resize(ref m_BlendWeights, index + 1);
			m_BlendWeights[index] = value;
		}
	}

	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
		public Color startColor { get; set; } = Color.white;

		/// <summary>
		/// This is empty because no trail positions are kept, whereas Unity's Clear removes the
		/// trail's points.
		/// </summary>
		public void Clear()
		{
		}
	}

	public class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
	}
}
