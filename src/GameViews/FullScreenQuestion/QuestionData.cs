using System.Collections.Generic;

namespace GameViews.FullScreenQuestion
{
    /// <summary>
    /// A question for the full screen question view: a title, the question text and the answers
    /// offered. A struct, so callers can start from default(QuestionData) and fill in the fields.
    /// A null list of responses shows no buttons.
    /// </summary>
    public struct QuestionData
    {
        public string titleText;
        public string contentText;
        public IList<PossibleResponseData> possibleResponses;
    }
}
