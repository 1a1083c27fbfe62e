using System;

namespace Utils
{
	/// <summary>
	/// Whether the code runs under the test runner (NUnit loaded in the process).
	/// </summary>
	public static class Test
	{
		static bool? _isRunningTests;

		public static bool isRunningTests
		{
			get
			{
				if (!_isRunningTests.HasValue)
				{
					_isRunningTests = false;
					foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
					{
						if (assembly.GetName().Name.Equals("nunit.framework", StringComparison.OrdinalIgnoreCase))
						{
							_isRunningTests = true;
							break;
						}
					}
				}
				return _isRunningTests.Value;
			}
		}
	}
}
