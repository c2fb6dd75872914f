// Stand-in for the Unity engine: Debug logging to the console, and UnityException.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public class UnityException : Exception
	{
		public UnityException(string message) : base(message)
		{
		}
	}

	public static class Debug
	{
		static readonly object s_Lock = new object();

		static void Write(string kind, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			lock (s_Lock)
				Console.Out.WriteLine("[" + kind + "] " + text);
			// As Unity does, the log's listeners get each entry: an exception as its type and message, with its trace.
			Exception exception = message as Exception;
			LogType type = (LogType)Enum.Parse(typeof(LogType), kind);
			Application.RaiseLogMessage(exception != null ? exception.GetType().Name + ": " + exception.Message : text, exception != null ? exception.StackTrace ?? "" : "", type);
		}

		public static void Log(object message)
		{
			Write("Log", message);
		}

		public static void LogWarning(object message)
		{
			Write("Warning", message);
		}

		public static void LogError(object message)
		{
			Write("Error", message);
		}

		public static void LogException(Exception exception)
		{
			Write("Exception", exception);
		}
	}
}
