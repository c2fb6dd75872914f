/*
 * Ball preview that adds a name, three stat bars and their text on top of the base label and icon.
 */
using UnityEngine;

namespace SelneRa.UI.Spinner
{
	public class UIPreviewBallWindow : UIPreviewWindow
	{
		public UILabel 					_Name;
		public UIProgressBar			_Curl;
		public UIProgressBar			_Speed;
		public UIProgressBar			_Accuracy;
		public UILabel					_CurlValue;
		public UILabel					_SpeedValue;
		public UILabel					_AccuracyValue;
		
		/// <summary>
		/// Both arrays need at least three entries, ordered curl, speed, accuracy, as
		/// UIPreviewController builds them.
		/// </summary>
		public override void Set(SpinManager.Reward reward, string[] formattedValues, float[] normalizedValues, string articleName)
		{
			base.Set (reward, formattedValues, normalizedValues, articleName);
			_Curl.value = normalizedValues[0];
			_Speed.value = normalizedValues[1];
			_Accuracy.value = normalizedValues[2];
			
			_Name.text = articleName;
			_CurlValue.text = formattedValues[0];
			_SpeedValue.text = formattedValues[1];
			_AccuracyValue.text = formattedValues[2];
		}
	}
}
