// Stand-in for the Unity engine: the player loop, driven by the host or a test.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		static bool s_QuitSent;

		// Destroys every object, clears scene builders, time back to 0, PlayerPrefs reloaded from the new folder.
		// As in a new process, the destroyed objects no longer listen to static events.
		public static void Reset(string persistentDataPath, string resourcesPath = null)
		{
			World.Clear();
			DropObjectListeners();
			Coroutines.Clear();
			Invokes.Clear();
			Assets.Clear();
			Scenes.Reset();
			Time.Reset();
			ComponentsLoop.Reset();
			MouseEvents.Reset();
			Application.s_QuitRequested = false;
			Application.targetFrameRate = -1;
			s_QuitSent = false;
			Assets.Root = resourcesPath ?? Path.Combine(AppContext.BaseDirectory, "Resources");
			Application.persistentDataPath = persistentDataPath;
			PlayerPrefs.Open(persistentDataPath);
			// NGUI's texts are read again, in the language the new folder's PlayerPrefs keep.
			global::Localization.localizationHasBeenSet = false;
		}

		static readonly List<FieldInfo> s_StaticDelegates = new List<FieldInfo>();
		static readonly HashSet<Assembly> s_Scanned = new HashSet<Assembly>();

		// Static delegate fields (the events of the scripts and stand-ins) lose the handlers of engine objects.
		static void DropObjectListeners()
		{
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				string name = asm.GetName().Name;
				if (!s_Scanned.Add(asm) || asm.IsDynamic || name.StartsWith("System") || name.StartsWith("Microsoft") || name.StartsWith("xunit") || name == "mscorlib" || name == "netstandard")
					continue;
				Type[] types;
				try
				{
					types = asm.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (Type t in types)
					if (t != null && !t.ContainsGenericParameters)
						foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
							if (typeof(Delegate).IsAssignableFrom(f.FieldType) && !f.IsLiteral && !f.IsInitOnly)
								s_StaticDelegates.Add(f);
			}
			foreach (FieldInfo f in s_StaticDelegates)
			{
				Delegate d = (Delegate)f.GetValue(null);
				if (d == null)
					continue;
				Delegate kept = null;
				foreach (Delegate handler in d.GetInvocationList())
					if (!(handler.Target is Object))
						kept = Delegate.Combine(kept, handler);
				if (kept != d)
					f.SetValue(null, kept);
			}
		}

		// SceneManager.LoadScene / Application.LoadLevel call `build` (by name, or by index in registration order).
		public static void RegisterScene(string name, Action build)
		{
			Scenes.Register(name, build);
		}

		public static void Step(int frames = 1)
		{
			for (int i = 0; i < frames; i++)
				Frame();
		}

		// The app sent to the background, as a device does it: OnApplicationFocus(false), then OnApplicationPause(true),
		// to every script on an active object. No frames run until Resume.
		public static void Pause()
		{
			SendToAll("OnApplicationFocus", false);
			SendToAll("OnApplicationPause", true);
		}

		// The app back in front after `awaySeconds` in the background: the real-time clock ran on without frames, then
		// OnApplicationPause(false) and OnApplicationFocus(true).
		public static void Resume(double awaySeconds = 0)
		{
			Time.PassRealtime(awaySeconds);
			SendToAll("OnApplicationPause", false);
			SendToAll("OnApplicationFocus", true);
		}

		static void SendToAll(string message, bool value)
		{
			var seen = new HashSet<GameObject>();
			var objects = new List<GameObject>();
			foreach (MonoBehaviour mb in World.s_Behaviours.ToArray())
				if (mb.m_Awoken && !mb.m_Destroyed && mb.gameObject.activeInHierarchy && seen.Add(mb.gameObject))
					objects.Add(mb.gameObject);
			foreach (GameObject go in objects)
				Messages.SendTo(go, message, value);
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
