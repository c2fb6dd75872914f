/*
 * Asset holding camera settings per kick type; ScenarioData picks the entry that matches its own
 * kick type.
 */
using UnityEngine;

[System.Serializable]
public class ScenarioCamSettings : ScriptableObject {
	public CamSettings[] _CamSettings;
	
	[System.Serializable]
	public class CamSettings {
		public KickType _KickType;
		public Vector3 _CamLookAtFromPlayerPos;
		public float _CamOffsetY;
		public Vector2 _AllowedCamZoomRange;
		public Vector2 _RotateRange = new Vector2(0,355);
	}
}
