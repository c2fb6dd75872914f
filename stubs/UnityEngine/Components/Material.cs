// Stand-in for the Unity engine: materials, shaders and meshes (values kept, nothing drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

		public Shader()
		{
		}

		/// <summary>
		/// Any non-empty name yields a shader here, created and cached on first request, whereas
		/// Unity returns null for a shader it cannot find; only a null or empty name gives null.
		/// </summary>
		public static Shader Find(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			Shader shader;
			if (!s_Shaders.TryGetValue(name, out shader) || shader == null)
			{
				shader = new Shader();
				shader.name = name;
				s_Shaders[name] = shader;
			}
			return shader;
		}
	}

	public class Material : Object
	{
		Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
		Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		HashSet<string> m_Keywords = new HashSet<string>();
		int m_Owner;

		public Material()
		{
			m_Owner = GetInstanceID();
		}

		// Instantiate copies fields shallowly: a copy takes its own property tables on first use.
		void Own()
		{
			if (m_Owner == GetInstanceID())
				return;
			m_Owner = GetInstanceID();
			m_Floats = new Dictionary<string, float>(m_Floats);
			m_Colors = new Dictionary<string, Color>(m_Colors);
			m_Vectors = new Dictionary<string, Vector4>(m_Vectors);
			m_Textures = new Dictionary<string, Texture>(m_Textures);
			m_Keywords = new HashSet<string>(m_Keywords);
		}

		public Material(Shader shader) : this()
		{
			this.shader = shader;
			if (shader != null)
				name = shader.name;
		}

		public Material(Material source) : this()
		{
			if (source == null)
				return;
			name = source.name;
			shader = source.shader;
			renderQueue = source.renderQueue;
			foreach (var kv in source.m_Floats)
				m_Floats[kv.Key] = kv.Value;
			foreach (var kv in source.m_Colors)
				m_Colors[kv.Key] = kv.Value;
			foreach (var kv in source.m_Vectors)
				m_Vectors[kv.Key] = kv.Value;
			foreach (var kv in source.m_Textures)
				m_Textures[kv.Key] = kv.Value;
			foreach (string k in source.m_Keywords)
				m_Keywords.Add(k);
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; }

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		/// <summary>
		/// This checks only properties already set on this material, while Unity answers from the
		/// shader's property list.
		/// </summary>
		public bool HasProperty(string name)
		{
			Own();
			return m_Floats.ContainsKey(name) || m_Colors.ContainsKey(name) || m_Vectors.ContainsKey(name) || m_Textures.ContainsKey(name);
		}

		public void SetFloat(string name, float value)
		{
			Own();
			m_Floats[name] = value;
		}

		public void SetColor(string name, Color value)
		{
			Own();
			m_Colors[name] = value;
		}

		public Color GetColor(string name)
		{
			Own();
			Color c;
			return m_Colors.TryGetValue(name, out c) ? c : new Color(0, 0, 0, 0);
		}

		public void SetTexture(string name, Texture value)
		{
			Own();
			m_Textures[name] = value;
		}

		public Texture GetTexture(string name)
		{
			Own();
			Texture t;
			return m_Textures.TryGetValue(name, out t) ? t : null;
		}
	}

	public class Mesh : Object
	{
		readonly List<string> m_BlendShapes = new List<string>();

		public Mesh()
		{
		}

		public int blendShapeCount
		{
			get { return m_BlendShapes.Count; }
		}

		public string GetBlendShapeName(int shapeIndex)
		{
			return m_BlendShapes[shapeIndex];
		}
	}
}
