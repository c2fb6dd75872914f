// Stand-in for the Unity engine: ScriptableObject, a data asset.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public ScriptableObject()
		{
			World.RegisterAsset(this);
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			Serializer.InitDefaults(so);
			Messages.CallAny(so, "Awake");
			Messages.CallAny(so, "OnEnable");
			return so;
		}
	}
}
