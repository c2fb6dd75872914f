/*
 * Registers a debug console command named "Energy" that changes energy settings and the balance at
 * runtime through PlayerIOManager.Energy. OnExecute takes a subcommand and then an integer, and
 * returns false when there are not exactly two arguments or the value does not parse.
 */
using UnityEngine;
using SelneRa;

public class EnergyConsole : MonoBehaviour, IConsole
{
    void Start()
    {
        UiConsole.Register("Energy", this);
    }

    public void OnHelp()
    {
        UiConsole.WriteLine("Cannot update Energy data");
    }

    public bool OnExecute(string[] args, string baseCommand)
    {
        if (args.Length == 2)
        {
            int newValue = 0;
            if (int.TryParse(args[1], out newValue))
            {
                // "rt" sets the recovery duration in seconds and "bme" the base maximum, while
                // "add" and "rm"/"remove" add or take energy through the same methods the game
                // uses.
                if (args[0] == "rt")
                {
                    PlayerIOManager.Energy._RecoveryEnergyDuration = newValue;
                }
                else if (args[0] == "bme")
                {
                    PlayerIOManager.Energy._BaseMaxEnergy = newValue;
                }
                else if (args[0] == "add")
                {
                    PlayerIOManager.Energy.AddEnergy(newValue);
                }
                else if (args[0] == "remove" || args[0] == "rm")
                {
                    PlayerIOManager.Energy.LostEnergy(newValue);
                }

                return true;
            }
            else
            {
                UiConsole.WriteLine("Cannot parse value to INTEGER");
            }
        }

        return false;
    }
}
