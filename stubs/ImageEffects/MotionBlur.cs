// Stand-in for Unity Standard Assets' MotionBlur image effect (global namespace, as the old assets had it): holds its settings.
using UnityEngine;

public class MotionBlur : MonoBehaviour
{
	public float blurAmount = 0.8f;
}
