/*
 * Switches between a level-won effect and an unlock-gate effect so at most one shows, skipping any
 * unassigned object, and turns both off when the panel is hidden.
 */
using UnityEngine;

public class EffectsPanel : GuiPanel {
	public GameObject _LevelWon;
	public GameObject _UnlockGate;

	protected override void OnHidden() {
		base.OnHidden();
		if (_LevelWon != null) _LevelWon.SetActive(false);
		if (_UnlockGate != null) _UnlockGate.SetActive(false);
	}

	public void ShowLevelWonEffects() {
		if (_LevelWon != null) _LevelWon.SetActive(true);
		if (_UnlockGate != null) _UnlockGate.SetActive(false);
	}

	public void ShowUnlockGateEffects() {
		if (_LevelWon != null) _LevelWon.SetActive(false);
		if (_UnlockGate != null) _UnlockGate.SetActive(true);
	}
}
