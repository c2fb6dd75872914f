/*
 * A scroll view carrying a locked-cloud widget reference; movement is left to the base.
 */
using UnityEngine;

public class MapScrollView : UIScrollView
{
    public UIWidget _LockedCloud;

    public override void MoveRelative(Vector3 relative)
    {
        base.MoveRelative(relative);
    }
}
