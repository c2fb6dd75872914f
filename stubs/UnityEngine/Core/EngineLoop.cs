// Stand-in for the Unity engine: the player loop, driven by the host or a test.
using System;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		static bool s_QuitSent;

		// Destroys every object, clears scene builders, time back to 0, PlayerPrefs reloaded from the new folder.
		public static void Reset(string persistentDataPath, string resourcesPath = null)
		{
			World.Clear();
			Coroutines.Clear();
			Invokes.Clear();
			Assets.Clear();
			Scenes.Reset();
			Time.Reset();
			ComponentsLoop.Reset();
			MouseEvents.Reset();
			Application.s_QuitRequested = false;
			s_QuitSent = false;
			Assets.Root = resourcesPath ?? Path.Combine(AppContext.BaseDirectory, "Resources");
			Application.persistentDataPath = persistentDataPath;
			PlayerPrefs.Open(persistentDataPath);
			// NGUI's texts are read again, in the language the new folder's PlayerPrefs keep.
			global::Localization.localizationHasBeenSet = false;
		}

		// SceneManager.LoadScene / Application.LoadLevel call `build` (by name, or by index in registration order).
		public static void RegisterScene(string name, Action build)
		{
			Scenes.Register(name, build);
		}

		public static bool QuitRequested
		{
			get { return Application.s_QuitRequested; }
		}

		public static void Step(int frames = 1)
		{
			for (int i = 0; i < frames; i++)
				Frame();
		}

		public static bool RunUntil(Func<bool> done, int maxFrames)
		{
			for (int i = 0; i < maxFrames && !done(); i++)
				Frame();
			return done();
		}

		static void Frame()
		{
			Time.BeginFrame();
			WebRequests.AwaitPending();
			Networking.UnityWebRequest.Pending.Poll();
			RunStarts();
			while (Time.NextFixedStep())
			{
				Broadcast("FixedUpdate");
				ComponentsLoop.FixedStep();
				Coroutines.ResumeFixed();
			}
			Time.EndFixedSteps();
			RunStarts();
			MouseEvents.Send();
			Broadcast("Update");
			ComponentsLoop.Tick();
			Coroutines.ResumeUpdate();
			Invokes.Run();
			Broadcast("LateUpdate");
			Coroutines.ResumeEndOfFrame();
			World.FlushDestroyQueue(false);
			Scenes.RunPending();
			if (Application.s_QuitRequested && !s_QuitSent)
			{
				s_QuitSent = true;
				foreach (MonoBehaviour mb in World.s_Behaviours.ToArray())
					if (!mb.m_Destroyed)
						Messages.Call(mb, "OnApplicationQuit");
			}
		}

		static void RunStarts()
		{
			foreach (MonoBehaviour mb in World.s_Behaviours.ToArray())
			{
				if (mb.m_Started || !mb.m_Awoken || mb.m_Destroyed || !mb.isActiveAndEnabled)
					continue;
				mb.m_Started = true;
				Messages.Call(mb, "Start");
			}
		}

		static void Broadcast(string message)
		{
			foreach (MonoBehaviour mb in World.s_Behaviours.ToArray())
			{
				if (!mb.m_Started || mb.m_Destroyed || !mb.isActiveAndEnabled)
					continue;
				if (Messages.Has(mb, message))
					Messages.Call(mb, message);
			}
		}
	}
}
