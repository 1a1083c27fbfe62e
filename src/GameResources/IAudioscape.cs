using System.Collections.Generic;

namespace GameResources
{
    /// <summary>
    /// A named set of ambient sound elements.
    /// </summary>
    public interface IAudioscape
    {
        string name { get; }
        ICollection<IAudioscapeElement> elements { get; }
    }
}
