/*
 * Shows one jersey colour swatch and applies that colour when it is clicked. The rainbow slot
 * starts locked unless the player's saved data holds a RainbowText object. Clicking a locked slot
 * previews the colour, then asks the player to buy it with soft currency; the purchase either
 * saves the unlock or restores the previous colour. A static flag shared by all slots blocks a
 * second prompt while one is open. ExecuteInEditMode lets the editorUpdateUI checkbox refresh the
 * look in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CustomJerseyColorSlot : MonoBehaviour {

	public UISprite colorSprite;
	public UISprite lockSprite;
	public UILabel costLabel;
	public CustomJerseyColor jerseyColor;
	
	public int cost;

	public bool editorUpdateUI = false;
	private bool isLocked = false;
	private bool costRetrieved = false;
	private static bool purchaseInProgress = false;
	public const int RAINBOW_TEXT_PRICE = 99;

	private void Awake ()
	{
		if(jerseyColor == CustomJerseyColor.RAINBOW)
		{
			// Only the rainbow slot takes its price from game config, falling back to 99.
			cost = SelneRa.GameDataConfig.GetInt("RainbowPackCost", RAINBOW_TEXT_PRICE);
		}
	}

	void Start ()
	{
		if(!costRetrieved && jerseyColor == CustomJerseyColor.RAINBOW)
		{
		}
		else
		{
			costRetrieved = true;
		}
		
		UIEventListener.Get(colorSprite.gameObject).onClick += (GameObject) => { HandleOnClick(); };

		isLocked = false;
		if(jerseyColor == CustomJerseyColor.RAINBOW && !PlayerIOManager.UserData.HasObjectExist("RainbowText"))
		{
			isLocked = true;
		}

		UpdateUI();
	}
	
	private void UpdateUI()
	{
		string colorString = CustomJerseyColorStrings.colorStrings[(int)jerseyColor];
		Color fetchedColor = NGUIText.ParseColor(colorString, 0);
		// Blends in 10% white; for example, pure red (1,0,0) becomes (1,0.1,0.1).
		fetchedColor = Color.Lerp(fetchedColor, Color.white, 0.1f);
		colorSprite.color = fetchedColor;
		
		lockSprite.gameObject.SetActive(isLocked);
		if(isLocked)
			colorSprite.color = Color.gray;

		// The price shows only on a slot that is locked and has a positive cost.
		if(cost > 0 && isLocked)
		{
			costLabel.gameObject.SetActive(true);
			costLabel.text = cost.ToString();
		}
		else
		{
			costLabel.gameObject.SetActive(false);
		}
	}

	void Update()
	{
		if(editorUpdateUI)
		{
			editorUpdateUI = false;
			UpdateUI();
		}
	}

	private void HandleOnClick()
	{
		if(purchaseInProgress)
			return;
	
		if(isLocked)
		{
			purchaseInProgress = true;
            		// Remembers the current colour before the preview, so either popup outcome can
            		// put it back.
            		CustomJerseyColor lastColor = Singleton<JerseyManager>.Instance.jerseyColor;
            		JerseyManager.SetJerseyColor(jerseyColor);
			Singleton<GuiManager>.Instance.ShowPurchaseConfirmation(Localization.Get("rainbowColors"), 
                                                                    cost,
                                                                    ()=>{HandlePurchasePopupOkay(lastColor);}, 
                                                                    ()=>{HandlePurchasePopupCancel(lastColor);},
                                                                    GuiManager.GUIMessageBox.NONE);
		}
		else
		{
			SetColor(jerseyColor, false);
		}
	}

	private void HandlePurchasePopupOkay(CustomJerseyColor lastColor)
	{
		// The unlock is saved only if the currency deduction succeeds; otherwise the preview is
		// undone.
		if(PlayerIOManager.UserData.SubtractSoftCurrency(cost))
		{
			PlayerIOManager.UserData.SaveObject("RainbowText", "RainbowText");
			SetColor(jerseyColor, true);
		}
        else
        {
            JerseyManager.SetJerseyColor(lastColor);
        }
		purchaseInProgress = false;
	}

	private void SetColor(CustomJerseyColor color, bool justUnlocked)
	{
		// Saves the colour to the database; after a purchase it also unlocks the slot and redraws
		// it.
		JerseyManager.SetJerseyColor(jerseyColor);
		Singleton<JerseyManager>.Instance.SaveToDatabase();

		if(justUnlocked)
		{
			isLocked = false;
			UpdateUI();
		}
	}

	private void HandlePurchasePopupCancel(CustomJerseyColor lastColor)
	{
		purchaseInProgress = false;
		JerseyManager.SetJerseyColor(lastColor);
	}
}
