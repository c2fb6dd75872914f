/*
 * Panel that shows a preview of a captured texture before sharing and hides itself when the close
 * button is clicked or after a share attempt reports its result.
 */
using UnityEngine;

public class ConfirmSharePanel : GuiPanel
{
	public GameObject shareButton;
	public GameObject closeButton;
    public UITexture previewTexture;
	public Material previewMaterial;
	public Transform previewTransform;


    public enum ShareType { FACEBOOK, TWITTER}

    protected override void Awake()
    {
        base.Awake();
        // Only the close button is wired here; shareButton gets no handler in this class.
        UIEventListener.Get(closeButton).onClick += OnCloseButtonClick;
    }

    public void Init(string path, Texture2D texture, ShareType shareType)
    {		

        Show(true);

		previewMaterial.mainTexture = texture;

		// The preview is scaled to half the screen size, for example 960 by 540 on a 1920 by 1080
		// screen.
		float reduceFactor = 0.5f;
		previewTransform.localScale = new Vector3(UIDisplay.ScreenWidth * reduceFactor, UIDisplay.ScreenHeight * reduceFactor, 1f);
    }

	public void OnCloseButtonClick(GameObject go)
	{
		Hide(true);
	}

    /// <summary>
    /// Hides the loading cursor, shows a success or failure popup chosen by status, then hides the
    /// panel.
    /// </summary>
    private void HandleOnShareFinished(bool status)
    {
        UiLoadingCursor.Show(false);
        var successfullyPost = Localization.Get("image_successfully_posted");
        var ranIntoProblem = Localization.Get("ran_into_problem");
        Singleton<GuiManager>.Instance.Popup.ShowPanel(status ? successfullyPost : ranIntoProblem, false);
        Hide(true);
    }
}
