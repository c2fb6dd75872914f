/*
 * Adds a "player" debug command to the in-game console. Start registers the component with
 * UiConsole, and OnExecute branches on the first argument to print account and Facebook details,
 * change saved user data, start Facebook requests, grant medals, unlock items or medal gates, or
 * mark a bot as exited in the current match. Each branch checks its own argument count and login
 * state, then writes its result to UiConsole and often to the Unity log. Facebook results that
 * arrive later come back through OnShare and initFriendsGrid.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using SelneRa;
using SelneRa.Gameplay;
using SelneRa.Facebook;
using SelneRa.SoccerHeroes.Gameplay.MedalSystem;

public class PlayerConsole : BaseBehaviour, IConsole
{
	void Start()
	{
		// The console dispatches commands that start with "player" to this component.
		UiConsole.Register("player", this);
	}

	public void OnHelp()
	{
		UiConsole.WriteLine("Help from PlayerConsole");
	}

	/// <summary>
	/// args holds the words after "player", so args[0] is the subcommand; for example, "player add
	/// B U N" gives four entries. The method returns true whether or not a subcommand matched.
	/// </summary>
	public bool OnExecute(string[] args, string baseCommand)
	{
		if (args[0] == "id" || args[0] == "uuid")
		{	
			// A non-empty UUID counts as logged in, but the value printed comes from GetUniqueID.
			string uuid = Utilities.GetUUID();
			if(!string.IsNullOrEmpty(uuid))
			{
				Debug.LogError("Guest uuid : " + Utilities.GetUniqueID());
				UiConsole.WriteLine("Guest uuid : " + Utilities.GetUniqueID());
				
				// The Facebook user ID is printed only when an access token exists.
				if(AccessToken.CurrentAccessToken != null)
				{
					Debug.LogError("FB User ID : " + AccessToken.CurrentAccessToken.UserId);
					UiConsole.WriteLine("FB User ID : " + AccessToken.CurrentAccessToken.UserId);
				}
			}
			else
			{
				UiConsole.WriteLine("Error!! Player not logged in.");
			}
		}
		else if(args[0] == "reset")
		{
            UserData.ResetPlayerData();
		}
		else if(args[0] == "logout")
		{
			if(FacebookManager.pIsLoggedIn)
			{
				FB.LogOut();
				UiConsole.WriteLine("FB User logged out");
			}
			else
			{
				UiConsole.WriteLine("FB User not logged in.");
			}
		}
		else if(args[0] == "country")
		{
			// With one extra word the country is stored upper-cased, so "player country us" saves
			// "US". Any other count just prints the current value.
			if(args.Length == 2)	
			{
				UserData.pInstance.Country = args[1].ToUpper();
				UiConsole.WriteLine("Users Country set to : " + UserData.pInstance.Country);
			}
			else
			{
				UiConsole.WriteLine("Users Country : " + UserData.pInstance.Country);
			}
		}
		else if(args[0] == "friends")
		{
			// The list prints later, when GetFriends calls initFriendsGrid.
			FacebookManager.Instance.GetFriends(initFriendsGrid);
		}
		else if(args[0] == "leaders")
		{
			string leaders = LeaderboardManager.DumpLevelLeaders();
			UiConsole.WriteLine(leaders);
			
			Debug.LogWarning("Leaders : \n" + leaders);
		}
		else if(args[0] == "clearrecentgifts")
		{
			FacebookManager.Instance.ClearRecentGifts();
			UiConsole.WriteLine("Clearing recent gifts");
		}
		else if(args[0] == "request")
		{
			if(FacebookManager.pIsLoggedIn)
			{
				UiConsole.WriteLine("Sending friend request");
			}
			else
			{
				UiConsole.WriteLine("Error!! Not playing as a FB user");
			}
		}
		else if(args[0] == "share")
		{
			if(FacebookManager.pIsLoggedIn)
			{
				// The handler is attached before ShareLink so the callback can reach it. OnShare
				// then detaches itself, so repeated share commands don't stack handlers.
				FacebookManager.Instance.OnShare += OnShare;
				FacebookManager.ShareLink(1, 1000, "Description");
				UiConsole.WriteLine("Sending friend request");
			}
			else
			{
				UiConsole.WriteLine("Error!! Not playing as a FB user");
			}
		}
		else if(args[0] == "info")
		{
			if(FacebookManager.pIsLoggedIn)
			{
				if(FacebookManager.pCurrentUser != null)
				{
					string info = "User Name : " + FacebookManager.pCurrentUser.FirstName + ", ID : " + FacebookManager.pCurrentUser.ID;
					UiConsole.WriteLine(info);
					Debug.LogError(info);
				}
				else
				{
					UiConsole.WriteLine("Error!! pCurrentUser is null");
				}

				// Requests the user's id and name from the Graph API. The response is only logged,
				// and a cancelled result logs nothing.
				FB.API(string.Format("me?fields=id,name"), HttpMethod.GET, delegate(IGraphResult result) 
				{
						if(!string.IsNullOrEmpty(result.Error))
						{
							Debug.LogError("Get Info" + result.Error);
						}
						else if (result.Cancelled)
						{
						}
						else
						{
							Debug.LogError(result.RawResult);
						}
				});
			}
			else
			{
				UiConsole.WriteLine("Error!! Not playing as a FB user");
			}
		}
		else if(args[0] == "token")
		{
			if(FacebookManager.pIsLoggedIn)
			{
				UiConsole.WriteLine(AccessToken.CurrentAccessToken.TokenString);
			}
			else
			{
				UiConsole.WriteLine("Error!! Not playing as a FB user");
			}
		}
		else if(args[0] == "invite")
		{
			if(FacebookManager.pIsLoggedIn)
			{
				FacebookManager.Instance.SendAppInviteToFriends();
			}
			else
			{
				UiConsole.WriteLine("Error!! Not playing as a FB user");
			}
		}
		else if(args[0] == "invitablefriends")
		{
			if(FacebookManager.pIsLoggedIn)
			{
				FacebookManager.Instance.GetInvitableFriends();
			}
			else
			{
				UiConsole.WriteLine("Error!! Not playing as a FB user");
			}
		}
		else if(args[0] == "resetrequests")
		{
			FacebookManager.Instance.DeleteAllRequests();
			UiConsole.WriteLine("Deleting all app requests.");
			
		}
		else if(args[0] == "userid")
		{
			if(FacebookManager.pIsLoggedIn)
			{
				UiConsole.WriteLine(AccessToken.CurrentAccessToken.UserId);
				Debug.LogError(AccessToken.CurrentAccessToken.UserId);	
			}
			else
			{
				UiConsole.WriteLine("Error!! Not playing as a FB user");
			}
		}
        else if (Utilities.Equals(args[0], "BuddyCode"))
        {
            Debug.LogError("Buddy Code : " + UserData.pInstance.BuddyCode);
            UiConsole.WriteLine("Buddy Code : " + UserData.pInstance.BuddyCode);       
        }
		else if(args[0] == "add")
		{
            // Argument order is buddy code, uuid, name, but AddFriend receives uuid first and
            // buddy code second. A buddy code that is already a friend returns early.
            if (args.Length == 4)
            {
                if(FriendManager.IsFriendByBuddyCode(args[1]))
                {
                    UiConsole.WriteLine("Already a friend..");
                    return true;
                }

                FriendManager.AddFriend(args[2],args[1],args[3]);
            }
            else
            {
                UiConsole.WriteLine("Invalid arguments, usage player add buddyCode uuid name");
            }
		}
		else if(args[0] == "view")
		{
			if(args.Length == 2)
			{
				UiProfile.ShowUi(args[1]);
			}
			else
			{
				UiConsole.WriteLine("Invalid Arguments, usage -> \"player view uuid\"");
			}
		}
		else if(args[0] == "medals")
		{
			// Two forms are accepted: "medals tier amount" adds to one tier for the current game
			// type, and "medals amount" changes the total. int.Parse throws on text such as "ten",
			// and the catch turns that into a usage message.
			if(args.Length == 3)
			{
				try 
				{
					int tier = int.Parse(args[1]);
					int amount = int.Parse(args[2]);
                    MedalSystemManager.AddAmountForTier(tier, amount, KOTournamentManager.CurrentGameType);
				}
				catch
				{
					UiConsole.WriteLine("Invalid command!, try \"player medals tier amount\"");
				}
			}
			else if(args.Length == 2)
			{
				try 
				{
					int amount = int.Parse(args[1]);
					MedalSystemManager.AddOrDeductCurrentAmount(amount, true);
				}
				catch
				{
					UiConsole.WriteLine("Invalid command!, try \"player medals total_amount\"");
				}
			}
			else
			{
				UiConsole.WriteLine("Invalid arguments!");
			}
		}
		else if(args[0] == "unlock")
		{
			if(args.Length == 2)
			{
				if(args[1] == "avataritems")
				{
					// If the article catalog isn't loaded yet, the command does nothing and prints
					// nothing.
					if(LockerRoomLogic.articleCat != null)
					{
						UnlockAvatarItems();
					}
				}
				else
				{
					UiConsole.WriteLine("Invalid arguments!, try \"player unlock avataritems\"");
				}
			}
			else
			{
				UiConsole.WriteLine("Invalid arguments!, try \"player unlock avataritems\"");
			}
		}
		else if(args[0] == "tiers")
		{
			if(args.Length == 2)
			{
				// Any second word other than "unlock" turns the override off as well as printing
				// usage, so "player tiers off" disables it.
				if(args[1] == "unlock")
				{
					MedalSystemManager._OverrideMedalsCountForTiers = true;
				}
				else
				{
					MedalSystemManager._OverrideMedalsCountForTiers = false;
					UiConsole.WriteLine("Invalid arguments!, try \"player tiers unlock\"");
				}
			}
			else
			{
				UiConsole.WriteLine("Invalid arguments!, try \"player tiers unlock\"");
			}
		}
		else if(args[0] == "modes")
		{
			if(args.Length == 2)
			{
				// Same rule as tiers: "unlock" sets the mode override, and any other word clears
				// it.
				if(args[1] == "unlock")
				{
					MedalSystemManager._OverrideMedalsCountForMode = true;
				}
				else
				{
						MedalSystemManager._OverrideMedalsCountForMode = false;
					UiConsole.WriteLine("Invalid arguments!, try \"player modes unlock\"");
				}
			}
			else
			{
				UiConsole.WriteLine("Invalid arguments!, try \"player modes unlock\"");
			}
		}
		else if(args[0] == "win")
		{
			// Only the first bot found in the current match is set to Exited. Without a match or a
			// bot, nothing happens.
			if(args.Length == 1)
			{
				if(CGMatch.pCurrentMatch != null)
				{
					List<Player> all = CGMatch.pCurrentMatch.GetPlayersInMatch<Player>();
					if(all != null && all.Count > 0)
					{
						Player bot = all.Find(p=>p.IsBot == true);
						if(bot != null)
						{
							bot.pStatus = Player.Status.Exited;
						}
					}
				}
			}
			else
			{
				UiConsole.WriteLine("Invalid arguments!, try \"player win");
			}
		}
		
		return true;
	}	

	/// <summary>
	/// A one-shot handler that removes itself before reporting the share status.
	/// </summary>
	void OnShare(bool status)
	{
		FacebookManager.Instance.OnShare -= OnShare;
		Debug.Log("Share Status : " + status);
		UiConsole.WriteLine("Share Status : " + status);
	}
	
	/// <summary>
	/// The status flag is ignored. The output has one "FirstName : ID" line per game friend.
	/// </summary>
	void initFriendsGrid(bool status)
	{
		string users = string.Empty;
		for(int i = 0; i < FacebookManager.Instance.GameFriends.Count; i++)
		{
			users += FacebookManager.Instance.GameFriends[i].FirstName + " : " + FacebookManager.Instance.GameFriends[i].ID + "\n";
		}
		UiConsole.WriteLine(users);
		
		Debug.LogError(users);
		
	}
	
	/// <summary>
	/// Goes through seven catalog lists and records each non-null item that isn't owned yet, with
	/// the value "1". Checking IsItemOwned first means owned IDs are never added again. A single
	/// Save after all lists persists the changes.
	/// </summary>
	void UnlockAvatarItems()
	{
		 LockerRoomLogic.articleCat.shoes.ForEach(s =>
		        {
		            if (s != null && !UserData.pInstance.IsItemOwned(s.ID))
		            {
		                UserData.pInstance.PlayerOwnedItems.Add(s.ID, "1");
		            }
		        });

		        LockerRoomLogic.articleCat.socks.ForEach(s =>
		        {
		            if (s != null && !UserData.pInstance.IsItemOwned(s.ID))
		            {
		                UserData.pInstance.PlayerOwnedItems.Add(s.ID, "1");
		            }
		        });

		        LockerRoomLogic.articleCat.shorts.ForEach(s =>
		        {
		            if (s != null && !UserData.pInstance.IsItemOwned(s.ID))
		            {
		                UserData.pInstance.PlayerOwnedItems.Add(s.ID, "1");
		            }
		        });

		        LockerRoomLogic.articleCat.skins.ForEach(s =>
		        {
		            if (s != null && !UserData.pInstance.IsItemOwned(s.ID))
		            {
		                UserData.pInstance.PlayerOwnedItems.Add(s.ID, "1");
		            }
		        });

		        LockerRoomLogic.articleCat.shirts.ForEach(s =>
		        {
		            if (s != null && !UserData.pInstance.IsItemOwned(s.ID))
		            {
		                UserData.pInstance.PlayerOwnedItems.Add(s.ID, "1");
		            }
		        });

		        LockerRoomLogic.articleCat.hair.ForEach(s =>
		        {
		            if (s != null && !UserData.pInstance.IsItemOwned(s.ID))
		            {
		                UserData.pInstance.PlayerOwnedItems.Add(s.ID, "1");
		            }
		        });

		        LockerRoomLogic.articleCat.balls.ForEach(s =>
		        {
		            if (s != null && !UserData.pInstance.IsItemOwned(s.ID))
		            {
		                UserData.pInstance.PlayerOwnedItems.Add(s.ID, "1");
		            }
		        });

		        UserData.Save();
	}
}
