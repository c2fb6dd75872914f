// Stand-in for the Unity engine: the uGUI components the scripts use (values only; nothing is drawn).
namespace UnityEngine.UI
{
	public abstract class Graphic : Behaviour
	{
		public Color color { get; set; } = Color.white;
	}

	public class Text : Graphic
	{
		public string text { get; set; } = "";
	}

	public class Image : Graphic
	{
	}

	public class LayoutGroup : Behaviour
	{
	}
}
