using UnityEngine;

namespace SelneRa.Facebook
{
	/// <summary>
	/// A Facebook user as the graph answers give it: the player or one of the player's friends.
	/// </summary>
	public class User
	{
		public string ID { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string EMail { get; set; }
		public string Gender { get; set; }
		public int YearOfBirth { get; set; }
		public string UrlToPicture { get; set; }
		public Texture Picture { get; set; }

		public override string ToString()
		{
			return "User " + ID + " : " + FirstName + " " + LastName + ", " + EMail + ", " + Gender + ", born " + YearOfBirth;
		}
	}
}
