/*
 * Provides a "Currency" console command. Start registers it, and OnExecute parses a CurrencyType
 * name and an integer amount, then applies the amount through AddCurrency.
 */
using UnityEngine;
using SelneRa;
using System;

public class UiCurrencyConsole : MonoBehaviour, IConsole {

    // Use this for initialization
    void Start () {
        UiConsole.Register("Currency", this);
    }

    public void OnHelp() {
        UiConsole.WriteLine("Currency value to add/remove");
    }

    public bool OnExecute(string[] args, string baseCommand) {
        bool updated = false;
        // Any other argument count does nothing. An unknown type name makes Enum.Parse throw.
        if (args.Length == 2) { // currency type, value
            CurrencyType type = (CurrencyType)Enum.Parse(typeof(CurrencyType), args[0]);
            int value = 0;
            if (int.TryParse(args[1],out value)) {
                string update = "Currency updated";
                PlayerIOManager.UserData.AddCurrency(type, value);
                UiConsole.WriteLine(update);
            } else {
                UiConsole.WriteLine("Cannot parse to INTEGER!!!!");
            }
        } 
        // updated is never set, so this returns false in every case.
        return updated;
    }

}
