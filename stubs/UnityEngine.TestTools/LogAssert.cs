// Stands in for Unity's LogAssert and its log scope: while a [UnityTest] runs, every error, assert or
// exception logged (from any thread) fails the test, unless LogAssert.ignoreFailingMessages is set or
// the message was expected with LogAssert.Expect; an expected message that never came fails it too.
using System.Collections.Generic;

namespace UnityEngine.TestTools
{
	public static class LogAssert
	{
		/// <summary>Per test: logged errors do not fail it.</summary>
		public static bool ignoreFailingMessages
		{
			get { return LogScope.current != null && LogScope.current.ignoreFailingMessages; }
			set { if (LogScope.current != null) LogScope.current.ignoreFailingMessages = value; }
		}

		/// <summary>The next message of this type and text is expected: it does not fail the test, and it must come.</summary>
		public static void Expect(LogType type, string message)
		{
			if (LogScope.current != null) LogScope.current.Expect(type, message);
		}
	}

	/// <summary>The messages logged during one test.</summary>
	internal sealed class LogScope
	{
		internal static LogScope current;

		readonly object _lock = new object();
		readonly List<KeyValuePair<LogType, string>> _expected = new List<KeyValuePair<LogType, string>>();
		readonly List<string> _unexpected = new List<string>();
		internal bool ignoreFailingMessages;

		internal static LogScope Begin()
		{
			current = new LogScope();
			Debug.messageLogged += current.OnMessageLogged;
			return current;
		}

		internal void End()
		{
			Debug.messageLogged -= OnMessageLogged;
			if (current == this) current = null;
		}

		internal void Expect(LogType type, string message)
		{
			lock (_lock) _expected.Add(new KeyValuePair<LogType, string>(type, message));
		}

		void OnMessageLogged(LogType type, string message)
		{
			lock (_lock)
			{
				int index = _expected.FindIndex(e => e.Key == type && e.Value == message);
				if (index >= 0)
				{
					_expected.RemoveAt(index);
					return;
				}
				if (ignoreFailingMessages) return;
				if (type == LogType.Error || type == LogType.Assert || type == LogType.Exception)
					_unexpected.Add("[" + type + "] " + message);
			}
		}

		/// <summary>Why the test fails: the first unhandled message or a missing expected one; null when none.</summary>
		internal string failure
		{
			get
			{
				lock (_lock)
				{
					if (_unexpected.Count > 0)
						return "Unhandled log message: '" + _unexpected[0] + "'. Use UnityEngine.TestTools.LogAssert.Expect if this is intentional."
							+ (_unexpected.Count > 1 ? " (" + (_unexpected.Count - 1) + " more)" : "");
					if (_expected.Count > 0)
						return "Expected log did not appear: [" + _expected[0].Key + "] " + _expected[0].Value;
					return null;
				}
			}
		}
	}
}
