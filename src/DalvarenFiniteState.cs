using System;
using System.Collections.Generic;

/// <summary>
/// One state of a DalvarenFSM. The FSM keeps these in its serialized list and calls Init when the
/// state is entered and DeInit when it is left; the state's logic (a StateBase child named
/// "&lt;name&gt;Logic") subscribes its own Init/DeInit to them.
/// </summary>
[Serializable]
public class DalvarenFiniteState
{
	/// <summary>
	/// The state's key in the FSM, e.g. "MainMenu".
	/// </summary>
	public string name;

	/// <summary>
	/// Names of the states this one may change to; an empty list allows any state.
	/// </summary>
	public List<string> _Transitions = new List<string>();

	[NonSerialized]
	private Action mOnInit;
	[NonSerialized]
	private Action mOnDeInit;

	public DalvarenFiniteState()
	{
	}

	public DalvarenFiniteState(string inName)
	{
		name = inName;
	}

	public void Subscribe(Action inInit, Action inDeInit)
	{
		if (inInit != null)
		{
			mOnInit += inInit;
		}
		if (inDeInit != null)
		{
			mOnDeInit += inDeInit;
		}
	}

	public void Init()
	{
		if (mOnInit != null)
		{
			mOnInit();
		}
	}

	public void DeInit()
	{
		if (mOnDeInit != null)
		{
			mOnDeInit();
		}
	}

	public bool CanTransitionToState(DalvarenFiniteState inNextState)
	{
		if (inNextState == null)
		{
			return false;
		}
		return _Transitions == null || _Transitions.Count == 0 || _Transitions.Contains(inNextState.name);
	}
}
