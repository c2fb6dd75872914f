// Stand-in for the Unity engine: scenes, loaded through the builders the host registers with EngineLoop.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	/// <summary>
	/// Only Single exists in this stub, unlike Unity, which also has Additive.
	/// </summary>
	public enum LoadSceneMode
	{
		Single = 0,
	}

	public struct Scene
	{
		internal string m_Name;
		internal int m_Index;

		public string name
		{
			get { return m_Name; }
		}

		public bool IsValid()
		{
			return m_Name != null;
		}

		/// <summary>
		/// Every Scene value returns the same roots in this stub, unlike Unity, where a scene gives
		/// only its own root objects.
		/// </summary>
		public GameObject[] GetRootGameObjects()
		{
			return World.Roots().ToArray();
		}

		public override int GetHashCode()
		{
			return m_Index;
		}

		public override bool Equals(object other)
		{
			return other is Scene && ((Scene)other).m_Name == m_Name;
		}
	}

	public static class SceneManager
	{
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		public static event UnityAction<Scene> sceneUnloaded;

		public static Scene GetActiveScene()
		{
			return Scenes.Active;
		}

		public static void LoadScene(string sceneName)
		{
			Scenes.Queue(sceneName, -1, LoadSceneMode.Single);
		}

		internal static void RaiseLoaded(Scene scene, LoadSceneMode mode)
		{
			if (sceneLoaded != null)
				sceneLoaded(scene, mode);
		}

		internal static void RaiseUnloaded(Scene scene)
		{
			if (sceneUnloaded != null)
				sceneUnloaded(scene);
		}

		internal static void ClearEvents()
		{
			sceneLoaded = null;
			sceneUnloaded = null;
		}
	}

	internal static class Scenes
	{
		sealed class Request
		{
			internal string Name;
			internal int Index;
			internal LoadSceneMode Mode;
			internal AsyncOperation Operation;
		}

		static readonly List<KeyValuePair<string, Action>> s_Builders = new List<KeyValuePair<string, Action>>();
		static readonly List<Request> s_Pending = new List<Request>();
		internal static Scene Active;

		internal static void Register(string name, Action build)
		{
			s_Builders.RemoveAll(p => p.Key == name);
			s_Builders.Add(new KeyValuePair<string, Action>(name, build));
		}

		internal static void Reset()
		{
			s_Builders.Clear();
			s_Pending.Clear();
			Active = default(Scene);
			SceneManager.ClearEvents();
		}

		internal static AsyncOperation Queue(string name, int index, LoadSceneMode mode)
		{
			Request r = new Request();
			r.Name = name;
			r.Index = index;
			r.Mode = mode;
			r.Operation = new AsyncOperation();
			s_Pending.Add(r);
			return r.Operation;
		}

		internal static void RunPending()
		{
			while (s_Pending.Count > 0)
			{
				Request r = s_Pending[0];
				s_Pending.RemoveAt(0);
				Load(r);
			}
		}

		static void Load(Request r)
		{
			int index = r.Index;
			if (r.Name != null)
				index = s_Builders.FindIndex(p => p.Key == r.Name);
			if (index < 0 || index >= s_Builders.Count)
			{
				Debug.LogError("No scene '" + (r.Name ?? r.Index.ToString()) + "' is registered; nothing loaded.");
				r.Operation.Complete();
				return;
			}
			KeyValuePair<string, Action> builder = s_Builders[index];
			if (r.Mode == LoadSceneMode.Single)
			{
				Scene old = Active;
				World.DestroySceneRoots(false);
				if (old.IsValid())
					SceneManager.RaiseUnloaded(old);
				Scene s = new Scene();
				s.m_Name = builder.Key;
				s.m_Index = index;
				Active = s;
				Time.LevelLoaded();
			}
			try
			{
				builder.Value();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			r.Operation.Complete();
			SceneManager.RaiseLoaded(Active, r.Mode);
		}
	}
}
