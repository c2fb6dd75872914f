// Stand-in for the Unity engine: the per-frame and reset hooks of the component stand-ins, called by EngineLoop.
namespace UnityEngine
{
	internal static class ComponentsLoop
	{
		// Once per frame after Update: playing Animations catch up with Time.time, so their clip events fire.
		internal static void Tick()
		{
			foreach (Animation a in Object.FindObjectsOfType<Animation>())
				if (a.enabled)
					a.Refresh();
		}

		// At EngineLoop.Reset: static engine settings back to their defaults.
		internal static void Reset()
		{
			RenderTexture.active = null;
			Physics.gravity = new Vector3(0f, -9.81f, 0f);
			Physics.queriesHitTriggers = true;
		}
	}
}
