/*
 * Runs NGUI scripts, with input from UICamera.Click and time from EngineLoop frames.
 */
using UnityEngine;
using Xunit;

// The NGUI stand-in driving first-commit UI scripts.
public class NguiTests : EngineTest
{
	[Fact]
	public void ClickOnButtonActivatesItsTarget()
	{
		var panel = new GameObject("Panel");
		panel.SetActive(false);
		var button = new GameObject("Button");
		button.AddComponent<BoxCollider>();
		var activate = button.AddComponent<UIButtonActivate>();
		activate.target = panel;

		// Click must return true, and the panel that began inactive must be active afterwards.
		Assert.True(UICamera.Click(button));
		Assert.True(panel.activeSelf);
	}

	[Fact]
	public void CountLabelAnimatorCountsToTargetAndCallsBackOnce()
	{
		var go = new GameObject("Count");
		var label = go.AddComponent<UILabel>();
		var animator = go.AddComponent<CountLabelAnimator>();
		animator.countLabel = label;
		int calls = 0;
		// The count runs to 100 over one second. After 15 frames it must be partway (30 to 70),
		// and after 45 it must be exactly 100 with the label matching. The callback must have run
		// once, not on every later frame.
		animator.StartCountAnimation(new CountLabelAnimator.CountLabelData(100), 1f, () => calls++);

		EngineLoop.Step(15);
		Assert.InRange(animator.pCurrentCount, 30, 70);
		EngineLoop.Step(30);

		Assert.Equal(100, animator.pCurrentCount);
		Assert.Equal("100", label.text);
		Assert.Equal(1, calls);
	}
}
