
/// <summary>
/// Holds a story heading's text together with the name of its style.
/// </summary>
public class StoryHeading {

    public string text;
    public string styleName;

    public StoryHeading(string text, string styleName) {
        this.text = text;
        this.styleName = styleName;
    }
}
