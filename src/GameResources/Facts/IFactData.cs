using System.Threading.Tasks;
using GameResources.MapData;

namespace GameResources.Facts
{
    /// <summary>
    /// The facts of each city, loaded after the map data.
    /// </summary>
    public interface IFactData
    {
        Task asyncLoadTask { get; }
        IFact FactForCity(ICityInfo city);
    }
}
