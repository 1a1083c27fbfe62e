// Stands in for Unity's Debug and LogType: log lines go to Console.Out as "[Log] ...", "[Warning] ...",
// "[Error] ...", "[Exception] ...". Stand-in only: Debug.messageLogged (for the test log scope) and the public
// setter of isDebugBuild (a start setting).
using System;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Debug
	{
		public static bool isDebugBuild { get; set; }

		// Stand-in only: every message logged, after it is written.
		public static event Action<LogType, string> messageLogged;

		static void Write(LogType type, string text)
		{
			string tag = type == LogType.Log ? "Log" : type == LogType.Warning ? "Warning" : type == LogType.Exception ? "Exception" : type == LogType.Assert ? "Assert" : "Error";
			Console.Out.WriteLine("[" + tag + "] " + text);
			messageLogged?.Invoke(type, text);
		}

		static string Text(object message) { return message == null ? "Null" : message.ToString(); }

		public static void Log(object message) { Write(LogType.Log, Text(message)); }
		public static void LogWarning(object message) { Write(LogType.Warning, Text(message)); }
		public static void LogError(object message) { Write(LogType.Error, Text(message)); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception.ToString()); }
		public static void LogException(Exception exception, Object context) { Write(LogType.Exception, exception.ToString()); }
	}
}
