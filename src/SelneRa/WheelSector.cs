/*
 * Shows one wheel sector: Initialize clears the old label and icon, stores the item, fills text
 * and icon only when the item can be awarded, and sets the disabled overlay. The icon arrives
 * later through ResourceManager and is sized from the reward's icon size.
 */
using UnityEngine;
using SelneRa.UI.Spinner;
using SelneRa.Spinner.XML;
using SelneRa;

namespace SelneRa
{
	namespace UI
	{
		namespace Spinner
		{
			public class WheelSector : MonoBehaviour 
			{
				public UILabel _Label;
				public UITexture _Icon;
				public UISprite _DisableTexture;

				#region Props

				public int SectorIndex { get; private set; }
				public bool ShowText { get { return _Label.enabled; } set { _Label.enabled = value; } }
				
				WheelItem mWheelItem;
				public SpinManager.Reward Reward{ get{ return mWheelItem.pSelectedReward; } }

				#endregion

				/// <summary>
				/// Initialize the specified sector
				/// </summary>
				/// <param name="sectorIndex">Sector index.</param>
				/// <param name="wheelItem">Wheel item.</param>
				public void Initialize(int sectorIndex, WheelItem wheelItem)
				{ 
					// Cleared first so a disabled sector does not keep the previous spin's text or
					// texture.
					_Label.text = string.Empty;	
					_Icon.mainTexture = null;

					SectorIndex = sectorIndex;
					mWheelItem = wheelItem;
					
					if(wheelItem.pCanAward)
					{
					    SetValue(wheelItem.RewardInfo);
					}
					
					setState(wheelItem.pCanAward ? WheelSectorState.Regular 
						: WheelSectorState.Disabled);
				}

				/// <summary>
				/// Setsthe sector state
				/// </summary>
				public void setState(WheelSectorState state)
				{
					// Rewards that cannot be owned never show as disabled, whatever state is asked
					// for.
					if(!mWheelItem.RewardInfo.Ownable)
					{
						state = WheelSectorState.Regular;
					}

					// Support old spinner pop up window
					if(_DisableTexture != null)
						_DisableTexture.gameObject.SetActive(state == WheelSectorState.Disabled);
				}
				
				/// <summary>
				/// Sets the value of the sector
				/// </summary>
				public void SetValue(XMLSpinRuleSet.Spin.RewardInfo reward)
				{
					// A display key is lowercased and localized; without one the quantity is shown
					// with group separators, e.g. 1500 as 1,500 in an English culture.
					_Label.text = !string.IsNullOrEmpty(reward.DisplayInfo) ?
						Localization.Get(reward.DisplayInfo.ToLower()) : 
							string.Format(Spinner.WheelController.WHEEL_TEXT_FORMAT, reward.Quantity);

					setRewardIcon(reward);
				}

				/// <summary>
				/// Sets the reward icon.
				/// </summary>
				void setRewardIcon(XMLSpinRuleSet.Spin.RewardInfo reward)
				{
					if(string.IsNullOrEmpty(reward.DisplayIconBundle))
					{
						Debug.LogError("Wheel Icon Bundle Name empty"); return;
					}
					
					string bundlePath  = reward.DisplayIconBundle;
					// A bundle name with no slash gets the selected item ID appended as the asset
					// name; this reads mWheelItem, so Initialize must have stored it first.
					if(bundlePath.Split(new char[]{'/'}).Length == 1)
					{
						bundlePath += "/" + mWheelItem.pSelectedReward.ID;
					}
					
					ResourceManager.Load(
						bundlePath, 
						OnTextureLoaded, 
						ResourceManager.ResourceType.Object, 
						reward,
						true, false
						);
				}

				/// <summary>
				/// Raises the icon loaded event.
				/// </summary>
				void OnTextureLoaded(ResourceEvent inEvent, string inUrl, object inObject, object inData)
				{
					// Only a loaded Texture is applied; the reward info comes back as the user
					// data passed to Load.
					if (inEvent == ResourceEvent.COMPLETE && inObject != null && inObject is Texture) 
					{	
						var reward = ((XMLSpinRuleSet.Spin.RewardInfo)inData);
						_Icon.mainTexture = inObject as Texture;		
						_Icon.width = reward._IconSize.Width;
						_Icon.height = reward._IconSize.Height;
					}
					
					if(inEvent == ResourceEvent.SERVER_REQUEST_FAILED)
					{
						Debug.LogError("Failed to load bundle path: " + inUrl);
					}
				}
			}
		}
	}
}
