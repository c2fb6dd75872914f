/*
 * Drives one row of the object debug list. Its label shows the bound GameObject's name and state,
 * and OnChangeState toggles that object and logs its new state and path.
 */
using UnityEngine;
using SelneRa;
using UnityEngine.UI;

namespace SelneRa.DebugPerformance
{
	public class SceneObject : MonoBehaviour 
{
		public Text _Name;

		private GameObject mObject;

		public void Init(GameObject inObj)
		{
			mObject = inObj;
			UpdateName();
		}

		void UpdateName()
		{
			// An inactive object named Street shows "Street-InActive" in red.
			_Name.text = mObject.name + "-" + (mObject.activeSelf ? "Active" : "InActive");
			_Name.color = mObject.activeSelf ? Color.white : Color.red;
		}

		public void OnChangeState()
		{
			Input.ResetInputAxes();
			mObject.SetActive(!mObject.activeSelf);
			Debug.LogError("State change : " + mObject.activeSelf +" -- " + mObject.GetObjectPath());
			UpdateName();
		}
	}
}
