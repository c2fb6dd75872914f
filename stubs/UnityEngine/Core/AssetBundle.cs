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

		public bool isStreamedSceneAssetBundle
		{
			get { return false; }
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

		public static AssetBundle LoadFromFile(string path)
		{
			AssetBundle b = new AssetBundle();
			b.m_Dir = FolderFor(path);
			b.name = Path.GetFileName(b.m_Dir.TrimEnd('/'));
			return b;
		}

		public static AssetBundle LoadFromFile(string path, uint crc)
		{
			return LoadFromFile(path);
		}

		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			AssetBundleCreateRequest r = new AssetBundleCreateRequest();
			r.m_Bundle = LoadFromFile(path);
			r.Complete();
			return r;
		}

		public bool Contains(string name)
		{
			return AssetFolder.AssetNames(m_Dir).Contains(Assets.Normalize(name));
		}

		public string[] GetAllAssetNames()
		{
			return AssetFolder.AssetNames(m_Dir).ToArray();
		}

		public Object LoadAsset(string name)
		{
			return LoadAsset(name, typeof(Object));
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

		public AssetBundleRequest LoadAssetAsync(string name)
		{
			return LoadAssetAsync(name, typeof(Object));
		}

		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
		{
			return LoadAssetAsync(name, typeof(T));
		}

		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			AssetBundleRequest r = new AssetBundleRequest();
			r.m_Asset = LoadAsset(name, type);
			r.Complete();
			return r;
		}

		public Object[] LoadAllAssets()
		{
			return LoadAllAssets(typeof(Object));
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

		public void Unload(bool unloadAllLoadedObjects)
		{
			m_Destroyed = true;
		}
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundle m_Bundle;

		public AssetBundle assetBundle
		{
			get { return m_Bundle; }
		}
	}

	public class AssetBundleRequest : AsyncOperation
	{
		internal Object m_Asset;

		public Object asset
		{
			get { return m_Asset; }
		}

		public Object[] allAssets
		{
			get { return m_Asset != null ? new Object[] { m_Asset } : new Object[0]; }
		}
	}
}
