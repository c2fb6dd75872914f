/*
 * Confirmation dialog that shows an item name and cost, then runs one of two caller-supplied
 * callbacks. ShowPanel stores the callbacks, fills the labels and moves the panel vertically by
 * the requested offset. The OK button runs the OK callback; the Cancel button and the Escape key
 * run the cancel callback. Each callback path then hides the panel. The offset stays applied after
 * hiding and is removed at the start of the next ShowPanel.
 */
using System;
using UnityEngine;

public class PurchaseConfirmationPanel : GuiPanel
{
    public GameObject btnOkay;
    public GameObject btnCancel;
    public UILabel lblOkayText;
    public UILabel lblItemName;

    private Action _okCallback;
    private Action _cancelCallback;
    private int _yOffset = 0;

    void Start()
    {
        UIEventListener.Get(btnOkay).onClick += HandleBtnOkayOnClicked;
        UIEventListener.Get(btnCancel).onClick += HandleBtnCancelOnClicked;
    }

    public override void Update()
    {
        base.Update();

        // Escape acts like Cancel, except while a tutorial is running.
        if (Input.GetKeyDown(KeyCode.Escape) && !TutorialManager.Instance.IsTutorialActive)
        {
            HandleBtnCancelOnClicked(null);
        }
    }

    public void ShowPanel(string itemName, int cost, Action okCallback, Action cancelCallback, int yOffset = 0)
    {
        // This undoes the offset left from the previous ShowPanel before it is replaced, so
        // repeated calls don't add up. For example, a call with 40 and then a call with 10 ends 10
        // above the base position, not 50.
        ApplyYOffset(false);
        _yOffset = 0;

        Show();

        _okCallback = okCallback;
        _cancelCallback = cancelCallback;
        lblItemName.text = itemName;
        lblOkayText.text = cost.ToString();

        _yOffset = yOffset;
        ApplyYOffset(true);
    }

    private void HandleBtnOkayOnClicked(GameObject obj)
    {
        if (_okCallback != null)
        {
            _okCallback();
        }

        // The callback may already have hidden the panel, so Hide runs only if the panel is still
        // shown.
        if (isShown)
        {
            Hide();
        }
    }

    private void HandleBtnCancelOnClicked(GameObject obj)
    {
        Cancel();
    }

    public void Cancel()
    {
        if (_cancelCallback != null)
        {
            _cancelCallback();
        }

        Hide();
    }

    /// <summary>
    /// Adds the stored offset to the local y when apply is true and subtracts it when false. The
    /// two calls only cancel out if _yOffset is unchanged between them.
    /// </summary>
    private void ApplyYOffset(bool apply)
    {
        Vector3 temp = gameObject.transform.localPosition;
        if (apply)
        {
            temp.y += _yOffset;
        }
        else
        {
            temp.y -= _yOffset;
        }
        gameObject.transform.localPosition = temp;
    }
}
