using UnityEngine;

/// <summary>
/// Where a flick aims: the point on the goal plane at a given height that the swipe heading
/// points to on screen, seen from the ball.
/// </summary>
public partial class FlickData {
	public bool GetWorldTarget(Camera cam, Vector3 ballPos, Vector2 viewportHeading, float worldY, float z, out Vector3 worldTarget) {
		worldTarget = Vector3.zero;
		if (cam == null || viewportHeading.sqrMagnitude < 1e-8f)
			return false;

		// The goal plane's line at this height, as seen on screen, met by the heading from the ball.
		Vector2 ball = cam.WorldToViewportPoint(ballPos);
		Vector2 a = cam.WorldToViewportPoint(new Vector3(ballPos.x - 1f, worldY, z));
		Vector2 b = cam.WorldToViewportPoint(new Vector3(ballPos.x + 1f, worldY, z));
		Vector2 line = b - a;
		float cross = viewportHeading.x * line.y - viewportHeading.y * line.x;
		if (Mathf.Abs(cross) < 1e-8f)
			return false;
		Vector2 diff = a - ball;
		float t = (diff.x * line.y - diff.y * line.x) / cross;
		if (t <= 0f)
			return false;

		Ray ray = cam.ViewportPointToRay(ball + viewportHeading * t);
		if (Mathf.Abs(ray.direction.z) < 1e-8f)
			return false;
		float along = (z - ray.origin.z) / ray.direction.z;
		if (along <= 0f)
			return false;
		worldTarget = ray.GetPoint(along);
		worldTarget.y = worldY;
		worldTarget.z = z;
		return true;
	}
}
