/*
 * Serializable shot setup: player and ball positions, ball direction in degrees (0 to 360), ball
 * motion, keeper flag and defenders.
 */
using UnityEngine;

[System.Serializable]
public class ShotScenarioData {
  public Vector3 playerPosition;
  public Vector3 ballPosition;
  [Range(0, 360)]
  public float ballDirection = 90f;
  public BallMotion motion = BallMotion.Airborne;
  public bool goalTender;
  public DefenderData[] defenders = new DefenderData[0];
}
