/*
 * Plain data holders for leaderboard rows and the player details attached to them, with public
 * settable properties and no logic.
 */
using System;
namespace SelneRa {
    public class MemberData {
        public string picUrl { get; set; }
        public string name { get; set; }
        public string country { get; set; }
        public int goals { get; set; }
        public int levels { get; set; }
    }

    /// <summary>
    /// One ranked row holding a score, a rank, a member string and optional MemberData details.
    /// </summary>
    public class LBEntry {
        public long score { get; set; }
        public int rank { get; set; }
        public MemberData member_data { get; set; }
        public string member { get; set; }
    }
	namespace CGLeaderboard {
		public class UserData {
			public int goals { get; set; }
			public int playCount { get; set; } 
			public string Country { get; set; }
		}
		// Leader board data objects
		[Serializable]
		public class Leaderboard {
			public string playerId { get; set; }
			public long score { get; set; }
			public UserData data { get; set; }
			public long createdAt { get; set; }
			public long updatedAt { get; set; }
			public long index { get; set; }
			public long rank { get; set; }
			public string name { get; set; }
			/// <summary>
			/// summaryFriendData is typed object, so its shape is not fixed here.
			/// </summary>
			public object summaryFriendData { get; set; }
			public string pictureURL { get; set; }
		}
	}
}
