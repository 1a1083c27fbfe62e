using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Teltedor
{
    ///  Represents an option of where to continue the story after a chunk.
    ///   Contains a title and the full path to a stitch from the root of the Story.
    public class StoryOption
    {
        public string title;

        public string linkPath;
        
        public IDictionary<string, object> userInfo;

        public StoryOption(string title, string linkPath)
        {
            this.title = title;
            this.linkPath = linkPath;
        }

        public StoryOption(JToken token)
        {
            this.title = token.ChildAsObject<string>("Title");
            this.linkPath = token.ChildAsObject<string>("LinkPath");
            // A missing "UserInfo" key leaves userInfo null.
            this.userInfo = token.ChildAsObject<IDictionary<string, object>>("UserInfo");
        }

        public JToken tokenOfData
        {
            get
            {
                JObject obj = new JObject();
                obj["Title"] = (JToken)title;
                obj["LinkPath"] = (JToken)linkPath;

                // Empty user info is left out of the save, so it loads back as null rather than
                // empty.
                if (this.userInfo != null && this.userInfo.Count > 0)
                {
                    obj["UserInfo"] = JToken.FromObject(this.userInfo);
                }

                return obj;
            }
        }

        public override string ToString()
        {
            return "StoryOption: \"" + title + "\" -> " + linkPath;
        }
    }
}
