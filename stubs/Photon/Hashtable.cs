// Stand-in for Photon's ExitGames.Client.Photon.Hashtable: a dictionary whose indexer reads a missing key as null.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	public class Hashtable : Dictionary<object, object>
	{
		public new object this[object key]
		{
			get
			{
				object value;
				TryGetValue(key, out value);
				return value;
			}
			set
			{
				base[key] = value;
			}
		}

		public override string ToString()
		{
			List<string> parts = new List<string>();
			foreach (KeyValuePair<object, object> pair in this)
			{
				parts.Add(pair.Key + "=" + pair.Value);
			}
			return "{" + string.Join(", ", parts) + "}";
		}
	}
}
