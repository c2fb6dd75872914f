using UnityEngine;

namespace SelneRa
{
	/// <summary>
	/// The in-game console's view, with the command handlers on it: a submitted line runs through
	/// UiConsole.Execute, and the output shows the console's latest lines.
	/// </summary>
	public class UiConsoleView : MonoBehaviour
	{
		public UIInput _Input;
		public UILabel _Output;

		public void OnSubmit()
		{
			UiConsole.Execute(_Input.value);
			_Input.value = string.Empty;
		}

		private void Update()
		{
			_Output.text = string.Join("\n", UiConsole.pLines.ToArray());
		}
	}
}
