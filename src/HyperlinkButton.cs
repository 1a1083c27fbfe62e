/*
 * On click, opens the configured link only if it matches the shared URL pattern; otherwise it logs
 * an error naming the link. The field's attribute refers to the same pattern.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;

[RequireComponent(typeof(Button))]
public class HyperlinkButton : MonoBehaviour {

    [Regex(RegexHelper.CommonRegexPattern.URL, "Must be a valid URL")]
    public string link;

    public void OnClick() {
        if (Regex.IsMatch(this.link, RegexHelper.commonRegexPatterns[RegexHelper.CommonRegexPattern.URL])) {
            Application.OpenURL(this.link);
        }
        else {
            Debug.LogError("URL Regex does not match URL: '" + this.link + "'");
        }
    }

}
