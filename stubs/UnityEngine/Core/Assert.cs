// Stand-in for the Unity engine: UnityEngine.Assertions.Assert.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
	public class AssertionException : Exception
	{
		public AssertionException(string message, string userMessage) : base(userMessage != null ? message + "\n" + userMessage : message)
		{
		}
	}

	public static class Assert
	{
		public static bool raiseExceptions = true;

		static void Fail(string message, string userMessage)
		{
			if (raiseExceptions)
				throw new AssertionException(message, userMessage);
			Debug.LogError(userMessage != null ? message + "\n" + userMessage : message);
		}

		public static void IsTrue(bool condition)
		{
			IsTrue(condition, null);
		}

		public static void IsTrue(bool condition, string message)
		{
			if (!condition)
				Fail("Value was False", message);
		}

		public static void IsFalse(bool condition)
		{
			IsFalse(condition, null);
		}

		public static void IsFalse(bool condition, string message)
		{
			if (condition)
				Fail("Value was True", message);
		}

		public static void IsNull(object value)
		{
			IsNull(value, null);
		}

		public static void IsNull(object value, string message)
		{
			Object o = value as Object;
			if (!ReferenceEquals(o, null) ? (bool)o : value != null)
				Fail("Value was not Null", message);
		}

		public static void IsNotNull(object value)
		{
			IsNotNull(value, null);
		}

		public static void IsNotNull(object value, string message)
		{
			Object o = value as Object;
			if (!ReferenceEquals(o, null) ? !(bool)o : value == null)
				Fail("Value was Null", message);
		}

		public static void AreEqual<T>(T expected, T actual)
		{
			AreEqual(expected, actual, null);
		}

		public static void AreEqual<T>(T expected, T actual, string message)
		{
			if (!EqualityComparer<T>.Default.Equals(actual, expected))
				Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message);
		}

		public static void AreNotEqual<T>(T expected, T actual)
		{
			AreNotEqual(expected, actual, null);
		}

		public static void AreNotEqual<T>(T expected, T actual, string message)
		{
			if (EqualityComparer<T>.Default.Equals(actual, expected))
				Fail("Values are equal.\nExpected: " + expected + " != " + actual, message);
		}
	}
}
