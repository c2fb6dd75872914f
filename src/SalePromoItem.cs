/*
 * Displays one reward of a sale pack inside the sale panel. Init must run first: it stores the
 * reward, places a copy of the given loading cursor under the icon, hides the plus sign on the
 * last reward and starts FetchIcon. That coroutine waits one second, requests the icon texture by
 * URL and fills the count label, and the load callback then swaps in the texture and hides the
 * cursor.
 */
using UnityEngine;
using System.Collections;
using SelneRa;
using SelneRa.Promotion.Sale;

/// <summary>
/// Sale promo item.
/// Object associated with every Promo item in SalePromoPanel
/// </summary>
public class SalePromoItem : MonoBehaviour
{
    public UILabel _Count;
    public UILabel _PlusSymbol;
    public UITexture _Icon;

    private GameObject mLoadingCursor = null;
    private SalePromoRewards mReward = null;
    /// <summary>
    /// Init the specified inReward.
    /// </summary>
    /// <param name="inReward">In reward.</param>
    /// <param name="isLastIem">If set to <c>true</c> in reward.</param>
    public void Init(SalePromoRewards inReward, bool isLastIem, GameObject loadingCursor)
    {
        mReward = inReward;

        // Instantiate loading cursor
        mLoadingCursor = Utilities.AddChild(_Icon.transform, loadingCursor);

        if (_PlusSymbol != null)
        {
            // Plus signs sit between rewards, so only the last reward hides its sign; a missing
            // plus label is tolerated.
            _PlusSymbol.gameObject.SetActive(!isLastIem);
        }

        mLoadingCursor.SetActive(true);

        StartCoroutine(FetchIcon());
    }

    /// <summary>
    /// Fetchs the icon.
    /// </summary>
    /// <returns>The icon.</returns>
    private IEnumerator FetchIcon()
    {
        yield return new WaitForSeconds(1);

        // Load texture
        ResourceManager.LoadURL(mReward.IconPath, OnItemtextureLoaded, ResourceManager.ResourceType.Texture);

        // Install count
        if (mReward.Type.Equals("Energy"))
        {
            // This branch depends on the Type string, not on RewardType: an Energy reward with
            // Count 3 shows "3hr", and any other reward shows just the number.
            _Count.text = mReward.Count + "hr";
        }
        else
        {
            _Count.text = mReward.Count.ToString();
        }
    }

    /// <summary>
    /// Raises the item texture loaded event.
    /// </summary>
    /// <param name="inEvent">In event.</param>
    /// <param name="inURL">In UR.</param>
    /// <param name="inObject">In object.</param>
    /// <param name="inUserData">In user data.</param>
    private void OnItemtextureLoaded(ResourceEvent inEvent, string inURL, object inObject, object inUserData)
    {
        // On an error or a result that is not a texture, the cursor stays visible and the icon
        // keeps its previous texture.
        if (inEvent == ResourceEvent.COMPLETE && inObject != null && inObject is Texture)
        {
            _Icon.mainTexture = inObject as Texture;
            mLoadingCursor.SetActive(false);
        }
    }
}
