namespace Teltedor
{
    /// <summary>
    /// Told of each story variable that a chunk added to the history has added or changed.
    /// </summary>
    public interface IStoryVariableObserver
    {
        void OnVariableChanged(string variableName, object newValue);
    }
}
