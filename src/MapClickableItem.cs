/*
 * Base for clickable map objects. A mouse release confirmed over the object by the map camera
 * calls ProcessClick, which invokes OnItemClicked only when clicks are globally allowed, the item
 * is unlocked, the pointer is not over UI and no exclusive UI blocks it; otherwise it logs each of
 * those conditions.
 */
using SelneRa;
using SelneRa.SoccerHeroes.UI;
using System;
using UnityEngine;

public class MapClickableItem : MonoBehaviour
{
    /// <summary>
    /// Static, so setting it false blocks clicks on every map item at once.
    /// </summary>
    public static bool pAllowClick = true;

    public Action<MapClickableItem> OnItemClicked;

    [NonSerialized]
    public int _ID = -1;

    public bool Locked
    {
        get
        {
            if (StageManager.Instance.UnlockAllMatches)
                return false;

            // Unlocked when the ID is unset (-1) or below the count of recorded match entries;
            // with 5 entries, IDs 0 to 4 are open and 5 is locked.
            return !(_ID == -1 || _ID < StageManager.CurrentStageMatchInfo.Length);
        }
    }

    public virtual void OnMouseUp()
    {
        if (Utilities.IsMouseOverGameObject(CareerMap.pInstance._MapCamera, gameObject, 1000))
        {
            ProcessClick();
        }
    }

    public void ProcessClick()
    {
        if (!pAllowClick)
            return;

        if (!Locked && !UICamera.isOverUI && OnItemClicked != null && (GuiPanel._ExclusiveCount <= 0 || CGUI.pCurrentExclusiveUI == null))
        {
            OnItemClicked(this);
        }
        else
        {
            CGDebug.Log(string.Format("Locked {0}, isOverUI {1}, OnMatchSlotPressed {2}, Base Exl {3}, guiPanel {4}",
                Locked,
                UICamera.isOverUI,
                OnItemClicked == null,
                CGUI.pCurrentExclusiveUI == null,
                UICamera.hoveredObject == null ? "NULL" : UICamera.hoveredObject.name),
                CGDebug.Mask.UI,
                CGDebug.Priority.Low);
        }
    }

    public void SetID(int inID)
    {
        this._ID = inID;
    }
}
