// Stands in for Unity's UnityEngine.Assertions.Assert: a failed assertion is logged as an assertion
// error (LogType.Assert), as Unity's Assert does by default.
namespace UnityEngine.Assertions
{
	public static class Assert
	{
		static void Fail(string what, string message)
		{
			Debug.Assert(false, "Assertion failure. " + what + (string.IsNullOrEmpty(message) ? "" : "\n" + message));
		}

		public static void IsTrue(bool condition, string message = null) { if (!condition) Fail("Value was False", message); }
		public static void IsFalse(bool condition, string message = null) { if (condition) Fail("Value was True", message); }
		public static void IsNull(object value, string message = null) { if (!(value == null || (value is Object o && o == null))) Fail("Value was not Null", message); }
		public static void IsNotNull(object value, string message = null) { if (value == null || (value is Object o && o == null)) Fail("Value was Null", message); }
	}
}
