/*
 * Registers itself under the console name "bag" and handles "add <kind>": when the kind matches
 * Common, Rare or Premium it stores a new bag slot and refreshes the bag slot UI if one exists.
 */
using SelneRa;
using SelneRa.SoccerHeroes.BagSlot.UI;
using SelneRa.SoccerHeroes.Gameplay.BagSlot;
using static SelneRa.SoccerHeroes.Gameplay.BagSlot.BagSlots;

public class BagConsole : BaseBehaviour, IConsole
{
	void Start()
	{
		UiConsole.Register("bag", this);
	}

	public void OnHelp()
	{
		UiConsole.WriteLine("Help from BagConsole");
	}

	public bool OnExecute(string[] args, string baseCommand)
	{
		if (args[0] == "add")
		{
			if (args.Length == 2)
			{
                string[] arrSlot = {"Common", "Rare", "Premium" };

				for (int i = 0; i < arrSlot.Length; i++)
				{
					// Returns true only on a match; any other kind or argument count falls through
					// to false with no message.
					if (Utilities.Equals(args[1], arrSlot[i]))
					{
						BagSlot bag_slot = new BagSlot(arrSlot[i], 60, 10, 0);
						BagSlotsManager.SetBagSlot(bag_slot, true);
						if (GuiSingleton<UiBagSlots>.HasInstance())
						{
							GuiSingleton<UiBagSlots>.Instance.RefreshSlots();
						}
						return true;
					}
				}

			}
		}
		else
		{
			UiConsole.WriteLine("Invalid command!, try \"player slot add bag_id");
		}

        return false;
	}
}
