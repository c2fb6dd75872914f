// Stand-in for the Unity engine: coroutines and the things they wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Root;
		internal string m_MethodName;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal object m_Wait;
		internal int m_WaitFrame;
		internal float m_WaitUntil;
		internal bool m_Done;

		internal Coroutine()
		{
		}
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public virtual void Reset()
		{
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float m_WaitUntil = -1f;

		public WaitForSecondsRealtime(float time)
		{
			waitTime = time;
		}

		public float waitTime { get; set; }

		public override bool keepWaiting
		{
			get
			{
				if (m_WaitUntil < 0f)
					m_WaitUntil = Time.realtimeSinceStartup + waitTime;
				if (Time.realtimeSinceStartup < m_WaitUntil - 1e-5f)
					return true;
				m_WaitUntil = -1f;
				return false;
			}
		}

		public override void Reset()
		{
			m_WaitUntil = -1f;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;

		public WaitUntil(Func<bool> predicate)
		{
			m_Predicate = predicate;
		}

		public override bool keepWaiting
		{
			get { return !m_Predicate(); }
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		bool m_IsDone;

		public bool isDone
		{
			get { return m_IsDone; }
		}

		/// <summary>
		/// A handler added after Complete has already run is never called in this stub, whereas
		/// Unity calls a handler registered on an operation that has already finished right away.
		/// </summary>
		public event Action<AsyncOperation> completed;

		internal void Complete()
		{
			if (m_IsDone)
				return;
			m_IsDone = true;
			if (completed != null)
				completed(this);
		}
	}

	internal static class Coroutines
	{
		enum Phase
		{
			Update,
			Fixed,
			EndOfFrame
		}

		static readonly List<Coroutine> s_All = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
				return null;
			if (owner.m_Destroyed || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("StartCoroutine(" + methodName + ") on '" + owner.name + "' refused: its object is off or destroyed.");
				return null;
			}
			Coroutine c = new Coroutine();
			c.m_Owner = owner;
			c.m_Root = routine;
			c.m_MethodName = methodName;
			c.m_Stack.Push(routine);
			s_All.Add(c);
			Advance(c);
			return c;
		}

		static void Finish(Coroutine c)
		{
			c.m_Done = true;
			c.m_Stack.Clear();
			s_All.Remove(c);
		}

		static void Advance(Coroutine c)
		{
			while (!c.m_Done)
			{
				if (c.m_Stack.Count == 0)
				{
					Finish(c);
					return;
				}
				IEnumerator top = c.m_Stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(c);
					return;
				}
				if (c.m_Done)
					return;
				if (!moved)
				{
					c.m_Stack.Pop();
					continue;
				}
				object y = top.Current;
				IEnumerator nested = y as IEnumerator;
				if (nested != null)
				{
					c.m_Stack.Push(nested);
					continue;
				}
				c.m_Wait = y;
				c.m_WaitFrame = Time.frameCount;
				WaitForSeconds ws = y as WaitForSeconds;
				if (ws != null)
					c.m_WaitUntil = Time.time + ws.m_Seconds;
				return;
			}
		}

		static bool Ready(Coroutine c, Phase phase)
		{
			object w = c.m_Wait;
			if (w is WaitForFixedUpdate)
				return phase == Phase.Fixed;
			if (w is WaitForEndOfFrame)
				return phase == Phase.EndOfFrame;
			if (phase != Phase.Update || c.m_WaitFrame >= Time.frameCount)
				return false;
			if (w is WaitForSeconds)
				return Time.time >= c.m_WaitUntil - 1e-5f;
			Coroutine other = w as Coroutine;
			if (other != null)
				return other.m_Done;
			AsyncOperation op = w as AsyncOperation;
			if (op != null)
				return op.isDone;
			return true;
		}

		static void Resume(Phase phase)
		{
			foreach (Coroutine c in s_All.ToArray())
			{
				if (c.m_Done)
					continue;
				if (c.m_Owner.m_Destroyed || !c.m_Owner.gameObject.activeInHierarchy)
				{
					Finish(c);
					continue;
				}
				if (Ready(c, phase))
					Advance(c);
			}
		}

		internal static void ResumeUpdate()
		{
			Resume(Phase.Update);
		}

		internal static void ResumeFixed()
		{
			Resume(Phase.Fixed);
		}

		internal static void ResumeEndOfFrame()
		{
			Resume(Phase.EndOfFrame);
		}

		internal static void Stop(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine c in s_All.ToArray())
				if (c.m_Owner == (object)owner && c.m_Root == routine)
					Finish(c);
		}

		internal static void Stop(MonoBehaviour owner, Coroutine routine)
		{
			if (routine != null && routine.m_Owner == (object)owner)
				Finish(routine);
		}

		internal static void Stop(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine c in s_All.ToArray())
				if (c.m_Owner == (object)owner && c.m_MethodName == methodName)
					Finish(c);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine c in s_All.ToArray())
				if (c.m_Owner == (object)owner)
					Finish(c);
		}

		internal static void Clear()
		{
			s_All.Clear();
		}
	}

	internal static class Invokes
	{
		sealed class Entry
		{
			internal MonoBehaviour Owner;
			internal string Method;
			internal float Due;
			internal float Rate;
		}

		static readonly List<Entry> s_All = new List<Entry>();

		internal static void Add(MonoBehaviour owner, string method, float delay, float rate)
		{
			if (owner.m_Destroyed)
				return;
			Entry e = new Entry();
			e.Owner = owner;
			e.Method = method;
			e.Due = Time.time + Math.Max(0f, delay);
			e.Rate = rate;
			s_All.Add(e);
		}

		internal static void Cancel(MonoBehaviour owner, string method)
		{
			s_All.RemoveAll(e => e.Owner == (object)owner && (method == null || e.Method == method));
		}

		internal static void Run()
		{
			foreach (Entry e in s_All.ToArray())
			{
				if (!s_All.Contains(e) || Time.time < e.Due - 1e-5f)
					continue;
				if (e.Owner.m_Destroyed)
				{
					s_All.Remove(e);
					continue;
				}
				// A rate of zero or less runs the call once and then drops the entry, so an
				// InvokeRepeating with such a rate quietly becomes a single Invoke here; Unity's
				// InvokeRepeating throws when the repeat rate is not above a tiny positive limit.
				if (e.Rate > 0f)
					e.Due += e.Rate;
				else
					s_All.Remove(e);
				if (!Messages.Invoke(e.Owner, e.Method))
					Debug.LogError("Invoke found no method " + e.Method + " on " + e.Owner.GetType().Name + ".");
			}
		}

		internal static void Clear()
		{
			s_All.Clear();
		}
	}
}
