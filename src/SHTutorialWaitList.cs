/*
 * Subclasses SelneRa.WaitList without adding or overriding any members.
 */
using UnityEngine;

public class SHTutorialWaitList : SelneRa.WaitList
{
}
