using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the named AnimBase entries on its object. Several entries may share a name and play
/// together; names may also play side by side. Each Once entry that reaches its end raises
/// _OnAnimationDone with the entry name, so an Anim3D with two "In" entries reports "In" twice,
/// which is what GuiPanel counts. Looping entries never finish. The Silent calls play no sounds.
/// Entries advance in Update, so an inactive Anim3D does not play.
/// </summary>
public class Anim3D : MonoBehaviour
{
	/// <summary>
	/// Listeners get the Anim3D and the finished entry's name: first those the prefab sets (_Calls), then those
	/// added in code.
	/// </summary>
	[Serializable]
	public class AnimationDoneEvent
	{
		/// <summary>
		/// A listener set in the prefab: the method of that name taking (Anim3D, string), or only the Anim3D, on a script of _Target.
		/// </summary>
		[Serializable]
		public class PersistentCall
		{
			public GameObject _Target;
			public string _Method = "";
		}

		public List<PersistentCall> _Calls = new List<PersistentCall>();
		[NonSerialized] private List<Action<Anim3D, string>> mListeners = new List<Action<Anim3D, string>>();

		private List<Action<Anim3D, string>> pListeners
		{
			get
			{
				if (mListeners == null)
				{
					mListeners = new List<Action<Anim3D, string>>();
				}
				return mListeners;
			}
		}

		public void AddListener(Action<Anim3D, string> inListener)
		{
			if (inListener != null)
			{
				pListeners.Add(inListener);
			}
		}

		public void RemoveListener(Action<Anim3D, string> inListener)
		{
			pListeners.Remove(inListener);
		}

		public void RemoveAllListeners()
		{
			pListeners.Clear();
		}

		/// <summary>
		/// True when a listener is a method of that name (lambdas have compiler-made names).
		/// </summary>
		public bool HasEventName(string inMethodName)
		{
			return pListeners.Exists(l => l.Method.Name == inMethodName);
		}

		public void Invoke(Anim3D inAnim, string inName)
		{
			foreach (PersistentCall call in _Calls)
			{
				if (call != null && call._Target != null)
				{
					foreach (MonoBehaviour script in call._Target.GetComponents<MonoBehaviour>())
					{
						System.Reflection.MethodInfo method = script.GetType().GetMethod(call._Method, new Type[] { typeof(Anim3D), typeof(string) });
						if (method != null)
						{
							method.Invoke(script, new object[] { inAnim, inName });
						}
						else if ((method = script.GetType().GetMethod(call._Method, new Type[] { typeof(Anim3D) })) != null)
						{
							method.Invoke(script, new object[] { inAnim });
						}
					}
				}
			}
			// A copy, because listeners often remove themselves (or all listeners) while called.
			foreach (Action<Anim3D, string> listener in pListeners.ToArray())
			{
				listener(inAnim, inName);
			}
		}
	}

	public List<AnimBase> _Anims = new List<AnimBase>();
	public string _DefaultAnim = "";
	public bool _IgnoreTimeScale = true;
	public AnimationDoneEvent _OnAnimationDone = new AnimationDoneEvent();

	protected virtual void Awake()
	{
		InitEntries();
	}

	private void InitEntries()
	{
		foreach (AnimBase anim in _Anims)
		{
			if (anim != null)
			{
				anim.SetOwner(this);
			}
		}
	}

	public void Play(string inName)
	{
		Play(inName, true);
	}

	public void SilentPlay(string inName)
	{
		Play(inName, false);
	}

	public void PlayDefaultAnim()
	{
		Play(_DefaultAnim, true);
	}

	public void PlayAnim()
	{
		PlayDefaultAnim();
	}

	private void Play(string inName, bool inPlaySound)
	{
		InitEntries();
		foreach (AnimBase anim in _Anims)
		{
			if (anim != null && anim._Name == inName)
			{
				anim.Start(transform, inPlaySound);
			}
		}
	}

	public bool IsPlaying(string inName)
	{
		return _Anims.Exists(a => a != null && a._Name == inName && a.pIsPlaying);
	}

	/// <summary>
	/// Stops every entry where it is, without raising _OnAnimationDone.
	/// </summary>
	public void Stop()
	{
		foreach (AnimBase anim in _Anims)
		{
			if (anim != null)
			{
				anim.Stop();
			}
		}
	}

	/// <summary>
	/// Stops and rewinds the named entries without sound or _OnAnimationDone; with inApply the
	/// start pose is put on the object at once, otherwise it applies when the entry next plays.
	/// </summary>
	public void SilentReset(string inName, bool inApply = false)
	{
		InitEntries();
		foreach (AnimBase anim in _Anims)
		{
			if (anim != null && anim._Name == inName)
			{
				anim.Reset(inApply);
			}
		}
	}

	/// <summary>
	/// Stops the named entries and puts the object back in their start pose.
	/// </summary>
	public void StopAndResetToBeginning(string inName)
	{
		SilentReset(inName, true);
	}

	/// <summary>
	/// The named entries take the current local position as the default their relative positions
	/// start from.
	/// </summary>
	public void ReInitDefaultPosition(string inName)
	{
		foreach (AnimBase anim in _Anims)
		{
			if (anim != null && anim._Name == inName)
			{
				anim.ReInitDefaultPosition(transform);
			}
		}
	}

	protected virtual void Update()
	{
		float delta = _IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		List<AnimBase> finished = null;
		foreach (AnimBase anim in _Anims.ToArray())
		{
			if (anim != null && anim.Advance(transform, delta))
			{
				if (finished == null)
				{
					finished = new List<AnimBase>();
				}
				finished.Add(anim);
			}
		}
		if (finished == null)
		{
			return;
		}
		foreach (AnimBase anim in finished)
		{
			anim.SendDoneMessage();
			_OnAnimationDone.Invoke(this, anim._Name);
		}
	}

	protected virtual void OnDestroy()
	{
		// GuiPanel.OnAnimDestroy drops this from the panel's list.
		gameObject.SendMessageUpwards("OnAnimDestroy", this, SendMessageOptions.DontRequireReceiver);
	}
}
