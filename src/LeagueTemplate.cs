/*
 * Fills one league row from its 1-based index: a localized name and optional description, a
 * matching shield sprite, an arrow hidden on the top row and a player marker shown on request.
 */
using UnityEngine;
using System.Collections;

public class LeagueTemplate : CGWidget 
{
	public UILabel _LeagueName;
	public UILabel _LeagueDescription;
	public UISprite _Trophy;
	public UISprite _Arrow;
	public GameObject _PlayerStatus;
	public Anim3D _PlayerAnimContainer;

	public void Init(int index, bool isTop, bool enablePlayerIcon)
	{
		_LeagueName.text = Localization.Get("league_name_" + index).ToUpper();
		if(_LeagueDescription != null)
			_LeagueDescription.text = Localization.Get("league_description_" + index);

		_Trophy.spriteName = "Shield" + index;
		_Arrow.gameObject.SetActive(!isTop);		
		_PlayerStatus.SetActive(enablePlayerIcon);

		if(_PlayerAnimContainer != null)
			StartCoroutine(WaitAndStartAnim());
	}	

	/// <summary>
	/// Plays the row's default animation one second after Init, and only when an animation
	/// container is assigned.
	/// </summary>
	IEnumerator WaitAndStartAnim()
	{
		yield return new WaitForSeconds(1);
		_PlayerAnimContainer.PlayDefaultAnim();
	}
}
