// Stand-in for the Unity engine: immediate-mode GUI (GUI, GUILayout, GUIStyle, GUIContent). Nothing is drawn and nothing is clicked,
// so controls return false or the value they were given.
namespace UnityEngine
{
	public class GUIContent
	{
		public static readonly GUIContent none = new GUIContent("");

		public string text { get; set; }
		public Texture image { get; set; }
		public string tooltip { get; set; }

		public GUIContent()
		{
			text = "";
			tooltip = "";
		}

		public GUIContent(string text)
		{
			this.text = text;
			tooltip = "";
		}

		public GUIContent(string text, string tooltip)
		{
			this.text = text;
			this.tooltip = tooltip;
		}

		public GUIContent(Texture image)
		{
			this.image = image;
			text = "";
			tooltip = "";
		}
	}

	public class GUIStyleState
	{
		public Color textColor { get; set; }
		public Texture2D background { get; set; }
	}

	public class GUIStyle
	{
		public static GUIStyle none { get { return new GUIStyle(); } }

		public GUIStyle()
		{
			name = "";
			normal = new GUIStyleState();
			hover = new GUIStyleState();
			active = new GUIStyleState();
			richText = true;
		}

		public GUIStyle(GUIStyle other)
			: this()
		{
			if (other == null)
			{
				return;
			}
			name = other.name;
			fontSize = other.fontSize;
			wordWrap = other.wordWrap;
			richText = other.richText;
			normal.textColor = other.normal.textColor;
			normal.background = other.normal.background;
		}

		public string name { get; set; }
		public int fontSize { get; set; }
		public bool wordWrap { get; set; }
		public bool richText { get; set; }
		public GUIStyleState normal { get; set; }
		public GUIStyleState hover { get; set; }
		public GUIStyleState active { get; set; }
		public float fixedWidth { get; set; }
		public float fixedHeight { get; set; }
	}

	public sealed class GUILayoutOption
	{
		internal readonly string kind;
		internal readonly float value;

		internal GUILayoutOption(string kind, float value)
		{
			this.kind = kind;
			this.value = value;
		}
	}

	public class GUI
	{
		public static Color color { get; set; } = Color.white;
		public static Color backgroundColor { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;
		public static bool enabled { get; set; } = true;
		public static bool changed { get; set; }
		public static int depth { get; set; }
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void Label(Rect position, GUIContent content) { }
		public static void Box(Rect position, string text) { }
		public static void Box(Rect position, string text, GUIStyle style) { }
		public static void DrawTexture(Rect position, Texture image) { }
		public static bool Button(Rect position, string text) { return false; }
		public static bool Button(Rect position, string text, GUIStyle style) { return false; }
		public static bool Button(Rect position, GUIContent content) { return false; }
		public static bool Button(Rect position, Texture image) { return false; }
		public static bool Toggle(Rect position, bool value, string text) { return value; }
		public static string TextField(Rect position, string text) { return text; }
		public static string TextArea(Rect position, string text) { return text; }
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { return value; }
		public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue) { return value; }
		public static void BeginGroup(Rect position) { }
		public static void EndGroup() { }
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
		public static void EndScrollView() { }
		public static void FocusControl(string name) { }
		public static void SetNextControlName(string name) { }
	}

	public class GUILayout
	{
		public static GUILayoutOption Width(float width) { return new GUILayoutOption("Width", width); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption("Height", height); }
		public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption("MinWidth", minWidth); }
		public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption("MaxWidth", maxWidth); }
		public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption("MinHeight", minHeight); }
		public static GUILayoutOption MaxHeight(float maxHeight) { return new GUILayoutOption("MaxHeight", maxHeight); }
		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption("ExpandWidth", expand ? 1f : 0f); }
		public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption("ExpandHeight", expand ? 1f : 0f); }

		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
		public static void Label(GUIContent content, params GUILayoutOption[] options) { }
		public static void Label(Texture image, params GUILayoutOption[] options) { }
		public static void Box(string text, params GUILayoutOption[] options) { }
		public static bool Button(string text, params GUILayoutOption[] options) { return false; }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return false; }
		public static bool Button(GUIContent content, params GUILayoutOption[] options) { return false; }
		public static bool Button(Texture image, params GUILayoutOption[] options) { return false; }
		public static bool RepeatButton(string text, params GUILayoutOption[] options) { return false; }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }
		public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options) { return selected; }
		public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options) { return selected; }
		public static string TextField(string text, params GUILayoutOption[] options) { return text; }
		public static string TextField(string text, int maxLength, params GUILayoutOption[] options) { return text; }
		public static string TextArea(string text, params GUILayoutOption[] options) { return text; }
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }
		public static float VerticalSlider(float value, float topValue, float bottomValue, params GUILayoutOption[] options) { return value; }
		public static void Space(float pixels) { }
		public static void FlexibleSpace() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static void BeginArea(Rect screenRect) { }
		public static void BeginArea(Rect screenRect, string text) { }
		public static void EndArea() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
	}
}
