namespace GameResources
{
    /// <summary>
    /// The audioscapes by name.
    /// </summary>
    public interface IAudioscapeData
    {
        IAudioscape GetAudioscape(string name);
    }
}
