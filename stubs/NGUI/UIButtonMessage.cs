// Stand-in for NGUI: UIButtonMessage sends a message naming a method to its target when its object is clicked,
// with the clicked object as the argument (a view's way of telling which of its buttons was hit).
using UnityEngine;

public class UIButtonMessage : MonoBehaviour
{
	public enum Trigger
	{
		OnClick,
		OnDoubleClick,
	}

	public GameObject target;
	public string functionName;
	public Trigger trigger = Trigger.OnClick;
	public bool includeChildren = false;

	void OnClick()
	{
		if (trigger == Trigger.OnClick)
			Send();
	}

	void OnDoubleClick()
	{
		if (trigger == Trigger.OnDoubleClick)
			Send();
	}

	void Send()
	{
		if (string.IsNullOrEmpty(functionName))
			return;
		GameObject receiver = target != null ? target : gameObject;
		if (includeChildren)
		{
			foreach (Transform child in receiver.GetComponentsInChildren<Transform>(true))
				child.gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
		else
			receiver.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}
