// Stand-in for the Unity engine: legacy Animation, its clips, states and events (time runs with Time.time; nothing is posed).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8
	}

	public enum QueueMode
	{
		CompleteOthers = 0,
		PlayNow = 2
	}

	public enum PlayMode
	{
		StopSameLayer = 0,
	}

	public sealed class AnimationEvent
	{
		public string functionName { get; set; } = "";
		public float time { get; set; }
		public float floatParameter { get; set; }
		public int intParameter { get; set; }
		public string stringParameter { get; set; } = "";
		public Object objectReferenceParameter { get; set; }
		public SendMessageOptions messageOptions { get; set; } = SendMessageOptions.RequireReceiver;

		/// <summary>
		/// Here the single SendMessage argument is chosen by which field is set: a non-empty string
		/// first, then the object reference, a non-zero float, a non-zero int, and otherwise the
		/// event itself. Unity chooses by the receiving method's parameter type, so here a method
		/// taking a float whose value is 0 gets the AnimationEvent instead.
		/// </summary>
		internal object Parameter
		{
			get
			{
				if (!string.IsNullOrEmpty(stringParameter))
					return stringParameter;
				if (!ReferenceEquals(objectReferenceParameter, null))
					return objectReferenceParameter;
				if (floatParameter != 0f)
					return floatParameter;
				if (intParameter != 0)
					return intParameter;
				return this;
			}
		}
	}

	public class AnimationClip : Object
	{
		readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();

		public AnimationClip()
		{
		}

		/// <summary>
		/// The clip length can be set in this stub, while Unity's AnimationClip.length is read-only
		/// and comes from the clip's curves.
		/// </summary>
		public float length { get; set; }
		public WrapMode wrapMode { get; set; }

		public AnimationEvent[] events
		{
			get { return m_Events.ToArray(); }
			set
			{
				m_Events.Clear();
				if (value != null)
					foreach (AnimationEvent e in value)
						AddEvent(e);
			}
		}

		public void AddEvent(AnimationEvent evt)
		{
			if (evt == null)
				return;
			int i = m_Events.Count;
			while (i > 0 && m_Events[i - 1].time > evt.time)
				i--;
			m_Events.Insert(i, evt);
		}
	}

	// A clip slot of an Animation. Its time is a base value plus the Time.time elapsed since the anchor while enabled.
	public sealed class AnimationState
	{
		Animation m_Owner;
		bool m_Enabled;
		float m_BaseTime;
		float m_Anchor;
		float m_Speed = 1f;
		internal float m_EventTime;

		internal AnimationState CopyFor(Animation owner)
		{
			AnimationState c = (AnimationState)MemberwiseClone();
			c.m_Owner = owner;
			return c;
		}

		internal AnimationState(Animation owner, AnimationClip clip, string name)
		{
			m_Owner = owner;
			this.clip = clip;
			this.name = name;
			wrapMode = clip != null ? clip.wrapMode : WrapMode.Default;
		}

		public AnimationClip clip { get; internal set; }
		public string name { get; set; }
		public float weight { get; set; }
		public WrapMode wrapMode { get; set; }
		public int layer { get; set; }

		public float length
		{
			get { return clip != null ? clip.length : 0f; }
		}

		internal float RawTime
		{
			get { return m_Enabled ? m_BaseTime + (Time.time - m_Anchor) * m_Speed : m_BaseTime; }
		}

		internal float Anchor
		{
			get { return m_Anchor; }
		}

		internal float BaseTime
		{
			get { return m_BaseTime; }
		}

		internal void SetRaw(float t, float anchor)
		{
			m_BaseTime = t;
			m_Anchor = anchor;
			m_EventTime = t - 1e-6f;
		}

		internal void SetEnabled(bool value)
		{
			m_BaseTime = RawTime;
			m_Anchor = Time.time;
			m_Enabled = value;
		}

		internal void StartAt(float anchor)
		{
			SetRaw(0f, anchor);
			m_Enabled = true;
		}

		internal bool RawEnabled
		{
			get { return m_Enabled; }
		}

		internal bool Loops
		{
			get
			{
				WrapMode w = wrapMode != WrapMode.Default ? wrapMode : m_Owner.wrapMode;
				return w == WrapMode.Loop || w == WrapMode.PingPong;
			}
		}

		internal bool Clamps
		{
			get
			{
				WrapMode w = wrapMode != WrapMode.Default ? wrapMode : m_Owner.wrapMode;
				return w == WrapMode.ClampForever;
			}
		}

		public bool enabled
		{
			get
			{
				m_Owner.Refresh();
				return m_Enabled;
			}
			set
			{
				m_Owner.Refresh();
				SetEnabled(value);
			}
		}

		public float time
		{
			get
			{
				m_Owner.Refresh();
				return RawTime;
			}
			set
			{
				m_Owner.Refresh();
				SetRaw(value, Time.time);
			}
		}

		public float normalizedTime
		{
			get
			{
				float len = length;
				return len > 0f ? time / len : (RawEnabled ? 0f : 1f);
			}
			set { time = value * length; }
		}

		public float speed
		{
			get { return m_Speed; }
			set
			{
				m_Owner.Refresh();
				m_BaseTime = RawTime;
				m_Anchor = Time.time;
				m_Speed = value;
			}
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> m_States = new List<AnimationState>();
		Queue<AnimationState> m_Queue = new Queue<AnimationState>();
		bool m_Refreshing;
		int m_Owner;

		public Animation()
		{
			m_Owner = GetInstanceID();
		}

		// Instantiate copies fields shallowly: a copy takes its own states on first use.
		void Own()
		{
			if (m_Owner == GetInstanceID())
				return;
			m_Owner = GetInstanceID();
			List<AnimationState> states = new List<AnimationState>();
			foreach (AnimationState s in m_States)
				states.Add(s.CopyFor(this));
			Queue<AnimationState> queue = new Queue<AnimationState>();
			foreach (AnimationState q in m_Queue)
				queue.Enqueue(states[m_States.IndexOf(q)]);
			m_States = states;
			m_Queue = queue;
			m_Refreshing = false;
		}

		public AnimationClip clip { get; set; }

		// The clips it holds, as the engine serializes them: an asset file lists them by name.
		AnimationClip[] m_Animations
		{
			get
			{
				List<AnimationClip> clips = new List<AnimationClip>();
				foreach (AnimationState s in m_States)
					clips.Add(s.clip);
				return clips.ToArray();
			}
			set
			{
				foreach (AnimationClip c in value ?? new AnimationClip[0])
					if (c != null)
						AddClip(c, c.name);
			}
		}

		public WrapMode wrapMode { get; set; }

		public AnimationState this[string name]
		{
			get { return Find(name); }
		}

		AnimationState Find(string name)
		{
			Own();
			foreach (AnimationState s in m_States)
				if (s.name == name)
					return s;
			return null;
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			if (clip == null)
				throw new NullReferenceException("AddClip: clip is null");
			AnimationState s = Find(newName);
			if (s != null)
				s.clip = clip;
			else
				m_States.Add(new AnimationState(this, clip, newName));
		}

		public AnimationClip GetClip(string name)
		{
			AnimationState s = Find(name);
			return s != null ? s.clip : null;
		}

		public bool isPlaying
		{
			get
			{
				Refresh();
				foreach (AnimationState s in m_States)
					if (s.RawEnabled)
						return true;
				return false;
			}
		}

		public bool IsPlaying(string name)
		{
			Refresh();
			AnimationState s = Find(name);
			return s != null && s.RawEnabled;
		}

		public bool Play()
		{
			if (clip == null)
				return false;
			if (Find(clip.name) == null)
				AddClip(clip, clip.name);
			return Play(clip.name);
		}

		public bool Play(string animation)
		{
			return Play(animation, PlayMode.StopSameLayer);
		}

		// Other states stop (rewound); a state already playing keeps its time, as the engine does.
		public bool Play(string animation, PlayMode mode)
		{
			Refresh();
			AnimationState target = Find(animation);
			if (target == null)
				return false;
			m_Queue.Clear();
			foreach (AnimationState s in m_States)
			{
				if (s == target || (mode == PlayMode.StopSameLayer && s.layer != target.layer))
					continue;
				s.SetEnabled(false);
				s.SetRaw(0f, Time.time);
			}
			if (!target.RawEnabled)
				target.SetRaw(0f, Time.time);
			target.weight = 1f;
			target.SetEnabled(true);
			return true;
		}

		public AnimationState PlayQueued(string animation)
		{
			return PlayQueued(animation, QueueMode.CompleteOthers);
		}

		/// <summary>
		/// This returns and queues the named state itself, while Unity plays a queued animation on
		/// a duplicated state and returns that copy.
		/// </summary>
		public AnimationState PlayQueued(string animation, QueueMode queue)
		{
			AnimationState s = Find(animation);
			if (s == null)
				return null;
			if (queue == QueueMode.PlayNow || !isPlaying)
				Play(animation);
			else
				m_Queue.Enqueue(s);
			return s;
		}

		public void Stop()
		{
			Own();
			m_Queue.Clear();
			foreach (AnimationState s in m_States)
			{
				s.SetEnabled(false);
				s.SetRaw(0f, Time.time);
			}
		}

		public void Sample()
		{
			Refresh();
		}

		public IEnumerator GetEnumerator()
		{
			Own();
			return new List<AnimationState>(m_States).GetEnumerator();
		}

		// Brings states up to Time.time: fires the clip events passed, ends finished clips and starts queued ones.
		// Called by every query and once per frame by the engine loop (ComponentsLoop.Tick).
		internal void Refresh()
		{
			Own();
			if (m_Refreshing)
				return;
			m_Refreshing = true;
			try
			{
				for (int guard = 0; guard < 100; guard++)
				{
					float ended = float.NaN;
					foreach (AnimationState s in m_States.ToArray())
					{
						if (!s.RawEnabled)
							continue;
						float t = s.RawTime;
						float len = s.length;
						bool finished = !s.Loops && !s.Clamps && t >= len;
						FireEvents(s, finished ? len : t);
						if (finished && s.RawEnabled)
						{
							float speed = s.speed;
							float end = speed > 0f ? s.Anchor + (len - s.BaseTime) / speed : Time.time;
							s.SetEnabled(false);
							s.SetRaw(0f, Time.time);
							ended = float.IsNaN(ended) ? end : Math.Max(ended, end);
						}
					}
					if (float.IsNaN(ended) || m_Queue.Count == 0 || AnyEnabled())
						break;
					AnimationState next = m_Queue.Dequeue();
					next.weight = 1f;
					next.StartAt(Math.Min(ended, Time.time));
				}
			}
			finally
			{
				m_Refreshing = false;
			}
		}

		bool AnyEnabled()
		{
			foreach (AnimationState s in m_States)
				if (s.RawEnabled)
					return true;
			return false;
		}

		void FireEvents(AnimationState s, float upTo)
		{
			AnimationClip c = s.clip;
			float from = s.m_EventTime;
			if (c == null || upTo <= from)
				return;
			s.m_EventTime = upTo;
			AnimationEvent[] events = c.events;
			if (events.Length == 0 || gameObject == null)
				return;
			float len = c.length;
			int first = 0;
			int last = 0;
			if (s.Loops && len > 0f)
			{
				first = (int)Math.Floor(from / len);
				last = Math.Min((int)Math.Floor(upTo / len), first + 1000);
			}
			for (int k = first; k <= last; k++)
				foreach (AnimationEvent e in events)
				{
					float at = e.time + k * len;
					if (at > from && at <= upTo)
						gameObject.SendMessage(e.functionName, e.Parameter, e.messageOptions);
				}
		}
	}
}
