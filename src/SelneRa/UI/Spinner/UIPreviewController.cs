/*
 * Picks the preview window for a reward. Both windows are hidden first, then the ball window is
 * shown for BALL and the general window for every other type.
 */
using UnityEngine;
using SelneRa.SoccerHeroes.Gameplay.Ball;

namespace SelneRa.UI.Spinner
{
	public class UIPreviewController : MonoBehaviour
	{
		public UIPreviewWindow 		_PreviewGeneral;
		public UIPreviewBallWindow  _PreviewBall;
		
		public void Set(SpinManager.Reward reward)
		{
			_PreviewBall.gameObject.SetActive(false);
			_PreviewGeneral.gameObject.SetActive(false);

			switch (reward.Type)
			{
				case SpinManager.REWARDTYPE_BALL:
					BallData data = BallSystemManager.GetDataFor(reward.ID);
					string[] values = new string[3];
					float[] normalizedValues = new float[3];
					if(data != null)
					{
						// Curl and accuracy are divided by 100 and speed by 300, so speed 150
						// fills half its bar. With no ball data the labels stay null and the bars
						// stay at 0.
						normalizedValues[0] =  data._CurlAmount / 100f;
						values[0] = data._CurlAmount.ToString();
						normalizedValues[1] = data._SpeedFactor / 300f;
						values[1] = data._SpeedFactor.ToString();
						normalizedValues[2] = data._Accuracy / 100f;
						values[2] = data._Accuracy.ToString();
					}
					
					_PreviewBall.Set(reward, values, normalizedValues, data != null ? data.name : string.Empty);
					_PreviewBall.gameObject.SetActive(true); 
				break;
				default:
					_PreviewGeneral.Set(reward,null, null, null);
					_PreviewGeneral.gameObject.SetActive(true);
				break;
			}
		}

	}
}
