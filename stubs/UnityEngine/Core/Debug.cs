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
		public static void Log(object message, Object context) { Write(LogType.Log, Text(message)); }
		public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
		public static void LogWarning(object message) { Write(LogType.Warning, Text(message)); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, Text(message)); }
		public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
		public static void LogError(object message) { Write(LogType.Error, Text(message)); }
		public static void LogError(object message, Object context) { Write(LogType.Error, Text(message)); }
		public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception.ToString()); }
		public static void LogException(Exception exception, Object context) { Write(LogType.Exception, exception.ToString()); }

		public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, Text(message)); }

		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
		public static void Break() { }
	}
}
