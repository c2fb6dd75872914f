using UnityEngine;


public class FxLoopTrailKiller : MonoBehaviour 
{
		public ParticleSystem[] particleSystems;
		private TrailRenderer[] mTrailRenderers;
		private float[] mTrailTimes;
		private bool mRestoreTrails;

		void Awake () 
		{
			mTrailRenderers = GetComponentsInChildren<TrailRenderer> ();
			mTrailTimes = new float[mTrailRenderers.Length];
			for (int i = 0; i < mTrailRenderers.Length; i ++)
				mTrailTimes[i] = mTrailRenderers[i].time;
		}

		void LateUpdate ()
		{
			if (!mRestoreTrails)
				return;
			mRestoreTrails = false;
			for (int i = 0; i < mTrailRenderers.Length; i ++)
				mTrailRenderers[i].time = mTrailTimes[i];
		}

		/// <summary>
		/// Clears and rewinds every listed particle system and child trail so a pooled effect
		/// restarts with no leftover particles. Setting the trail time to 0 gives trails a zero
		/// lifetime until the next LateUpdate restores their original time.
		/// </summary>
		public void KillFx()
		{
			for (int i = 0; i < particleSystems.Length; i ++)
			{
				particleSystems[i].Clear();
				particleSystems[i].time = 0;
			}

			for(int i = 0; i < mTrailRenderers.Length; i ++)
			{
				mTrailRenderers[i].Clear();
				mTrailRenderers[i].time = 0;
			}
			mRestoreTrails = true;
		}
}
