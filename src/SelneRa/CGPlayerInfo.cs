/*
 * Holds one player's profile, partly serialized with JsonFx and partly runtime status marked
 * JsonIgnore. Players compare by a computed weight, so sorting puts the most relevant ones first.
 */
using UnityEngine;
using System;
using JsonFx.Json;

namespace SelneRa
{
	[Serializable]
	public class CGPlayerInfo : IComparable
	{
		public string 	_Name;
		/// <summary>
		/// Online players get 10000, plus 1 if not a guest, and games from the stored stats are
		/// added when the player is not blocked; e.g. an online non-guest with 5 wins and 3 losses
		/// weighs 10009.
		/// </summary>
		private int 	pWeight
		{
			get
			{
				int weight = 0;
				if(pIsBlocked)
					weight = -1;

				if(_IsOnline)
				{
					weight = 10000;
					if(!_IsGuest)
						weight++;
				}
				if(!pIsBlocked)
				{
					PWFStats stats = PWFStats.Load(_UUID);
					if(stats != null)
						weight += stats.Wins + stats.Losses + stats.Draws;
				}
				return weight;
			}
		}
		
		[JsonIgnore]
		public string 	Name
		{
			get
			{
				// Guests are shown as "Guest-" followed by their buddy code instead of the stored
				// name.
				if(_IsGuest)
					return "Guest-"+_BuddyCode;
				return _Name;
			}
		}

		[JsonIgnore]
		public bool		_IsOnline;
		[JsonIgnore]
		public bool		_IsBusy;
		[JsonIgnore]
		public bool 	_IsChecked;

		public bool 	_UseAvatarPic;
		public string 	_UUID;
		public	string	_BuddyCode;

		public string 	_OneSignalID;
		public string 	_Country = "NoCountry";

		public int 		_TotalTournamentsWon;
		public int 		_TotalTournamentsPlayed;
		public int		_CurrentMedals;

		public DateTime _LastCheckinTime;
		public bool		_IsGuest = true;

		[JsonIgnore]
		public bool 	pIsBlocked { get { return UserData.IsBlocked(_UUID); } }

		public override string ToString()
		{
			return string.Format("{0}\t {1} \t {2}\t {3} \t {4}", Name, _IsOnline ? "Online" : "offline", _IsBusy ? "Busy" : "Available", _IsGuest ? "Guest" : "FB", pIsBlocked ? "Blocked" : "Active");
		}

		public int CompareTo(object other)
		{
			CGPlayerInfo pinfo = (CGPlayerInfo) other;
			// Compares the other player's weight to this one, reversing the usual order, so
			// List.Sort yields descending weight.
			return 	pinfo.pWeight.CompareTo(pWeight); 
		}
	}
}
