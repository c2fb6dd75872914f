using UnityEngine;

namespace SelneRa
{
	/// <summary>
	/// A scene object the loading screen waits on: the level counts as loaded once every WaitList in
	/// it reports ready. Subclasses override IsReady with their own test.
	/// </summary>
	public class WaitList : MonoBehaviour
	{
		public bool _IsReady = false;

		public virtual bool IsReady()
		{
			return _IsReady;
		}
	}
}
