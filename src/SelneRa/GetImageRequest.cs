/*
 * Pairs a player UUID with the callback waiting for that player's picture.
 */
using UnityEngine;
using System;

namespace SelneRa
{
	public class GetImageRequest
	{
		public string _UUID;
		public Action<string, Texture> _Event;

		public GetImageRequest(string uuid, Action<string, Texture> inEvent)
		{
			_UUID = uuid;
			_Event = inEvent;
		}
	}
}
