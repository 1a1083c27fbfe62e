using UnityEngine;

/// <summary>
/// Marks a Vector2 (or an array of them) as a range between min and max; the third value is the
/// step (negative for none). Inspector only.
/// </summary>
public class MinMaxAttribute : PropertyAttribute
{
	public readonly float min;
	public readonly float max;
	public readonly float step;

	public MinMaxAttribute(float min, float max, float step)
	{
		this.min = min;
		this.max = max;
		this.step = step;
	}
}

/// <summary>
/// Marks a string as a file path, picked with a file dialog in the inspector.
/// </summary>
public class FilePathAttribute : PropertyAttribute
{
}

/// <summary>
/// Marks a string as a folder path, picked with a folder dialog in the inspector.
/// </summary>
public class FolderPathAttribute : PropertyAttribute
{
}

/// <summary>
/// Makes inspector edits of the field go through the named property's setter.
/// </summary>
public class SetPropertyAttribute : PropertyAttribute
{
	public readonly string name;

	public SetPropertyAttribute(string name)
	{
		this.name = name;
	}
}

/// <summary>
/// Marks a string that must match a pattern; the inspector shows the message when it doesn't.
/// </summary>
public class RegexAttribute : PropertyAttribute
{
	public readonly string pattern;
	public readonly string helpMessage;

	public RegexAttribute(RegexHelper.CommonRegexPattern pattern, string helpMessage)
	{
		this.pattern = RegexHelper.commonRegexPatterns[pattern];
		this.helpMessage = helpMessage;
	}
}
