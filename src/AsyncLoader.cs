using UnityEngine;

/// <summary>
/// The hidden object, kept across scene loads, that runs the game's asynchronous loads. Init makes
/// it once; later calls find it in place.
/// </summary>
public class AsyncLoader : MonoBehaviour
{
	private static AsyncLoader mInstance = null;

	public static void Init()
	{
		if (mInstance != null)
		{
			return;
		}
		GameObject loader = new GameObject("AsyncLoader");
		DontDestroyOnLoad(loader);
		mInstance = loader.AddComponent<AsyncLoader>();
	}

	private void OnDestroy()
	{
		if (mInstance == this)
		{
			mInstance = null;
		}
	}
}
