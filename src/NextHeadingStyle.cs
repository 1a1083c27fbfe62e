using System.Collections.Generic;
using Teltedor;
using Newtonsoft.Json.Linq;

/// <summary>
/// This tag sets the style to be applied to the next group of lines.
/// </summary>
public class NextHeadingStyle : IStoryCustomContent {

    public string styleName;

    public NextHeadingStyle() {
    }

    public NextHeadingStyle(Dictionary<string, object> userDictionary) {
        object tempStyle;
        // A missing or non-string styleName leaves styleName null, and that null is also written
        // out in tokenOfData.
        userDictionary.TryGetValue("styleName", out tempStyle);
        styleName = tempStyle as string;
    }

    public JToken tokenOfData {
        // *** DEVELOPER NOTE: ***
        // As you add fields to this class, remember to add them here!
        get {
            JObject myData = new JObject();

            // Main data
            myData["styleName"] = styleName;

            return myData;
        }
        set {
            // Main data
            styleName = value.ChildAsObject<string>("styleName");
        }
    }
}
