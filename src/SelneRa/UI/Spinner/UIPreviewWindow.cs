/*
 * Shows a reward's label and icon; only subclasses such as UIPreviewBallWindow read the value
 * arrays and the name.
 */
using UnityEngine;

namespace SelneRa.UI.Spinner
{
	public class UIPreviewWindow : MonoBehaviour 
	{
		public CGWidget 	_Widget;
		
		public virtual void Set(SpinManager.Reward reward, string[] formattedValues, float[] normalizedValues, string articleName)
		{
            // The label is the quantity when Info is empty; otherwise the lower-cased Info is used
            // as a localisation key.
            _Widget.SetText(string.IsNullOrEmpty(reward.Info) ? reward.Quantity.ToString() : Localization.Get(reward.Info.ToLower()),true);
			
			string bundlePath = reward.IconBundlePath;
			// A path without '/' gets the reward ID appended, so "balls" with ID "b1" becomes
			// "balls/b1".
			if(bundlePath.Split('/').Length == 1)
			{
				bundlePath = bundlePath + "/" + reward.ID;
			}
			_Widget.SetTextureFromBundle(bundlePath);
			
			_Widget._Texture.width = reward.IconSize.Width;
			_Widget._Texture.height = reward.IconSize.Height;
		}
	}
}
