namespace GameViews.FullScreenQuestion {
    /// <summary>
    /// A question over the whole screen with a button per response.
    /// </summary>
    public interface IFullScreenQuestionView : IShowHideView {
        void ShowWithQuestion(QuestionData question);
    }
}
