// Stand-in for the Unity engine: UnityEvent (listeners really called; the UnityAction delegates are in Core/Events.cs).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public abstract class UnityEventBase
	{
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> m_Listeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			if (call != null)
				m_Listeners.Add(call);
		}

		public void RemoveListener(UnityAction call)
		{
			m_Listeners.Remove(call);
		}

		public void RemoveAllListeners()
		{
			m_Listeners.Clear();
		}

		public void Invoke()
		{
			foreach (UnityAction a in m_Listeners.ToArray())
				a();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		readonly List<UnityAction<T0>> m_Listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call)
		{
			if (call != null)
				m_Listeners.Add(call);
		}

		public void RemoveListener(UnityAction<T0> call)
		{
			m_Listeners.Remove(call);
		}

		public void RemoveAllListeners()
		{
			m_Listeners.Clear();
		}

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> a in m_Listeners.ToArray())
				a(arg0);
		}
	}
}
