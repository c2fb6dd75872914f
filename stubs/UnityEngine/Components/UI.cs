// Stand-in for the Unity engine: the uGUI components the scripts use (values only; nothing is drawn).
namespace UnityEngine.UI
{
	public abstract class Graphic : Behaviour
	{
		public Color color { get; set; } = Color.white;
		public Material material { get; set; }
		public bool raycastTarget { get; set; } = true;
	}

	public class Text : Graphic
	{
		public string text { get; set; } = "";
		public int fontSize { get; set; } = 14;
		public bool supportRichText { get; set; } = true;
	}

	public class Image : Graphic
	{
		public bool preserveAspect { get; set; }
	}

	public class LayoutGroup : Behaviour
	{
	}
}
