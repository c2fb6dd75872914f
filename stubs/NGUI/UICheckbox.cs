// Stand-in for NGUI: UICheckbox, the older name of a toggle, read and set through isChecked.
public class UICheckbox : UIToggle
{
	public bool isChecked
	{
		get { return value; }
		set { this.value = value; }
	}
}
