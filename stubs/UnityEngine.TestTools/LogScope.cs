// Stands in for the log scope of Unity's test framework: while a [UnityTest] runs, every error,
// assert or exception logged (from any thread) fails the test.
using System.Collections.Generic;

namespace UnityEngine.TestTools
{
	/// <summary>The failing messages logged during one test.</summary>
	internal sealed class LogScope
	{
		readonly object _lock = new object();
		readonly List<string> _unexpected = new List<string>();

		internal static LogScope Begin()
		{
			var scope = new LogScope();
			Debug.messageLogged += scope.OnMessageLogged;
			return scope;
		}

		internal void End()
		{
			Debug.messageLogged -= OnMessageLogged;
		}

		void OnMessageLogged(LogType type, string message)
		{
			if (type == LogType.Error || type == LogType.Assert || type == LogType.Exception)
				lock (_lock)
					_unexpected.Add("[" + type + "] " + message);
		}

		/// <summary>Why the test fails: the first failing message; null when none.</summary>
		internal string failure
		{
			get
			{
				lock (_lock)
				{
					if (_unexpected.Count == 0)
						return null;
					return "Unhandled log message: '" + _unexpected[0] + "'"
						+ (_unexpected.Count > 1 ? " (" + (_unexpected.Count - 1) + " more)" : "");
				}
			}
		}
	}
}
