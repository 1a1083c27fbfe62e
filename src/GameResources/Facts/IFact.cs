using System.Collections.Generic;
using GameData.Clues;

namespace GameResources.Facts
{
    /// <summary>
    /// A city's facts, turned into clues.
    /// </summary>
    public interface IFact
    {
        IList<Clue> CluesBasedOnFact(IList<Clue> existingClues);
    }
}
