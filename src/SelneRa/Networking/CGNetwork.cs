/*
 * Defines a marker attribute and a base network player whose virtual members return fixed values
 * (ID 0, empty name, not local, inactive, an empty Hashtable) and ignore writes. Subclasses
 * override these members to report a real connection's player.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelneRa.Networking
{
	public class CGRPC : Attribute
	{
		public CGRPC ()
		{
		}
	}
    public class CGNetworkPlayer
    {
        public virtual int ID
        {
            get { return 0; }
            set { }
        }

        public virtual string Name
        {
            get { return string.Empty; }
            set { }
        }

        public virtual bool IsLocal
        {
            get { return false; }
            set { }
        }

		public virtual bool isInactive {
			get { return true;}
			set {}
		}

        public virtual Hashtable CustomProperties
        {
            // A new table is returned on each read, so changes made to it are not kept.
            get { return new Hashtable(); }
        }

        public virtual void SetCustomProperties(Dictionary<string, object> properties)
        {

        }
    }
}
