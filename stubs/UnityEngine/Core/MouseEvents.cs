// Stand-in for the Unity engine: the mouse messages to colliders (OnMouseDown, OnMouseDrag, OnMouseUp,
// OnMouseUpAsButton), sent each frame before Update. The collider is the nearest one hit by a ray through
// the mouse from the enabled cameras, highest depth first; the first camera whose ray hits one decides.
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class MouseEvents
	{
		static GameObject s_Pressed;

		internal static void Reset()
		{
			s_Pressed = null;
		}

		internal static void Send()
		{
			if (Input.GetMouseButtonDown(0))
			{
				s_Pressed = HitObject(Input.mousePosition);
				if (s_Pressed != null)
					s_Pressed.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
			}
			else if (Input.GetMouseButton(0) && s_Pressed != null)
			{
				s_Pressed.SendMessage("OnMouseDrag", SendMessageOptions.DontRequireReceiver);
			}
			if (Input.GetMouseButtonUp(0) && s_Pressed != null)
			{
				GameObject pressed = s_Pressed;
				s_Pressed = null;
				if (!pressed)
					return;
				pressed.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
				if (pressed && HitObject(Input.mousePosition) == pressed)
					pressed.SendMessage("OnMouseUpAsButton", SendMessageOptions.DontRequireReceiver);
			}
		}

		// The object under a screen point, as the mouse messages find it.
		internal static GameObject HitObject(Vector3 screenPoint)
		{
			List<Camera> cameras = new List<Camera>();
			foreach (Camera c in Object.FindObjectsOfType<Camera>())
				if (c.isActiveAndEnabled && c.targetTexture == null && c.pixelRect.Contains(screenPoint))
					cameras.Add(c);
			cameras.Sort((a, b) => b.depth.CompareTo(a.depth));
			foreach (Camera c in cameras)
			{
				RaycastHit hit;
				if (Physics.Raycast(c.ScreenPointToRay(screenPoint), out hit, c.farClipPlane, c.cullingMask))
					return hit.collider.gameObject;
			}
			return null;
		}
	}
}
