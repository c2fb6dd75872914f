using UnityEngine;

/// <summary>
/// One defender of a ShotScenarioData: where it stands.
/// </summary>
[System.Serializable]
public class DefenderData
{
	public Vector3 position;
}
