// Stand-in for the Unity engine: AssetBundle, read from the folder `<resources>/<name>.unity3d/`.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		string m_Dir;

		AssetBundle()
		{
		}

		static string FolderFor(string path)
		{
			string p = (path ?? "").Replace('\\', '/');
			if (p.StartsWith("file://"))
				p = p.Substring(7);
			if (Directory.Exists(p))
				return p;
			string name = Path.GetFileName(p.TrimEnd('/'));
			string dir = Path.Combine(Assets.Root, name);
			if (!Directory.Exists(dir) && !name.EndsWith(".unity3d", StringComparison.OrdinalIgnoreCase) && Directory.Exists(dir + ".unity3d"))
				dir += ".unity3d";
			return dir;
		}

		/// <summary>
		/// This never returns null, even for a missing folder; Unity returns null when loading
		/// fails.
		/// </summary>
		public static AssetBundle LoadFromFile(string path)
		{
			AssetBundle b = new AssetBundle();
			b.m_Dir = FolderFor(path);
			b.name = Path.GetFileName(b.m_Dir.TrimEnd('/'));
			return b;
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return (T)LoadAsset(name, typeof(T));
		}

		public Object LoadAsset(string name, Type type)
		{
			if (m_Destroyed)
				return null;
			return Assets.Load(m_Dir, StripExtension(name), type, true);
		}

		static string StripExtension(string name)
		{
			string n = Assets.Normalize(name);
			int slash = n.LastIndexOf('/');
			if (slash >= 0)
				n = n.Substring(slash + 1);
			if (n.EndsWith(".asset.json", StringComparison.OrdinalIgnoreCase))
				return n.Substring(0, n.Length - ".asset.json".Length);
			if (n.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase) || n.EndsWith(".asset", StringComparison.OrdinalIgnoreCase))
				return Path.GetFileNameWithoutExtension(n);
			return n;
		}

		public T[] LoadAllAssets<T>() where T : Object
		{
			return (T[])LoadAllAssets(typeof(T));
		}

		public Object[] LoadAllAssets(Type type)
		{
			if (m_Destroyed)
				return (Object[])Array.CreateInstance(type, 0);
			return AssetFolder.LoadAll(m_Dir, type, true);
		}

		/// <summary>
		/// The argument is ignored: later loads give null or an empty array, and nothing already
		/// loaded is destroyed, unlike Unity with true.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			m_Destroyed = true;
		}
	}
}
