/*
 * Holds the text of one speech bubble, parsed through TextMarkup each time it is assigned, plus
 * optional button labels.
 */
namespace GameViews.BottomNav
{
    public class FoggBubbleItem
    {
        public string text
        {
            get { return _text; }
            set
            {
                _text = value;
                // Markup is parsed on assignment, so the getter always returns the processed text.
                // The constructors assign through the property to get this.
                _text = TextMarkup.Parse(_text);
            }
        }

        private string _text;
        public string[] buttonTexts;

        //Constructor
        public FoggBubbleItem(string text)
        {
            // With this constructor, buttonTexts stays null.
            this.text = text;
        }

        //Constructor
        public FoggBubbleItem(string text, string buttonText)
        {
            this.text = text;
            buttonTexts = new string[] { buttonText };
        }

        //Constructor
        public FoggBubbleItem(string text, string[] buttonTexts)
        {
            this.text = text;
            this.buttonTexts = buttonTexts;
        }

        public bool IsValid()
        {
            // Checks the parsed text, so markup that parses to empty counts as invalid.
            return !string.IsNullOrEmpty(text);
        }
    }
}
