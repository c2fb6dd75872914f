/*
 * Turns off this object's renderer at start when hideOnPlay is set.
 */
using UnityEngine;

public class HideOnPlay : MonoBehaviour
{
	public bool hideOnPlay = true;

	private void Start()
	{
		if(hideOnPlay)
		{
			GetComponent<Renderer>().enabled = false;
		}
	}
}
