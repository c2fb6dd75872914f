// Stand-in for the Unity engine: the per-frame, fixed-step and reset hooks of the component stand-ins, called by EngineLoop.
namespace UnityEngine
{
	internal static class ComponentsLoop
	{
		// Once per frame after Update: playing Animations catch up with Time.time, so their clip events fire; Animators take
		// their controller's transitions.
		internal static void Tick()
		{
			foreach (Animation a in Object.FindObjectsOfType<Animation>())
				if (a.enabled)
					a.Refresh();
			foreach (Animator a in Object.FindObjectsOfType<Animator>())
				if (a.enabled)
					a.Evaluate();
		}

		// Each fixed step after the behaviours' FixedUpdate: rigidbodies move, touching colliders get their trigger and collision messages.
		internal static void FixedStep()
		{
			PhysicsWorld.Step(Time.fixedDeltaTime);
		}

		// At EngineLoop.Reset: static engine settings back to their defaults, no touching pairs remembered.
		internal static void Reset()
		{
			PhysicsWorld.Reset();
			RenderTexture.active = null;
			Physics.gravity = new Vector3(0f, -9.81f, 0f);
			Physics.queriesHitTriggers = true;
		}
	}
}
