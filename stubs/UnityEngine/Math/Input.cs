// Stand-in for the Unity engine: Input. No device is attached, so every query answers "no input";
// the host or a test puts fingers on the screen through SimulatedTouches. As on a phone, the first finger
// also stands for the mouse (simulateMouseWithTouches).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		public static readonly List<Touch> SimulatedTouches = new List<Touch>();

		public static Touch[] touches { get { return SimulatedTouches.ToArray(); } }
		public static int touchCount { get { return SimulatedTouches.Count; } }

		public static Touch GetTouch(int index)
		{
			if (index < 0 || index >= SimulatedTouches.Count)
			{
				throw new ArgumentException("Index out of bounds.");
			}
			return SimulatedTouches[index];
		}

		public static bool simulateMouseWithTouches { get; set; } = true;
		public static Vector3 mousePosition { get { return MouseTouch(null) ? (Vector3)SimulatedTouches[0].position : Vector3.zero; } }

		public static bool GetKeyDown(KeyCode key) { return false; }
		public static bool GetMouseButton(int button) { return button == 0 && MouseTouch(null) && !MouseTouch(TouchPhase.Ended); }
		public static bool GetMouseButtonDown(int button) { return button == 0 && MouseTouch(TouchPhase.Began); }
		public static bool GetMouseButtonUp(int button) { return button == 0 && MouseTouch(TouchPhase.Ended); }

		// Whether the first finger is down (in the given phase) and stands for the mouse.
		static bool MouseTouch(TouchPhase? phase)
		{
			return simulateMouseWithTouches && SimulatedTouches.Count > 0 && (phase == null || SimulatedTouches[0].phase == phase);
		}
		public static bool GetButtonDown(string buttonName) { return false; }
		public static float GetAxis(string axisName) { return 0f; }

		public static void ResetInputAxes()
		{
		}
	}
}
