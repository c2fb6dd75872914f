/*
 * Adapts a Photon player to the CGNetworkPlayer base. It forwards ID, nickname, locality and
 * inactivity to the wrapped mPhotonPlayer, and converts custom properties between
 * System.Collections.Hashtable and Photon's ExitGames Hashtable. mPhotonPlayer must be assigned
 * before use, because each overridden member dereferences it.
 */
using UnityEngine;
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace SelneRa.Networking
{
    public class CGPhotonNetworkPlayer : CGNetworkPlayer
    {
        public	PhotonPlayer mPhotonPlayer {
			get;
			set;
		}

        public override int ID
        {
            get { return mPhotonPlayer.ID; }
            // Writes are ignored; the ID is always read from Photon.
            set { }
        }

        public override string Name
        {
            get { return mPhotonPlayer.NickName; }
            set { mPhotonPlayer.NickName = value; }
        }

        public override System.Collections.Hashtable CustomProperties {
            get {
                // Returns a copy, so editing the result leaves Photon's properties unchanged;
                // changes have to go through SetCustomProperties.
                return GetSystemHash (mPhotonPlayer.CustomProperties);
            }
        }

        public override bool IsLocal
        {
            get { return mPhotonPlayer.IsLocal; }
            set { }
        }
		public override bool isInactive {
			get { return mPhotonPlayer.IsInactive;}
			set { mPhotonPlayer.IsInactive = value;}
		}

        public override void SetCustomProperties(Dictionary<string, object> properties)
        {
            mPhotonPlayer.SetCustomProperties(GetPhotonHash(properties), null, false);
        }

        public static Hashtable GetPhotonHash(System.Collections.IDictionary dict)
        {
            Hashtable photonHash = new Hashtable();

            foreach (object key in dict.Keys)
            {
                // Add throws on a duplicate key, but the keys of a source dictionary are already
                // unique; a null dict throws before the loop.
                photonHash.Add(key, dict[key]);
            }

            return photonHash;
        }

        public static System.Collections.Hashtable GetSystemHash(Hashtable hash)
        {
            // The System.Collections.Hashtable constructor copies every entry of the Photon table
            // into a new table.
            return new System.Collections.Hashtable(hash);
        }

		public virtual void Init()
		{
			
		}
    }
}
