/*
 * Serializable records that place an obstacle in a scenario, and that map an obstacle type and
 * difficulty to an asset path.
 */
using System;
using UnityEngine;
using SelneRa;

[System.Serializable]
public class ObstacleData {
	public int id; // Index number
	public ObstacleType type;
	public Vector3 position;
	public Vector3 rotation;
	public float moveDistance; // Total movement distance
	public float normalizedPos;

    public ObstaclesDifficulty _DefenderDifficulty;
	
	/// <summary>
	/// The four-argument form centres the obstacle with normalizedPos 0.5. Neither constructor sets
	/// rotation or _DefenderDifficulty, so they keep their default values.
	/// </summary>
	public ObstacleData(int id, ObstacleType type, Vector3 position, float moveDistance) : this(id, type, position, moveDistance, 0.5f) { }
	
	public ObstacleData(int id, ObstacleType type, Vector3 position, float moveDistance, float normalizedPos) {
		this.id = id;
		this.type = type;
		this.position = position;	
		this.moveDistance = moveDistance;
		this.normalizedPos = normalizedPos;
    }
	/// <summary>
	/// Returns this same instance, not a copy.
	/// </summary>
	public ObstacleData self {
		get {
			return this;
		}
	}
	
	public override string ToString () {
		return "ObstacleData - ID: " + id + ", Type: " + type + ", Pos: " + position + ", MoveDistance" + moveDistance;
	}
}

[System.Serializable]
public class ObstcalesPath {
	
	public ObstacleType _Type;
	public ObstaclesDifficulty _Difficulty;
	public string _Path;
}
