/*
 * Serializable pairing of a description label with a widget, editable in the Unity inspector.
 */
using System;

[System.Serializable]
public class BoostersBtnInfo
{
    public UILabel _Description;
    public CGWidget _Widget;
}
