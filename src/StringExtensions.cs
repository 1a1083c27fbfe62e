using UnityEngine;

// Various useful string extensions for dealing with character casing, and white space
public static class StringExtensions
{
    // Returns a string with the first character in uppercase
    // NOTE: "test" --> "Test"
    public static string ToUpperFirstCharacter(this string self)
    {
        // Null input yields an empty string, not null.
        if (string.IsNullOrEmpty(self))
        {
            return string.Empty;
        }

        char[] chars = self.ToCharArray();
        // Invariant casing keeps the result the same whatever the current culture.
        chars[0] = char.ToUpperInvariant(chars[0]);
        return new string(chars);
    }

    // Returns a string with the first character in lowercase
    // NOTE: "TEST" --> "tEST"
    public static string ToLowerFirstCharacter(this string self)
    {
        if (string.IsNullOrEmpty(self))
        {
            return string.Empty;
        }

        char[] chars = self.ToCharArray();
        chars[0] = char.ToLowerInvariant(chars[0]);
        return new string(chars);
    }

    // String is a null reference or particularly empty
    public static bool IsNullOrEmpty(this string s)
    {
        return ((s == null) || (s.Length == 0));
    }

    // String is a null reference or is 1 or more whitespace characters.
    public static bool IsNullOrWhiteSpace(this string s)
    {
        return IsNullOrEmpty(s) || IsWhiteSpace(s);
    }

    // String contains only space characters.
    public static bool IsWhiteSpace(this string s)
    {
        // Only the ' ' character counts. Tabs and newlines make this false, and an empty string
        // returns true.
        foreach (char c in s)
        {
            if (c != ' ')
            {
                return false;
            }
        }

        return true;
    }
}
