/*
 * Panel whose only action, Close, hides it through the base GuiPanel.
 */
using UnityEngine;

public class EnableNotificationsDescriptionPanel : GuiPanel
{
    public void Close()
    {
        Hide();
    }
}
