/*
 * Scrolls a credits table upward at a fixed speed and loops it back to its starting position once
 * it passes a height limit. OnClickBack hides the panel.
 */
using UnityEngine;

public class CreditsPanel : GuiPanel
{
    public float _ScrollSpeed = 50f;
    public float _MaxYPosition = 1220f;
    public UITable table;
    private Vector3 mResetPosition = Vector3.zero;
    private bool mLocalForced = false;
	
	protected override void Awake()
	{
		base.Awake();
		mResetPosition = table.transform.localPosition;
	}
	
    public override void Update()
    {
        base.Update();
        // Only the first Update ever snaps the table to zero, so later re-enables start from the
        // position captured in Awake.
        if (!mLocalForced)
        {
            mLocalForced = true;
            table.transform.localPosition = Vector3.zero;
        }
        if (table.transform.localPosition.y <= _MaxYPosition)
        {
            table.transform.localPosition += Vector3.up * _ScrollSpeed * Time.deltaTime;
        }
        else
            table.transform.localPosition = mResetPosition;

    }

    void OnEnable()
    {
        table.transform.localPosition = mResetPosition;
    }

    public void OnClickBack()
    {
        Hide(true);
    }
}
