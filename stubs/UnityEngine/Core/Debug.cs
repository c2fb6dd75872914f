// Stand-in for the Unity engine: Debug logging to the console, and UnityException.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public class UnityException : Exception
	{
		public UnityException()
		{
		}

		public UnityException(string message) : base(message)
		{
		}

		public UnityException(string message, Exception inner) : base(message, inner)
		{
		}
	}

	public static class Debug
	{
		static readonly object s_Lock = new object();

		public static bool isDebugBuild
		{
			get { return true; }
		}

		static void Write(string kind, object message, Object context)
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
			Write("Log", message, null);
		}

		public static void Log(object message, Object context)
		{
			Write("Log", message, context);
		}

		public static void LogFormat(string format, params object[] args)
		{
			Write("Log", string.Format(format, args), null);
		}

		public static void LogWarning(object message)
		{
			Write("Warning", message, null);
		}

		public static void LogWarning(object message, Object context)
		{
			Write("Warning", message, context);
		}

		public static void LogWarningFormat(string format, params object[] args)
		{
			Write("Warning", string.Format(format, args), null);
		}

		public static void LogError(object message)
		{
			Write("Error", message, null);
		}

		public static void LogError(object message, Object context)
		{
			Write("Error", message, context);
		}

		public static void LogErrorFormat(string format, params object[] args)
		{
			Write("Error", string.Format(format, args), null);
		}

		public static void LogException(Exception exception)
		{
			Write("Exception", exception, null);
		}

		public static void LogException(Exception exception, Object context)
		{
			Write("Exception", exception, context);
		}

		public static void Assert(bool condition)
		{
			if (!condition)
				Write("Assert", "Assertion failed", null);
		}

		public static void Assert(bool condition, object message)
		{
			if (!condition)
				Write("Assert", message, null);
		}

		public static void Break()
		{
		}
	}
}
