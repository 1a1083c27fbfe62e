/*
 * Turns authored text into Unity rich text in three fixed passes. Line breaks are normalised
 * first. Then quotes, spacing and spaced hyphens are corrected in one character scan. Last, short
 * angle-bracket tags are replaced by rich-text tags wrapped around each word separately. Null
 * input comes back as null, and backtick-delimited sections skip the spacing pass, with the
 * backticks dropped.
 */
using System.Collections.Generic;
using UnityEngine;

public static class TextMarkup
{
	public static string Parse(string markedUpText)
	{
		return Parse(markedUpText, defaultStyles);
	}
	
	static string Parse(string markedUpText, IList<Style> customStyles)
	{
		if (markedUpText != null)
		{
			markedUpText = PunctuationAndSpacing.LineBreaks(markedUpText);
			markedUpText = PunctuationAndSpacing.CorrectSpacingAndPunctuation(markedUpText);
			markedUpText = DetectAndDistributeMarkedUpTags(markedUpText, customStyles);
		}
		return markedUpText;
	}

	/// <summary>
	/// For each style in list order, finds the next opening token from offset and the closing token
	/// searched from that same offset. It splits the trimmed text between them on spaces, wraps
	/// each word in the style's parsed prefix and postfix, and rejoins the words with single
	/// spaces. Big Ben inside the p token becomes two yellow color spans, one per word. Scanning
	/// resumes after the inserted replacement, and a missing closing token ends work on that style.
	/// </summary>
	static string DetectAndDistributeMarkedUpTags(string markedUpText, IList<Style> customStyles)
	{
		foreach (Style style in customStyles) {

			int offset = 0;

			while (offset < markedUpText.Length && markedUpText.IndexOf(style.markupPrefixToken, offset) > -1)
			{
				var sectionPrefixTokenStart = markedUpText.IndexOf(style.markupPrefixToken, offset);
				var sectionPrefixTokenEnd = sectionPrefixTokenStart + style.markupPrefixToken.Length;
				var sectionPostfixTokenStart = markedUpText.IndexOf(style.markupPostfixToken, offset);
				if (sectionPostfixTokenStart < 0) {
					break;
				}
				var sectionPostfixTokenEnd = sectionPostfixTokenStart + style.markupPostfixToken.Length;

				offset = sectionPostfixTokenEnd;

				var textBefore = markedUpText.Substring(0, sectionPrefixTokenStart);
				var textAfter = markedUpText.Substring(sectionPostfixTokenEnd);
				var markedUpWords = markedUpText.Substring(sectionPrefixTokenEnd, sectionPostfixTokenStart - sectionPrefixTokenEnd).Trim().Split(' ');
				var markedUpParsedWords = "";
				for (int i = 0; i < markedUpWords.Length; i++) {
					markedUpParsedWords = markedUpParsedWords + style.parsedPrefix + markedUpWords[i] + style.parsedPostfix;
					if (i < markedUpWords.Length - 1) {
						markedUpParsedWords += " ";
					}
				}

				markedUpText = textBefore + markedUpParsedWords + textAfter;

				offset = textBefore.Length + markedUpParsedWords.Length;
			}

		}

		return markedUpText;
	}

	/// <summary>
	/// The p and t tokens both map to yellow, n to red, b to white and i to italics. The list is
	/// read-only, and its order is the order in which styles are applied.
	/// </summary>
	static readonly IList<Style> defaultStyles = new List<Style>
	{
		new Style(
			"p",
			"<color=yellow>",
			"</color>"
		),
		new Style(
			"i",
			"<i>",
			"</i>"
		),
		new Style(
			"n",
			"<color=red>",
			"</color>"
		),
		new Style(
			"t",
			"<color=yellow>",
			"</color>"
		),
		new Style(
			"b",
			"<color=white>",
			"</color>"
		)
	}.AsReadOnly();

	public static class Tests {
		public enum TestForCase { Upper, Lower }
		/// <summary>
		/// Counts only characters that char.IsUpper or char.IsLower accept, so digits, spaces and
		/// punctuation never count; Ab1 gives 1 for either case.
		/// </summary>
		public static int CountCasedCharactersIn(string text, TestForCase testingForCase)
		{
			var count = 0;
			var chars = text.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				var character = chars[i];
				if ((testingForCase == TestForCase.Upper) ? char.IsUpper(character) : char.IsLower(character))
				{
					++count;
				}	
			}
			return count;
		}	
	}
	
	struct Style
	{
		public Style(string markupToken, string parsedPrefix, string parsedPostfix)
		{
			_markupToken = markupToken;
			_parsedPrefix = parsedPrefix;
			_parsedPostfix = parsedPostfix;
		}

		private string _markupToken;
		public string markupToken { get { return _markupToken; } }
		public string markupPrefixToken { get { return "<" + markupToken + ">";} }
		public string markupPostfixToken { get { return "</" + markupToken + ">"; } }

		private string _parsedPrefix;
		private string _parsedPostfix;
		public string parsedPrefix { get { return _parsedPrefix; } }
		public string parsedPostfix { get { return _parsedPostfix; } }
	}

	public static class PunctuationAndSpacing {

		const char kOpenDoubleQuote = '“', kOpenSingleQuote = '‘';
		const char kEndDoubleQuote = '”', kEndSingleQuote = '’';
		const char kEllipsisCharacter = '…';

		const char kStraightQuote = '\'', kStraightDoubleQuote = '"';
		
		const char kNewlineCharacter = '\n';
		const char kHyphenCharacter = '-';
		
		public static string LineBreaks(string inputText) {
			
			// Each literal br tag becomes a newline and outer whitespace is trimmed. The regex
			// then folds a newline plus any following whitespace, including further newlines, into
			// one newline, so "a\n  \n b" becomes "a\nb".
			inputText = inputText.Replace("<br>", "\n").Trim();
			
			inputText = System.Text.RegularExpressions.Regex.Replace(inputText, 
			                                                         @"(\n\s*)+", "\n");
			
			return inputText;
		}

		/// <summary>
		/// Copies the text in one pass, keeping a pending range that starts at
		/// startIndexOfLiteralRange. That range is flushed to correctedString only when characters
		/// must be inserted or dropped. In-place edits to the array, such as curly quotes and em
		/// dashes, are picked up when their range is flushed.
		/// </summary>
		public static string CorrectSpacingAndPunctuation(string inputText)
		{
			var characters = inputText.ToCharArray();
			
			string correctedString = "";

			int IndexOfFirstSpaceInInvalidSpaceRun = -1;
			int startIndexOfLiteralRange = 0;
			bool requiredSpaceAtEnd = false;
			bool requiredSpaceAtStart = false;
			bool wantsQuoteTerminator = false;
			bool wantsQuoteCharacter = true;
			bool preventQuestionableMark = false;

			int prospectiveEmDashIndex = -1;
			
			for (int i = 0; i < characters.Length; i++)
			{
				bool isApostrophe = false;
				
				var character = characters[i];

				// A backtick flushes the pending range, copies everything up to the next backtick
				// unchanged, drops both backticks and resets the spacing state. An unclosed
				// backtick copies to the end of the text.
				if (character == '`') { // do not parse literally this range

					correctedString += StringFromCharacterRange(characters, startIndexOfLiteralRange, i - 1);

					var literalStart = ++i;
					for (; i < characters.Length; i++) {
						character = characters[i];
						if (character == '`') {
							break;
						}
					}

					correctedString += StringFromCharacterRange(characters, literalStart, i - 1);
					
					startIndexOfLiteralRange = Mathf.Min(i + 1, characters.Length);
					IndexOfFirstSpaceInInvalidSpaceRun = -1;
					requiredSpaceAtEnd = false;
					preventQuestionableMark = false;
				} else {

				// Straight double quotes alternate open and close across the whole text. A
				// straight single quote opens only at the start, or after a space, newline,
				// opening double quote or parenthesis. Otherwise it becomes the closing curly
				// quote, so don't gets a curly apostrophe.
				if ((character == kStraightDoubleQuote) || (character == kStraightQuote)) {
					char newCharacter;
					if (character == kStraightDoubleQuote) {
						if (wantsQuoteTerminator) {
							wantsQuoteTerminator = false;
							newCharacter = kEndDoubleQuote;
						} else {
							wantsQuoteTerminator = true;
							newCharacter = kOpenDoubleQuote;
						}
					} else if (wantsQuoteCharacter) {
						newCharacter = kOpenSingleQuote;
					} else {
						newCharacter = kEndSingleQuote;
					}
					characters[i] = newCharacter;
					character = newCharacter;
				} else if (character == kEndSingleQuote) { // kludge: the apostrophe is also kEndSingleQuote
					isApostrophe = true;
				}
					
				// After . , ; ! or ? a space is owed. Any other following character first flushes
				// the pending text plus one inserted space, so Hi.There becomes Hi. There.
				if (requiredSpaceAtEnd) { // the previous character should have a space at the end
					switch (character)
					{
					case ' ':
					case kEndDoubleQuote:
					case kEndSingleQuote:
					case kStraightQuote:
					case kEllipsisCharacter:
					case kStraightDoubleQuote:
					case '.':
					case ')':
					case '!':
					case '?':
						// OK
						break;
					default:
						// add a space to the end of the previous bit
						correctedString += StringFromCharacterRange(characters, startIndexOfLiteralRange,
						                                          i - 1) + " ";
						startIndexOfLiteralRange = i;
						requiredSpaceAtEnd = false;
						goto doneSwitch;
					}
					// An ellipsis or closing parenthesis cancels the owed space, while closing
					// quotes, commas and further . ! ? keep it owed. So Hi!”There gets its space
					// after the quote.
					if ((character != kEndDoubleQuote) && (character != kEndSingleQuote) && 
						(character != ' ') && (character != '?') && (character != '.') && (character != '!') && (character != ',')
					) {
						requiredSpaceAtEnd = false;
					}
				}
				
				doneSwitch:
				
				if (character == ' ') {
					// Spaces only record where a run starts. requiredSpaceAtStart toggles so that
					// a hyphen with a space on each side becomes an em dash in place: a - b turns
					// into a — b. This works because the hyphen is still in the unflushed range.
					if (IndexOfFirstSpaceInInvalidSpaceRun == -1) {
						IndexOfFirstSpaceInInvalidSpaceRun = i;
					}
					requiredSpaceAtEnd = false;
					if (requiredSpaceAtStart) {
						if (prospectiveEmDashIndex == i - 1) {
							characters[i - 1] = '—';
							prospectiveEmDashIndex = -1;
						}
						requiredSpaceAtStart = false;
					} else {
						requiredSpaceAtStart = true;
					}
				} else {
					if (IndexOfFirstSpaceInInvalidSpaceRun != -1) {
						// Spaces before . , ; : ! ? closing quotes or ) are dropped, and so are
						// spaces after an opening quote or (. The text is flushed up to the run
						// and the range restarts at this character, so Hello ! becomes Hello!. A
						// typed curly apostrophe keeps its space.
						if (preventQuestionableMark || CharacterShouldNeverFollowSpace(character)) {
							// single space only
							if (!isApostrophe) {
								correctedString += StringFromCharacterRange(characters,
								                                          startIndexOfLiteralRange,
								                                          IndexOfFirstSpaceInInvalidSpaceRun - 1);

								startIndexOfLiteralRange = i;
								IndexOfFirstSpaceInInvalidSpaceRun = -1;
								goto skipSpaceComputation;
							}
						}
					}
					
					// Two or more spaces collapse to one. In a, three spaces, b, the text through
					// the first space is flushed and the rest skipped, giving a b.
					if (IndexOfFirstSpaceInInvalidSpaceRun != -1) {
						// a bunch of spaces, maybe one space, maybe no spaces
						if (i - IndexOfFirstSpaceInInvalidSpaceRun > 1) {
							correctedString += StringFromCharacterRange(characters,
							                                          startIndexOfLiteralRange,
							                                          IndexOfFirstSpaceInInvalidSpaceRun);
							
							startIndexOfLiteralRange = i;
						}
						IndexOfFirstSpaceInInvalidSpaceRun = -1;
					}
				}
				skipSpaceComputation:
				
				if (character != ' ') {
					if (requiredSpaceAtStart) {
						if (character == kHyphenCharacter) {
							prospectiveEmDashIndex = i;
						} else {
							requiredSpaceAtStart = false;
						}
					}
					preventQuestionableMark = false;
				}

					// Updated for every character scanned outside backtick sections, so a quote's
					// direction follows the last such character.
					wantsQuoteCharacter = CharacterCanBeFollowedByAnOpenQuote(character);

					if (CharacterShouldAlwaysBeFollowedBySpaceOrEndQuote(character))
					{
						requiredSpaceAtEnd = true;
					}
				
					if (CharacterShouldNeverBeFollowedBySpace(character))
					{
						preventQuestionableMark = true;
					}
				}
			}
			
			// add the last bit
			correctedString += StringFromCharacterRange(characters, startIndexOfLiteralRange, characters.Length + 1);
			
			return correctedString;
		}

		/// <summary>
		/// The end index is inclusive and clamped to the last element, so the final flush past the
		/// array still works. An end one below the start gives length zero and an empty string, as
		/// for a backtick at index 0.
		/// </summary>
		static string StringFromCharacterRange(char[] characters, int startCharacter, int endCharacter)
		{
			var length = Mathf.Min(endCharacter, characters.Length - 1) -
				startCharacter + 1;
			return new string(characters, startCharacter, length);
		}

		static bool CharacterShouldNeverFollowSpace(char character)
		{
			if ((character == '.') || (character == ',') ||
				(character == ';') || (character == ':') || 
				(character == '!') || (character == '?') ||
				(character == kEndDoubleQuote) || (character == kEndSingleQuote) || 
				(character == ')'))
				return true;
			
			return false;
		}
		
		static bool CharacterShouldNeverBeFollowedBySpace(char character)
		{
			if ((character == kOpenDoubleQuote) || (character == kOpenSingleQuote) || (character == '('))
				return true;
			
			return false;
		}

		static bool CharacterShouldAlwaysBeFollowedBySpaceOrEndQuote(char character)
		{
			if ((character == '.') || (character == ',') ||
				(character == ';') || (character == '!') ||
				(character == '?') || (character == ';'))
				return true;
			
			return false;
		}
		static bool CharacterCanBeFollowedByAnOpenQuote(char character)
		{
			if ((character == ' ') || (character == kNewlineCharacter) ||
				(character == kOpenDoubleQuote) ||  (character == '('))
				return true;
			
			return false;
		}
	}
}
