using UnityEngine;

/// <summary>
/// The rest of the camera's matrix helpers: back from a matrix to a position and a rotation.
/// </summary>
public partial class FieldCameraController
{
	private static void FromMatrix(Matrix4x4 mat, out Vector3 pos, out Quaternion rot)
	{
		pos = new Vector3(mat[0, 3], mat[1, 3], mat[2, 3]);
		rot = QuaternionFromMatrix(mat);
	}
}
