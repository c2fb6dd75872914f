/*
 * Steps behaviours frame by frame through EngineLoop and samples their objects between steps.
 */
using UnityEngine;
using Xunit;

// The engine stand-in's loop running first-commit behaviours.
public class EngineLoopTests : EngineTest
{
	[Fact]
	public void BackAndForthMovesBetweenItsEndsOverFrames()
	{
		var go = new GameObject("Obstacle");
		go.AddComponent<Rigidbody>();
		var mover = go.AddComponent<BackAndForth>();
		mover.distanceLeft = 2f;
		mover.moveTime = 1f;

		// With distanceLeft 2 and moveTime 1, x must be near 0 after 16 frames and between 1.5 and
		// 2.01 after 31. After 61 frames it must be below that value, so the object has turned
		// back.
		EngineLoop.Step(16);
		float mid = go.transform.position.x;
		EngineLoop.Step(15);
		float end = go.transform.position.x;
		EngineLoop.Step(30);

		Assert.InRange(mid, -0.5f, 0.5f);
		Assert.InRange(end, 1.5f, 2.01f);
		Assert.True(go.transform.position.x < end);
	}

	[Fact]
	public void SelfDestructRemovesItsObjectAfterItsLifeTime()
	{
		var go = new GameObject("Fx");
		go.AddComponent<SelfDestruct>()._LifeTime = 0.5f;

		EngineLoop.Step(10);
		Assert.True(go);
		EngineLoop.Step(10);
		Assert.False(go);
		Assert.Null(GameObject.Find("Fx"));
	}
}
