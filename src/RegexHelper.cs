using System.Collections.Generic;

/// <summary>
/// Patterns that several places check text against.
/// </summary>
public static class RegexHelper
{
	/// <summary>
	/// The names of the patterns in commonRegexPatterns.
	/// </summary>
	public enum CommonRegexPattern
	{
		URL,
	}

	public static readonly IDictionary<CommonRegexPattern, string> commonRegexPatterns = new Dictionary<CommonRegexPattern, string>
	{
		{ CommonRegexPattern.URL, @"^(https?|mailto|ftp):[^\s]+$" },
	};
}
