// Stand-in for the Unity engine: UnityEngine.Assertions.Assert.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
	public static class Assert
	{
		public static bool raiseExceptions = true;
	}
}
