/*
 * Adds a "Qlt" console command for Unity quality levels. "get" prints the name of the current
 * level. "set" takes a level index or name, plus an optional modifier flag, applies it through
 * QualitySettings.SetQualityLevel, and reads the level back to report it.
 */
using System;
using UnityEngine;
using SelneRa;

public class QualityConsole : BaseBehaviour, IConsole
{
    void Start()
    {
        UiConsole.Register("Qlt", this);
    }

    public void OnHelp()
    {
        UiConsole.WriteLine("Help from QualityConsole");
    }

    public bool OnExecute(string[] args, string baseCommand)
    {
        if (args[0] == "get")
        {
            // GetQualityLevel returns an index into QualitySettings.names, so this prints a name
            // such as the one shown in Project Settings.
            var currentQuality = UnityEngine.QualitySettings.names[UnityEngine.QualitySettings.GetQualityLevel()];
            UiConsole.WriteLine("Current Quality : " + currentQuality);
            UnityEngine.Debug.LogError("Current Quality : " + currentQuality);
        }
        else if (args[0] == "set" && args.Length >= 2)
        {
            var qualityIndex = 0;
            var isModifierOn = false;
            if (args.Length >= 3)
            {
                // The flag becomes SetQualityLevel's applyExpensiveChanges argument. Any word
                // other than "1" or "on" leaves it false.
                isModifierOn = args[2] == "1" || args[2] =="on";    // 1 means true, 0 means false, using on off as well
            }

            // A numeric argument is used directly. Otherwise the name is looked up exactly and
            // case-sensitively, and FindIndex gives -1 when nothing matches.
            if (!int.TryParse(args[1], out qualityIndex))
            {
                qualityIndex = Array.FindIndex(UnityEngine.QualitySettings.names, n => n.Equals(args[1]));
            }

            // This single range check rejects both out-of-range numbers such as 99 and the -1 from
            // a failed name lookup.
            if (qualityIndex >= 0 && qualityIndex < UnityEngine.QualitySettings.names.Length)
            {
                UnityEngine.QualitySettings.SetQualityLevel(qualityIndex, isModifierOn);

                var currentQuality = UnityEngine.QualitySettings.names[UnityEngine.QualitySettings.GetQualityLevel()];
                UiConsole.WriteLine("Current Quality : " + currentQuality);
                UnityEngine.Debug.LogError("Current Quality : " + currentQuality);
            }
            else
            {
                var ret = "Invalid index : " + qualityIndex;
                UiConsole.WriteLine(ret);
                UnityEngine.Debug.LogError(ret);
            }
        }

        return true;
    }
}
