// Stand-in for the Unity engine: KeyCode, the keyboard/mouse/joystick key enum.
namespace UnityEngine
{
	public enum KeyCode
	{
		Escape = 27,
		Percent = 37,
		Plus = 43,
		Equals = 61,
		L = 108,
		P = 112,
		Q = 113,
		X = 120,
		RightArrow = 275,
		LeftArrow = 276,
	}
}
