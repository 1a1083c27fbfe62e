// Stand-in helper (not in Unity) for the text components' sizes: a plain, deterministic monospace
// estimate. Rich-text tags take no room; a character is fontSize * 0.5 wide, a line fontSize * 1.2
// high; words wrap at the given width (0 = no wrapping); '\n' starts a new line.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine.UI
{
	internal static class TextEstimate
	{
		static readonly Regex s_tags = new Regex("<[^<>]*>");

		internal static string Plain(string text)
		{
			return string.IsNullOrEmpty(text) ? "" : s_tags.Replace(text, "");
		}

		internal static float CharWidth(float fontSize) { return fontSize * 0.5f; }
		internal static float LineHeight(float fontSize) { return fontSize * 1.2f; }

		// Width of the longest line, unwrapped.
		internal static float Width(string text, float fontSize)
		{
			int longest = 0;
			foreach (string line in Plain(text).Split('\n')) longest = Mathf.Max(longest, line.Length);
			return longest * CharWidth(fontSize);
		}

		internal static float Height(string text, float fontSize, float wrapWidth)
		{
			string plain = Plain(text);
			if (plain.Length == 0) return 0f;
			return Lines(plain, fontSize, wrapWidth).Count * LineHeight(fontSize);
		}

		// The lines of the plain text after wrapping.
		internal static List<string> Lines(string plain, float fontSize, float wrapWidth)
		{
			var lines = new List<string>();
			int maxChars = wrapWidth > 0f ? Mathf.Max(1, Mathf.FloorToInt(wrapWidth / CharWidth(fontSize) + 0.001f)) : int.MaxValue;
			foreach (string paragraph in plain.Split('\n'))
			{
				string line = "";
				foreach (string word in paragraph.Split(' '))
				{
					string candidate = line.Length == 0 ? word : line + " " + word;
					if (candidate.Length <= maxChars || line.Length == 0)
					{
						line = candidate;
						// A word longer than a line is broken.
						while (line.Length > maxChars) { lines.Add(line.Substring(0, maxChars)); line = line.Substring(maxChars); }
					}
					else
					{
						lines.Add(line);
						line = word;
						while (line.Length > maxChars) { lines.Add(line.Substring(0, maxChars)); line = line.Substring(maxChars); }
					}
				}
				lines.Add(line);
			}
			return lines;
		}
	}
}
