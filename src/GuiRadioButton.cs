/*
 * Makes a GuiButton act as one button in a radio set. Buttons under the same root that share a
 * radioGroup number form a group, and toggling any one of them turns it on and every other member
 * off. Each button also registers under a name made from the root's name and the group number, so
 * the group controller can restore defaults.
 */
using UnityEngine;
using SelneRa;

[RequireComponent(typeof(GuiButton))]
public class GuiRadioButton : MonoBehaviour 
{
	public Transform radioGroupRoot;
	public int radioGroup = 0;
	public bool isDefault = false;
	
	private string _groupName;

	private GuiButton _button;
	public GuiButton button { get { return _button; } }

	private GuiRadioButton[] _radiosInGroup;
	public GuiRadioButton[] radiosInGroup { get { return _radiosInGroup; } }

	public string groupName { get { return _groupName; } }

	void Awake () 
	{
		if(radioGroupRoot == null)
		{
			radioGroupRoot = transform.parent;
		}

		// For example, a root named Tabs with group 2 gives the name Tabs2.
		_groupName = radioGroupRoot.name + radioGroup.ToString();
		
		GuiRadioGroupController.Subscribe(_groupName, this);

		// The list is built once, here in Awake. GetComponentsInChildren skips inactive objects,
		// so buttons added or enabled later are missing from it.
		_radiosInGroup = FindAllInLocalGroup();

		_button = GetComponent<GuiButton>();
		_button.OnToggle += HandleOnButtonToggle;
	}

	public void ResetDefaults()
	{
		if(isDefault)
			SetButtonToggle(true);
		else
			SetButtonToggle(false);
	}

	public void SetButtonToggle(bool toggle)
	{
		_button.isToggled = toggle;
		_button.SetToggledState(toggle);
	}

	void HandleOnButtonToggle(GuiButton sender, bool toggle)
	{
		for(int i = 0; i < _radiosInGroup.Length; i++)
		{
			GuiRadioButton radioButton = _radiosInGroup[i];
			if(radioButton.button != sender)
			{
				radioButton.SetButtonToggle(false);
			}
			else
			{
				radioButton.SetButtonToggle(true);
			}
		}
	}

	GuiRadioButton[] FindAllInLocalGroup()
	{
		System.Collections.Generic.List< GuiRadioButton > radios = new System.Collections.Generic.List<GuiRadioButton>();

		foreach(GuiRadioButton radioButton in radioGroupRoot.GetComponentsInChildren<GuiRadioButton>())
		{
			if(radioButton.radioGroup == radioGroup)
			{
				radios.Add(radioButton);
			}
		}

		return radios.ToArray();
	}
}
