// Stand-in for the Unity engine: Animator (parameters, current state per layer, time from Time.time; the base layer follows
// the controller's transitions when its asset gives them).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AvatarIKGoal
	{
		LeftHand = 2,
		RightHand = 3
	}

	public class RuntimeAnimatorController : Object
	{
		AnimationClip[] m_Clips = new AnimationClip[0];
		// The base layer's state machine as the controller asset holds it: the state entered first and the
		// transitions between states. A controller without transitions has no graph: states change by Play only.
		string m_EntryState = "";
		Transition[] m_Transitions = new Transition[0];

		public AnimationClip[] animationClips
		{
			get { return m_Clips; }
			set { m_Clips = value ?? new AnimationClip[0]; }
		}

		internal string EntryState
		{
			get { return m_EntryState ?? ""; }
		}

		internal Transition[] Transitions
		{
			get { return m_Transitions ?? new Transition[0]; }
		}

		// A transition from a state ("" is Any State) to another, taken once every condition holds.
		internal sealed class Transition
		{
			public string from = "";
			public string to = "";
			public Condition[] conditions = new Condition[0];
		}

		// If: a bool or trigger is set; Equals: an int or float parameter equals the threshold.
		internal enum ConditionMode
		{
			If = 1,
			Equals = 6
		}

		internal sealed class Condition
		{
			public string parameter = "";
			public ConditionMode mode = ConditionMode.If;
			public float threshold;
		}
	}

	public struct AnimatorStateInfo
	{
		internal string m_Name;
		internal string m_Layer;
		internal float m_NormalizedTime;
		internal float m_Length;
		internal float m_Speed;

		public bool IsName(string name)
		{
			if (string.IsNullOrEmpty(name) || m_Name == null)
				return false;
			return name == m_Name || name == m_Layer + "." + m_Name;
		}

		public float normalizedTime
		{
			get { return m_NormalizedTime; }
		}
	}

	public class Animator : Behaviour
	{
		// A layer's current state; its time is kept as a base value plus the Time.time elapsed since the anchor.
		class LayerState
		{
			public string Name = "";
			public float BaseTime;
			public float Anchor;
			public float Weight;
		}

		Dictionary<string, object> m_Params = new Dictionary<string, object>();
		HashSet<string> m_Triggers = new HashSet<string>();
		List<LayerState> m_Layers = new List<LayerState>();
		float m_Speed = 1f;
		int m_Owner;

		public Animator()
		{
			m_Owner = GetInstanceID();
		}

		// Instantiate copies fields shallowly: a copy takes its own tables on first use.
		void Own()
		{
			if (m_Owner == GetInstanceID())
				return;
			m_Owner = GetInstanceID();
			m_Params = new Dictionary<string, object>(m_Params);
			m_Triggers = new HashSet<string>(m_Triggers);
			List<LayerState> layers = new List<LayerState>();
			foreach (LayerState l in m_Layers)
				layers.Add(new LayerState { Name = l.Name, BaseTime = l.BaseTime, Anchor = l.Anchor, Weight = l.Weight });
			m_Layers = layers;
		}

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public bool isInitialized
		{
			get { return true; }
		}

		public float speed
		{
			get { return m_Speed; }
			set
			{
				Own();
				foreach (LayerState l in m_Layers)
					Fold(l);
				m_Speed = value;
			}
		}

		public int layerCount
		{
			get
			{
				Own();
				return Math.Max(1, m_Layers.Count);
			}
		}

		LayerState Layer(int index)
		{
			Own();
			if (index < 0)
				index = 0;
			while (m_Layers.Count <= index)
				m_Layers.Add(new LayerState { Name = m_Layers.Count == 0 && runtimeAnimatorController != null ? runtimeAnimatorController.EntryState : "", Anchor = Time.time, Weight = m_Layers.Count == 0 ? 1f : 0f });
			return m_Layers[index];
		}

		// Once a frame: the first transition of the controller's graph that can be taken moves the base layer to
		// its state (Any State transitions first), consuming the triggers it tested.
		internal void Evaluate()
		{
			if (runtimeAnimatorController == null || runtimeAnimatorController.Transitions.Length == 0)
				return;
			LayerState l = Layer(0);
			for (int pass = 0; pass < 2; pass++)
				foreach (RuntimeAnimatorController.Transition t in runtimeAnimatorController.Transitions)
				{
					bool fromAny = string.IsNullOrEmpty(t.from);
					if ((pass == 0 ? !fromAny : (fromAny || t.from != l.Name)) || !CanTake(t))
						continue;
					foreach (RuntimeAnimatorController.Condition c in t.conditions ?? new RuntimeAnimatorController.Condition[0])
						if (m_Triggers.Contains(c.parameter))
							ResetTrigger(c.parameter);
					Play(t.to, 0, 0f);
					return;
				}
		}

		bool CanTake(RuntimeAnimatorController.Transition t)
		{
			foreach (RuntimeAnimatorController.Condition c in t.conditions ?? new RuntimeAnimatorController.Condition[0])
			{
				object v;
				m_Params.TryGetValue(c.parameter ?? "", out v);
				double value = v is bool ? ((bool)v ? 1 : 0) : v is int ? (int)v : v is float ? (float)v : 0;
				if (c.mode == RuntimeAnimatorController.ConditionMode.If ? value == 0 : value != c.threshold)
					return false;
			}
			return true;
		}

		void Fold(LayerState l)
		{
			float len = StateLength(l.Name);
			l.BaseTime += (Time.time - l.Anchor) * m_Speed / len;
			l.Anchor = Time.time;
		}

		// A state's length is that of the controller clip of the same name, else one second.
		float StateLength(string state)
		{
			if (runtimeAnimatorController != null)
				foreach (AnimationClip c in runtimeAnimatorController.animationClips)
					if (c != null && c.name == state && c.length > 0f)
						return c.length;
			return 1f;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			LayerState l = Layer(layerIndex);
			Fold(l);
			AnimatorStateInfo info = new AnimatorStateInfo();
			info.m_Name = l.Name;
			info.m_Layer = layerIndex == 0 ? "Base Layer" : "Layer " + layerIndex;
			info.m_NormalizedTime = l.BaseTime;
			info.m_Length = StateLength(l.Name);
			info.m_Speed = m_Speed;
			return info;
		}

		public void Play(string stateName)
		{
			Play(stateName, -1, float.NegativeInfinity);
		}

		public void Play(string stateName, int layer, float normalizedTime)
		{
			LayerState l = Layer(layer);
			bool same = l.Name == stateName;
			l.Name = stateName ?? "";
			l.Anchor = Time.time;
			if (!float.IsNegativeInfinity(normalizedTime))
				l.BaseTime = normalizedTime;
			else if (!same)
				l.BaseTime = 0f;
		}

		public void ForceStateNormalizedTime(float normalizedTime)
		{
			LayerState l = Layer(0);
			l.BaseTime = normalizedTime;
			l.Anchor = Time.time;
		}

		public void Rebind()
		{
			Own();
			m_Layers.Clear();
		}

		public void StopPlayback()
		{
		}

		public void SetLayerWeight(int layerIndex, float weight)
		{
			Layer(layerIndex).Weight = weight;
		}

		T Get<T>(string name)
		{
			Own();
			object v;
			if (name != null && m_Params.TryGetValue(name, out v) && v is T)
				return (T)v;
			return default(T);
		}

		public void SetBool(string name, bool value)
		{
			Own();
			m_Params[name] = value;
		}

		public bool GetBool(string name)
		{
			return Get<bool>(name);
		}

		public void SetFloat(string name, float value)
		{
			Own();
			m_Params[name] = value;
		}

		public float GetFloat(string name)
		{
			return Get<float>(name);
		}

		public void SetInteger(string name, int value)
		{
			Own();
			m_Params[name] = value;
		}

		public int GetInteger(string name)
		{
			return Get<int>(name);
		}

		// A trigger stays set until ResetTrigger or a transition of the controller's graph that tests it; GetBool reads it.
		public void SetTrigger(string name)
		{
			Own();
			m_Params[name] = true;
			m_Triggers.Add(name);
		}

		public void ResetTrigger(string name)
		{
			Own();
			m_Params[name] = false;
		}

		public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition)
		{
		}

		public void SetIKPositionWeight(AvatarIKGoal goal, float value)
		{
		}

		public void SetLookAtPosition(Vector3 lookAtPosition)
		{
		}
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
		{
		}

		public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash)
		{
		}
	}
}
