namespace SelneRa.Facebook
{
	/// <summary>
	/// A Facebook app request (a gift or an ask for energy) sent to the player. isAccepted marks a
	/// gift that can be taken; toDelete marks one taken and due to be deleted on Facebook.
	/// </summary>
	public class Request
	{
		public string ID { get; set; }
		public string fromID { get; set; }
		public string fromName { get; set; }
		public string message { get; set; }
		public bool isAccepted { get; set; }
		public bool toDelete { get; set; }

		public override string ToString()
		{
			return "Request " + ID + " from " + fromName + " (" + fromID + ")" + (isAccepted ? " accepted" : string.Empty);
		}
	}
}
