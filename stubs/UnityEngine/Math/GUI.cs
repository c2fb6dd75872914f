// Stand-in for the Unity engine: immediate-mode GUI (GUILayout). Nothing is drawn and nothing is clicked,
// so controls return false or the value they were given.
namespace UnityEngine
{
	public sealed class GUILayoutOption
	{
	}

	public class GUILayout
	{
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static bool Button(string text, params GUILayoutOption[] options) { return false; }
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }
		public static void Space(float pixels) { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
	}
}
