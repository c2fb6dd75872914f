/*
 * Serializable record of one gift: its sender, its receiver list, a free-form data string, whether
 * it was sent or requested, and when.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class GiftsData
{
    public const string Energy = "ENERGY";

    public const string Cash = "CASH";

    public string SenderUUID;

    public string SenderName;

    public string Data;

    public string ID;

    public List<string> Receivers;

    public GiftsData.GiftRequestType RequestType;

    public DateTime Time;

    public enum GiftRequestType
    {
        /// <summary>
        /// Default value, so RequestType reads None until it is assigned.
        /// </summary>
        None,
        Sent,
        Requested
    }
}
