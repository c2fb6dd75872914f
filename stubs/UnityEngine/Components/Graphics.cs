// Stand-in for the Unity engine: GL, Graphics, static batching and screen capture (no drawing).
using System.IO;

namespace UnityEngine
{
	public static class GL
	{
		// The only "drawing": the active render texture remembers the clear color, which ReadPixels returns.
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
			Clear(clearDepth, clearColor, backgroundColor, 1f);
		}

		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
		{
			if (clearColor && RenderTexture.active != null)
				RenderTexture.active.m_ClearColor = backgroundColor;
		}
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest)
		{
		}
	}

	public static class StaticBatchingUtility
	{
		public static void Combine(GameObject staticBatchRoot)
		{
		}
	}

	public static class ScreenCapture
	{
		public static void CaptureScreenshot(string filename)
		{
			CaptureScreenshot(filename, 1);
		}

		// Writes a blank PNG of the screen size; a relative name goes under Application.persistentDataPath.
		public static void CaptureScreenshot(string filename, int superSize)
		{
			if (string.IsNullOrEmpty(filename))
				return;
			string path = Path.IsPathRooted(filename) ? filename : Path.Combine(Application.persistentDataPath, filename);
			string dir = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(dir))
				Directory.CreateDirectory(dir);
			int size = superSize > 1 ? superSize : 1;
			File.WriteAllBytes(path, PngWriter.Blank(Screen.width * size, Screen.height * size));
		}
	}
}
