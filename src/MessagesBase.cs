/*
 * Empty MonoBehaviour base whose Start and Update do nothing.
 */
using UnityEngine;

public class MessagesBase : MonoBehaviour 
{
	void Start ()
	{
	
	}
	
	void Update ()
	{
	
	}
}
