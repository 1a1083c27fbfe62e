using Newtonsoft.Json.Linq;

namespace Teltedor
{
    /// <summary>
    /// Non-text content that a story places in a chunk (made by a CustomContentElement from a
    /// registered class). Its data is saved with the chunk and restored through tokenOfData.
    /// </summary>
    public interface IStoryCustomContent
    {
        JToken tokenOfData { get; set; }
    }
}
