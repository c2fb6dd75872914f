namespace SelneRa
{
	/// <summary>
	/// A command handler registered with UiConsole under a base command name.
	/// </summary>
	public interface IConsole
	{
		void OnHelp();

		bool OnExecute(string[] args, string baseCommand);
	}
}
