// Stand-in for the Unity engine: Android Java bridge objects. No Java and no device are here: an object holds what is set
// on it (setters and putExtra return the object itself), a static string field reads as its own name, and the player's
// current activity stands for the device. The device's share sheet is not here either: an activity started with a send
// intent (or a chooser of one) completes the share at once and logs it. Other calls do nothing and return default values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		// The send intents the device has shared, oldest first.
		public static readonly List<AndroidJavaObject> SharedIntents = new List<AndroidJavaObject>();

		readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
		}

		public string className { get; private set; }

		public void Call(string methodName, params object[] args)
		{
			Call<object>(methodName, args);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			if (methodName == "putExtra" && args.Length == 2 && args[0] != null)
				m_Values[args[0].ToString()] = args[1];
			else if (methodName.StartsWith("set") && args.Length == 1)
				m_Values[methodName.Substring(3)] = args[0];
			else if (methodName == "startActivity" && args.Length == 1)
				StartActivity(args[0] as AndroidJavaObject);
			else
				return default(T);
			return this is T ? (T)(object)this : default(T);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			if (typeof(T) != typeof(AndroidJavaObject))
				return default(T);
			AndroidJavaObject result = new AndroidJavaObject(className);
			if (methodName == "createChooser" && args.Length > 0)
				result.m_Values["EXTRA_INTENT"] = args[0];
			else if (methodName == "parse" && args.Length > 0)
				result.m_Values["Uri"] = args[0];
			else
				return default(T);
			return (T)(object)result;
		}

		// What was set on the object: an extra by its key, or a setter's value by the name after "set" (Action, Type...).
		public T Get<T>(string fieldName)
		{
			object value;
			return m_Values.TryGetValue(fieldName, out value) && value is T ? (T)value : default(T);
		}

		public T GetStatic<T>(string fieldName)
		{
			if (typeof(T) == typeof(string))
				return (T)(object)fieldName;
			if (typeof(T) == typeof(AndroidJavaObject) && fieldName == "currentActivity")
				return (T)(object)new AndroidJavaObject("android.app.Activity");
			return default(T);
		}

		public void Dispose()
		{
		}

		static void StartActivity(AndroidJavaObject intent)
		{
			AndroidJavaObject chosen = intent != null ? intent.Get<AndroidJavaObject>("EXTRA_INTENT") : null;
			if (chosen != null)
				intent = chosen;
			if (intent == null || intent.Get<string>("Action") != "ACTION_SEND")
				return;
			SharedIntents.Add(intent);
			Debug.Log("Share sheet: shared \"" + intent.Get<string>("EXTRA_TEXT") + "\"" + (intent.Get<AndroidJavaObject>("EXTRA_STREAM") != null ? " with an image" : ""));
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
