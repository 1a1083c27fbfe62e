/// <summary>
/// Text helpers on numbers and characters.
/// </summary>
public static class TextExtensions
{
	/// <summary>
	/// The number in words, as TextGen.Numbers writes it.
	/// </summary>
	public static string WordFromValue(this int self)
	{
		return TextGen.Numbers.WordFromValue(self);
	}

	public static bool CharacterIsAVowel(this char self)
	{
		return "aeiouAEIOU".IndexOf(self) >= 0;
	}
}
