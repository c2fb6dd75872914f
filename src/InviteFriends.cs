using SelneRa.Facebook;

/// <summary>
/// Overlay (Resources "Panel - InviteFriends") listing the Facebook friends who can be invited;
/// the menu sends the invites. Closing hides it (OnHide tells the opener) and destroys it.
/// </summary>
public class InviteFriends : GuiPanel
{
	public GiftsInviteMenu _Menu;

	public override void Show(bool animate = true)
	{
		base.Show(animate);
		if (_Menu != null && FacebookManager.Instance != null)
		{
			_Menu.PopulateItems(FacebookManager.Instance.InvitableFriends);
		}
	}

	public void OnClickClose()
	{
		OnDidHide += HandleOnDidHide;
		Hide();
	}

	private void HandleOnDidHide(GuiPanel inPanel)
	{
		OnDidHide -= HandleOnDidHide;
		Destroy(gameObject);
	}
}
