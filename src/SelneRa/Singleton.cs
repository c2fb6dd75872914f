using UnityEngine;

namespace SelneRa
{
	/// <summary>
	/// The same registry as the global Singleton&lt;T&gt;, for code that names it inside SelneRa.
	/// </summary>
	public class Singleton<T> : global::Singleton<T> where T : MonoBehaviour
	{
	}
}
