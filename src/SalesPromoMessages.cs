/*
 * Refreshes the sale countdown label about once per second from the promo manager's remaining
 * time.
 */
using UnityEngine;
using SelneRa;

public class SalesPromoMessages : MessagesBase 
{
	#region DataMembers

	public UILabel _SaleTimeRemaining;
	public UILabel _SaleName;
	public UILabel _Discount;
	public UITextureDownloader _Downloader;
	private float mElapsedTime;

	#endregion

	#region UnityEvents

	void Update ()
	{
		mElapsedTime += Time.deltaTime;

		// Resetting to zero instead of subtracting one second drops the leftover fraction, so
		// refreshes come slightly more than a second apart.
		if(mElapsedTime >= 1f)
		{
			_SaleTimeRemaining.text = Localization.Get ("offer_ends_in") + " " + TimeUtilities.GetTimerStringShort (SalePromoManager.pInstance.pTimeRemaining);
			mElapsedTime = 0f;
		}
	}

	#endregion
}
